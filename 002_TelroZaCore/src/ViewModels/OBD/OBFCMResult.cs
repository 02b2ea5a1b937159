/*
 * Models one vehicle's OBFCM report for JSON output. It holds the company identity, a reading that
 * says whether OBFCM data is required and whether sharing is opposed, and the counters themselves.
 * Newtonsoft writes the counters block only when the reading asks for it. Filename and MailTopic
 * build hyphen-joined labels from the same fields and are left out of the JSON.
 */
using TelroZa.Core.Interfaces;
using TelroZa.Core.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Runtime.Serialization;

namespace TelroZa.Core.ViewModels.OBD
{
    public class OBFCMResult
    {
        [JsonProperty("Company")]
        public Company company;

        [JsonProperty("Reading")]
        public Reading reading;

        [JsonProperty("OBFCM")]
        public OBFCM obfcm;

        /// <summary>
        /// Newtonsoft pairs this method with the obfcm field by its exact name, so the counters are
        /// omitted unless IncludeOBFCMData is true.
        /// </summary>
        public bool ShouldSerializeobfcm()
        {
            return reading.IncludeOBFCMData;
        }

        private string Concat(char sep, params string[] strList)
        {
            var s = "";
            foreach (var e in strList)
            {
                // A null or empty leading value adds no separator, so Concat('-', "", "V1") gives
                // "V1". A later null still adds one, so ("A", null) gives "A-".
                if (s.Length == 0)
                {
                    s = e ?? "";
                }
                else
                {
                    s = s + sep + e;
                }
            }
            return s;
        }

        [JsonIgnore]
        public string Filename => Concat('-', company.Organisation, reading.VIN) + ".JSON";

        [JsonIgnore]
        public string MailTopic => Concat('-', company.Organisation
            , reading.VIN
            , JsonConvert.SerializeObject(reading.NotRequiredReason).RemoveAll('"')
            ,JsonConvert.SerializeObject(reading.OBDSharingDenied)
            .RemoveAll('"')
            );

        public struct Reading
        {
            [JsonConverter(typeof(CustomDateTimeConverter))]
            public DateTime Timestamp;
            public string VIN;
            [JsonProperty("ObfcmDataNotRequiredForVehicleReason")]
            public ObfcmDataNotRequiredForVehicleReason NotRequiredReason;
            [JsonProperty("VehicleRepresenterOpposesSharingOBFCMData")]
            public VehicleRepresenterOpposesSharingOBFCMData OBDSharingDenied;

            [JsonIgnore]
            public bool IncludeOBFCMData => NotRequiredReason == ObfcmDataNotRequiredForVehicleReason.Req && OBDSharingDenied == VehicleRepresenterOpposesSharingOBFCMData.No;

            /// <summary>
            /// Reading is a struct, so this changes stored data only when called on the field
            /// itself, not on a copy.
            /// </summary>
            public void SetOBDSharingDenied(bool sharingDenied)
            {
                OBDSharingDenied = sharingDenied ? VehicleRepresenterOpposesSharingOBFCMData.Yes : VehicleRepresenterOpposesSharingOBFCMData.No;
            }
        }
        public struct Company
        {
            public string Organisation;
            public string Location;
        }

        public struct OBFCM
        {
            public int FuelToDate;
            public int DistanceToDate;
            public int Fuel4ChargeToDate;
            public int Fuel4ChargeDriveOptimizedToDate;
            public int DistanceToDateChargingEngineTurnedOff;
            public int DistanceToDateChargingEngineRunning;
            public int DistanceToDateDriveOptimizedCharging;
            public int PowerInputToDate;
        }

        private class CustomDateTimeConverter : IsoDateTimeConverter
        {
            public CustomDateTimeConverter()
            {
                base.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            }
        }


        /// <summary>
        /// The JSON text is the EnumMember value rather than the member name, so First is written
        /// as 1ST.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ObfcmDataNotRequiredForVehicleReason
        {
            [EnumMember(Value = "REQ")]
            Req,
            [EnumMember(Value = "1ST")]
            First,
            [EnumMember(Value = "N/A")]
            Na,
            [EnumMember(Value = "NON")]
            Non
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum VehicleRepresenterOpposesSharingOBFCMData
        {
            Yes,
            No,
        }
    }
}
