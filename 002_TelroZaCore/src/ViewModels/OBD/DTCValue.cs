using Autofac;
using Autofac.Extras.CommonServiceLocator;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using System;
using System.IO.Compression;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.ViewModels.OBD
{
    // Built once, in TelroZa.Core.Communication.OBD (OBDEnums.cs.cs), which the decoder and
    // DTCValue both use.
#if DTC_ENUMS_IN_VIEWMODELS_OBD
    /// <summary>
    /// The order must match DTCCategory: each letter's position is the numeric value of its
    /// category.
    /// </summary>
    public enum DTCCategoryCode
    {
        P,
        B,
        C,
        U
    }

    public enum DTCCategory
    {
        Powertrain = 0,
        Body = 1,
        Chassis = 2,
        Network = 3
    }
#endif

    public class DTCValue
    {
        private int number;

        public string CategoryName
        {
            get
            {
                // Only the first character counts, and it must be an upper-case P, B, C or U;
                // anything else, or an empty or null value, gives "?".
                if (!string.IsNullOrEmpty(Value) && Enum.IsDefined(typeof(DTCCategoryCode), Value.Substring(0, 1)))
                {
                    // The letter's position maps across enums, so a value starting with "C" has
                    // index 1 and names Chassis.
                    return ((DTCCategory)((int)Enum.Parse(typeof(DTCCategoryCode), Value.Substring(0, 1)))).ToString();
                }
                else
                {
                    return "?";
                }
            }
        }

        public int Number { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public bool IsECall { get; set; }

        public string Description { get; set; }
    }
}
