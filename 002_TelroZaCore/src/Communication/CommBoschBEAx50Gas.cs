/*
 * Reads BEA x50 gas analyser data in two forms. The string form is an XML result report: it is
 * scanned sequentially with XmlReader, fast-idle measurements fill the Incr fields of the emission
 * model, and natural-idle measurements fill the Idle fields. The byte form is a live-reading
 * message from which quoted keys such as "CO" or "RPM" are looked up and the number following each
 * is parsed into the view model's live properties, with 0 for any missing key.
 */
using TelroZa.Core.Communication.Interfaces;


using TelroZa.Core.Services;

using TelroZa.Core.Services.Interfaces;

using TelroZa.Core.ViewModels;

using TelroZa.Core.ViewModels.Interfaces;

using System;





using System.Xml;



namespace TelroZa.Core.Communication

{
    /// <summary>

    /// Connected Komm

    /// </summary>

    public class CommBoschBEAx50Gas : CommBoschBEAx50

    {
        private IGasViewModel gasViewModel;

        /// <summary>
        /// Needs a model implementing IGasViewModel, since the as-cast otherwise gives null.
        /// </summary>
        public CommBoschBEAx50Gas(IConnectionBase connection, IViewModelBase model) : base(connection, model)

        {
            this.gasViewModel = model as IGasViewModel;
        }


        /// <summary>
        /// Emission values are cleared first, so sections or measurements missing from the report
        /// stay empty.
        /// </summary>
        protected override void OnBEAx50Receive(string data)

        {
            // 결과 처리
            gasViewModel.Emission.Clear();

            // result xml starting section

            int start = data.IndexOf("<RESULTS>");
            if (start == -1) return;
            data = data.Substring(start);

            // For performance of XML parsing, using XmlReader read and parse with sequential. (no loading tree structure)
            XmlReader global, fastIdle;
            // Text before "<RESULTS>" was cut off above; a message without that tag is not
            // parsed.
            XmlReader c = XmlReader.Create(new System.IO.StringReader(data));
            // When no further SECTION exists, ReadToFollowing leaves the reader at EOF.
            // GetAttribute then returns null, the default branch is taken, and the loop ends.
            while (!c.EOF)
            {
                c.ReadToFollowing("SECTION");
                var sectionName = c.GetAttribute("OBJECT");
                switch (sectionName)
                {
                    case "FAST_IDLE":
                        // ReadSubtree limits this inner reader to the current SECTION element.
                        // Disposing it moves the outer reader to the end of that section, so
                        // scanning resumes after it.
                        fastIdle = c.ReadSubtree();
                        while (!fastIdle.EOF)
                        {
                            // Each MEAS element's OBJECT attribute selects the field, and its
                            // following VALUE element supplies the text unchanged.
                            fastIdle.ReadToFollowing("MEAS");
                            switch (fastIdle.GetAttribute("OBJECT"))
                            {
                                case "SPEED":
                                    fastIdle.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IncrSpeed = fastIdle.ReadElementContentAsString();
                                    break;
                                case "CO":
                                    fastIdle.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IncrCO = fastIdle.ReadElementContentAsString();
                                    break;
                                case "CO2":
                                    fastIdle.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IncrCO2 = fastIdle.ReadElementContentAsString();
                                    break;
                                case "HC":
                                    fastIdle.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IncrHC = fastIdle.ReadElementContentAsString();
                                    break;
                                case "O2":
                                    fastIdle.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IncrO2 = fastIdle.ReadElementContentAsString();
                                    break;
                                case "LAMBDA":
                                    fastIdle.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IncrLambda = fastIdle.ReadElementContentAsString();
                                    break;
                            }
                        }

                        fastIdle.Dispose();
                        // The continue here and the break after the NATURAL_IDLE branch both lead
                        // to the next loop pass.
                        continue;
                    case "NATURAL_IDLE":
                        global = c.ReadSubtree();
                        while (!global.EOF)
                        {
                            global.ReadToFollowing("MEAS");
                            switch (global.GetAttribute("OBJECT"))
                            {
                                case "SPEED":
                                    global.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IdleSpeed = global.ReadElementContentAsString();//register speed value
                                    break;
                                case "CO":
                                    global.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IdleCO = global.ReadElementContentAsString(); // Co value
                                    break;
                                case "CO2":
                                    global.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IdleCO2 = global.ReadElementContentAsString();
                                    break;
                                case "HC":
                                    global.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IdleHC = global.ReadElementContentAsString(); // HC value
                                    break;
                                case "O2":
                                    global.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IdleO2 = global.ReadElementContentAsString(); // O2 value
                                    break;
                                case "LAMBDA":
                                    global.ReadToFollowing("VALUE");
                                    gasViewModel.Emission.IdleLambda = global.ReadElementContentAsString(); // Lambda value
                                    break;
                            }
                        }

                        global.Dispose();
                        break;
                    default:
                        continue;
                }

            } /* while loop */
            
            c.Dispose();
        }

        /// <summary>
        /// Extracts the numeric part with StringLib before converting. Convert throws if the result
        /// is not a number.
        /// </summary>
        private double ConvertToDouble(string substr)
        {
            return Convert.ToDouble(StringLib.GetNumberFromStrFaster(substr));
        }

        private int ConvertToInt(string substr)
        {
            return Convert.ToInt32(StringLib.GetNumberFromStrFaster(substr));
        }

        /// <summary>
        /// The search "\"CO\"" does not match "\"CO2\"", because the closing quote must directly
        /// follow CO. The window is at most 10 characters after the key, and Math.Min keeps it
        /// inside the string near its end. For example, in "\"RPM\":820," the window starts at
        /// ":820,".
        /// </summary>
        protected override void OnBEAx50Receive(byte[] data, int length)
        {
            string res = StringLib.ByteArrayToString(data, 0, length); // must not be 0 value

            int pos = res.IndexOf("\"CO\"");
            if (pos != -1) gasViewModel.CO = ConvertToDouble(res.Substring(pos + 4, Math.Min(10, res.Length - pos - 4)));
            else gasViewModel.CO = 0;

            pos = res.IndexOf("\"CO2\"");
            if (pos != -1) gasViewModel.CO2 = ConvertToDouble(res.Substring(pos + 5, Math.Min(10, res.Length - pos - 5)));
            else gasViewModel.CO2 = 0;

            pos = res.IndexOf("\"HC\"");
            if (pos != -1) gasViewModel.HC = ConvertToInt(res.Substring(pos + 4, Math.Min(10, res.Length - pos - 4)));
            else gasViewModel.HC = 0;

            pos = res.IndexOf("\"O2\"");
            if (pos != -1) gasViewModel.O2 = ConvertToDouble(res.Substring(pos + 4, Math.Min(10, res.Length - pos - 4)));
            else gasViewModel.O2 = 0;

            pos = res.IndexOf("\"Lam\"");
            if (pos != -1) gasViewModel.Lambd = ConvertToDouble(res.Substring(pos + 5, Math.Min(10, res.Length - pos - 5)));
            else gasViewModel.Lambd = 0;

            pos = res.IndexOf("\"RPM\"");
            if (pos != -1) gasViewModel.RPM = ConvertToInt(res.Substring(pos + 5, Math.Min(10, res.Length - pos - 5)));
            else gasViewModel.RPM = 0;
        }

    }
}
