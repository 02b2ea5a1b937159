/*
 * Pairs a fuel enum value with a translation code and a list of component fuels; passing a null
 * list keeps the empty default list.
 */
using System.Collections.Generic;
using TelroZa.Core.Helpers;

namespace TelroZa.Core
{
    public class FuelType
    {
        public string NameCode;
        private Fueltype id;
        public List<Fueltype> combiList = new List<Fueltype>();

        public FuelType(Fueltype id, string namecode, List<Fueltype> combilist)
        {
            this.id = id;
            NameCode = namecode;
            if (combilist != null)
                combiList = combilist;
        }

        public Fueltype ID { get { return id; } }
    }
}
