/*
 * Holds one fuel-consumption and distance readout as public fields for Newtonsoft serialization;
 * the readout timestamp goes through the fixed-pattern date converter.
 */
using System;
using Newtonsoft.Json;

namespace TelroZa.Core.ViewModels.OBD
{
    public class OBFCM_Synsdata
    {
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime obdReadoutTimestamp;
        public double totalFuelConsumed;
        public double totalDistanceTravelled;
        public double totalFuelConsumedChargeDepleting;
        public double totalFuelConsumedChargeIncreasing;
        public double totalDistanceTravelledChargeDepletingWithEngineOn;
        public double totalDistanceTravelledChargeDepletingWithEngineOff;
        public double totalDistanceTravelledChargeIncreasing;
        public double totalGridEnergyConsumed;
        /// <summary>
        /// Field initializers supply fixed identifier defaults until a caller assigns other values.
        /// </summary>
        public string deviceSerialNumber = "W12345";
        public string VehicleIdentificationNumber = "WAUZZZGY8MA123456";

        public OBFCM_Synsdata() 
        {
            // Stamped with local clock time at construction; callers may overwrite it.
            obdReadoutTimestamp = DateTime.Now;
        }
    }
}
