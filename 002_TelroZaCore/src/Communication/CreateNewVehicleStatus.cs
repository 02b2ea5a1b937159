using System;
using System.Collections.ObjectModel;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// The station's answer to a create-vehicle request (CommReceive.CreateNewVehicleStatus).
    /// code: 1..9 offer option letters, 50 carries suggested DTP numbers, 51 offers creating
    /// anyway, 53 and 54 ask which registration or VIN to keep, 100 or more is success.
    /// </summary>
    public class CreateNewVehicleStatus
    {
        public int code { get; set; }

        public string message { get; set; } = string.Empty;

        public string VehicleTypeName { get; set; } = string.Empty;

        public string[] optionText { get; set; } = new string[0];

        public ObservableCollection<string> PossibleDTPNumbers { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Picture of the vehicle type, or null.
        /// </summary>
        public byte[] imageData { get; set; }

        /// <summary>
        /// Reads the packet after its 6-byte station header. All numbers are 4-byte little-endian
        /// ints, texts are a length followed by one byte per character:
        /// code, message, vehicle type name, option count and the option texts, image length and
        /// the image bytes. With code 50 the options are the suggested DTP numbers. A packet may
        /// end after any field; the fields after it keep their empty values.
        /// </summary>
        public void LoadFromDataPacket(byte[] data)
        {
            int pos = 6;

            if (!TryReadInt(data, ref pos, out int value))
            {
                return;
            }
            code = value;

            if (!TryReadText(data, ref pos, out string text))
            {
                return;
            }
            message = text;

            if (!TryReadText(data, ref pos, out text))
            {
                return;
            }
            VehicleTypeName = text;

            if (!TryReadInt(data, ref pos, out int count) || count < 0)
            {
                return;
            }
            string[] options = new string[count];
            for (int i = 0; i < count; i++)
            {
                if (!TryReadText(data, ref pos, out options[i]))
                {
                    return;
                }
            }
            optionText = options;
            if (code == 50)
            {
                PossibleDTPNumbers = new ObservableCollection<string>(options);
            }

            if (!TryReadInt(data, ref pos, out int imageLength) || imageLength <= 0 || pos + imageLength > data.Length)
            {
                return;
            }
            imageData = new byte[imageLength];
            Array.Copy(data, pos, imageData, 0, imageLength);
        }

        private static bool TryReadInt(byte[] data, ref int pos, out int value)
        {
            value = 0;
            if (data == null || pos + 4 > data.Length)
            {
                return false;
            }
            value = BitConverter.ToInt32(data, pos);
            pos += 4;
            return true;
        }

        private static bool TryReadText(byte[] data, ref int pos, out string text)
        {
            text = string.Empty;
            int start = pos;
            if (!TryReadInt(data, ref pos, out int length) || length < 0 || pos + length > data.Length)
            {
                pos = start;
                return false;
            }
            text = data.ByteArrayToString(pos, length);
            pos += length;
            return true;
        }
    }
}
