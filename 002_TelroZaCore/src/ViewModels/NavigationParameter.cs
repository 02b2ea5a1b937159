/*
 * Carries one untyped value into the target view model during navigation.
 */
using System;

namespace TelroZa.Core.ViewModels
{
    public class NavigationParameter
    {
        public Object Param;

        public NavigationParameter(object param = null)
        {
            Param = param;
        }
    }
}
