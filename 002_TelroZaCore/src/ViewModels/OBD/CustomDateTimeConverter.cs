/*
 * Configures Newtonsoft's ISO date converter with one fixed pattern that drops fractional seconds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TelroZa.Core.ViewModels.OBD
{
    internal class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter()
        {
            // T and Z are written literally.
            DateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";
        }
    }
}
