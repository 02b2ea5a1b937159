/*
 * Builds a table of fuel kinds and a table of display names keyed by the enum's int value.
 * SetFuelTypes gives each single fuel a translation code and each combined fuel its component
 * list. SetFuelTypeNames reads that table, which is why the constructor calls the two in this
 * order. Enum values without a case are left out of both tables.
 */
using System;
using System.Collections.Generic;
using TelroZa.Core.Helpers;

namespace TelroZa.Core
{
    public class FuelTypeList
    {
        Dictionary<Fueltype, FuelType> FuelTypes { get; } = new Dictionary<Fueltype, FuelType>();
        public Dictionary<int, string> FueltypeNames { get; } = new Dictionary<int, string>();

        public FuelTypeList()
        {
            SetFuelTypes();
            SetFuelTypeNames();
        }

        /// <summary>
        /// Passes straight through to LanguageManager, with an empty default text unless one is
        /// given.
        /// </summary>
        protected static string Translate(string languageItemCode, string defaultTranslation = "")
        {
            return LanguageManager.Translate(languageItemCode, defaultTranslation);
        }
        
        /// <summary>
        /// Fuels with a code get its translation. Fuels with a blank code join their components'
        /// translations with '/'. The name starts as one space, so with T standing for a
        /// translation, BENZIN_GAS becomes " " + T(_Petrol) + "/" + T(_LiquefiedPetroleumGas) and
        /// keeps the leading space. NONE has no components and stays a single space.
        /// </summary>
        private void SetFuelTypeNames()
        {
            // Clearing first lets the Add calls below run again without duplicate-key errors.
            FueltypeNames.Clear();

            foreach (Fueltype fueltypeKey in Enum.GetValues(typeof(Fueltype)))
            {
                if (FuelTypes.TryGetValue(fueltypeKey, out FuelType fueltype))
                {
                    string namecode = " ";

                    if (!string.IsNullOrWhiteSpace(fueltype.NameCode))
                        namecode = Translate(fueltype.NameCode);
                    else
                    {
                        foreach (Fueltype combiFKey in fueltype.combiList)
                        {
                            // Components missing from the table or carrying an empty code are
                            // skipped.
                            if (FuelTypes.TryGetValue(combiFKey, out FuelType combiFueltype) && combiFueltype.NameCode != "")
                            {
                                if (!string.IsNullOrWhiteSpace(namecode))
                                    namecode = namecode.TrimEnd() + "/";
                                namecode += Translate(combiFueltype.NameCode);
                            }
                        }
                    }

                    FueltypeNames.Add((int)fueltypeKey, namecode);
                }
            }
        }

        /// <summary>
        /// NONE gets an empty code and no components, so it is named through the combined-fuel
        /// path. Enum values without a case set valid to false and are not added.
        /// </summary>
        void SetFuelTypes()
        {
            foreach (Fueltype FKey in Enum.GetValues(typeof(Fueltype)))
            {
                bool valid = true;
                string nameCode = "";
                List<Fueltype> combiFuels = null;

                switch (FKey)
                {
                    case Fueltype.NONE:
                        nameCode = string.Empty;
                        break;
                    case Fueltype.BENZIN:
                        nameCode = "_Petrol";
                        break;
                    case Fueltype.DIESEL:
                        nameCode = "_Diesel";
                        break;
                    case Fueltype.GAS:
                        nameCode = "_LiquefiedPetroleumGas";
                        break;
                    case Fueltype.EL:
                        nameCode = "_Electricity";
                        break;
                    case Fueltype.BENZIN_GAS:
                        combiFuels = new List<Fueltype> { Fueltype.BENZIN, Fueltype.GAS };
                        break;
                    case Fueltype.BRINT:
                        nameCode = "_Hydrogen";
                        break;
                    case Fueltype.BENZIN_EL:
                        combiFuels = new List<Fueltype> { Fueltype.BENZIN, Fueltype.EL };
                        break;
                    case Fueltype.BENZIN_BRINT:
                        combiFuels = new List<Fueltype> { Fueltype.BENZIN, Fueltype.BRINT };
                        break;
                    case Fueltype.DIESEL_GAS:
                        combiFuels = new List<Fueltype> { Fueltype.DIESEL, Fueltype.GAS };
                        break;
                    case Fueltype.DIESEL_EL:
                        combiFuels = new List<Fueltype> { Fueltype.DIESEL, Fueltype.EL };
                        break;
                    case Fueltype.DIESEL_BRINT:
                        combiFuels = new List<Fueltype> { Fueltype.DIESEL, Fueltype.BRINT };
                        break;
                    case Fueltype.GAS_EL:
                        combiFuels = new List<Fueltype> { Fueltype.GAS, Fueltype.EL };
                        break;
                    case Fueltype.GAS_BRINT:
                        combiFuels = new List<Fueltype> { Fueltype.GAS, Fueltype.BRINT };
                        break;
                    case Fueltype.EL_BRINT:
                        combiFuels = new List<Fueltype> { Fueltype.EL, Fueltype.BRINT };
                        break;
                    default:
                        valid = false;
                        break;
                }

                if (valid)
                {
                    // A null combiFuels leaves the new FuelType with its own empty list.
                    FuelTypes.Add(FKey, new FuelType(FKey, nameCode, combiFuels));
                }
            }
        }
    }
}
