using System;

namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// Lookups on the vehicle class codes of VehicleClassesEnum.
    /// </summary>
    public static class VehicleClasses
    {
        /// <summary>
        /// Every motorbike class (the members of MotorBikeEnum) comes back as the motorcycle class,
        /// VKlasseMotorCykel (24); any other class comes back unchanged. So a caller tests for a
        /// motorbike by comparing the result with 24.
        /// </summary>
        public static int IsKlasseMotorBike(int classGroup)
        {
            if (Enum.IsDefined(typeof(MotorBikeEnum), classGroup))
            {
                return (int)VehicleClassesEnum.VKlasseMotorCykel;
            }
            return classGroup;
        }
    }
}
