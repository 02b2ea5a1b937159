/*
 * A plain list of untyped objects, created empty.
 */
using System.Collections.Generic;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public class ParamList : List<object>
    {
        public ParamList()
        {
        }
    }
}
