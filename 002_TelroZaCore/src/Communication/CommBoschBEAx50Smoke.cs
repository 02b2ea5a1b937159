using System;
using System.Globalization;
using System.IO;
using System.Xml;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Smoke test on a Bosch BEA 150/250/350 with its opacimeter. Live lines carry the quoted keys
    /// "K" (absorption, 1/m) and "N" (opacity, %); the XML report has one MEAS per acceleration
    /// with OBJECT "K" or "N", whose VALUEs are averaged into the test's result.
    /// </summary>
    public class CommBoschBEAx50Smoke : CommBoschBEAx50
    {
        private readonly ISmokeViewModel smokeViewModel;

        public CommBoschBEAx50Smoke(IConnectionBase connection, IViewModelBase model) : base(connection, model)
        {
            smokeViewModel = model as ISmokeViewModel;
        }

        protected override void OnBEAx50Receive(byte[] data, int length)
        {
            if (smokeViewModel?.CurrentTest == null)
            {
                return;
            }
            string line = StringLib.ByteArrayToString(data, 0, length);
            if (TryGetValue(line, "\"K\"", out double k))
            {
                smokeViewModel.CurrentTest.KLive = k;
            }
            if (TryGetValue(line, "\"N\"", out double n))
            {
                smokeViewModel.CurrentTest.OpacityLive = n;
            }
        }

        /// <summary>
        /// The mean of the K readings (rounded to 3 decimals) becomes the K value and the mean of
        /// the N readings the opacity. A report without K readings leaves K at 0.
        /// </summary>
        protected override void OnBEAx50Receive(string data)
        {
            if (smokeViewModel?.CurrentTest == null)
            {
                return;
            }
            double kSum = 0, nSum = 0;
            int kCount = 0, nCount = 0;
            try
            {
                int start = data.IndexOf("<RESULTS>");
                using (XmlReader reader = XmlReader.Create(new StringReader(start >= 0 ? data.Substring(start) : data)))
                {
                    while (reader.ReadToFollowing("MEAS"))
                    {
                        string measure = reader.GetAttribute("OBJECT");
                        if (measure != "K" && measure != "N")
                        {
                            continue;
                        }
                        if (!reader.ReadToFollowing("VALUE"))
                        {
                            break;
                        }
                        if (!TryParse(reader.ReadElementContentAsString(), out double value))
                        {
                            continue;
                        }
                        if (measure == "K")
                        {
                            kSum += value;
                            kCount++;
                        }
                        else
                        {
                            nSum += value;
                            nCount++;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // A malformed report keeps the readings read before the fault.
            }

            smokeViewModel.CurrentTest.KValue = kCount > 0 ? Math.Round(kSum / kCount, 3) : 0;
            if (nCount > 0)
            {
                smokeViewModel.CurrentTest.Opacity = Math.Round(nSum / nCount, 1);
            }
            smokeViewModel.CurrentTest.FinalKValueReceived = true;
        }

        /// <summary>
        /// The first number in the 10 characters after a quoted key, read as CommBoschBEAx50Gas
        /// reads its keys.
        /// </summary>
        private static bool TryGetValue(string line, string key, out double value)
        {
            value = 0;
            int pos = line.IndexOf(key);
            if (pos < 0)
            {
                return false;
            }
            pos += key.Length;
            return TryParse(line.Substring(pos, Math.Min(10, line.Length - pos)).GetNumberFromStrFaster(), out value);
        }

        private static bool TryParse(string text, out double value)
        {
            return double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
