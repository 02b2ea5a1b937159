/*
 * Turns text messages from a BEA3 gas analyser into the gas view model's emission readings.
 * Incoming bytes are framed by a small state machine whose buffer, counters and state come from
 * the base class, so one message may span several calls. A byte of value 12 closes a message and
 * hands it to OnBEA3Receive. That method skips to the text after the last long dash line, then
 * reads six idle rows and, after a gap, six increased-speed rows, each row giving one value. An
 * exception anywhere in the parse clears every emission value.
 */
using System;

using System.Collections.Generic;



using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Services;

using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;



namespace TelroZa.Core.Communication

{
    /// <summary>

    /// Connected Komm

    /// </summary>

    public class CommBoschBEA3Gas : CommBoschBEA3

    {
        private IGasViewModel gasViewModel;

        /// <summary>
        /// The model must implement IGasViewModel; otherwise the as-cast leaves gasViewModel null
        /// and the first Clear call throws.
        /// </summary>
        public CommBoschBEA3Gas(IConnectionBase connection, IViewModelBase model) : base(connection, model)

        {
            this.gasViewModel = model as IGasViewModel;
        }


        private void BEA3_DataReceived(byte[] RXbuf, int Len)

        {

            // WorkCount, State, DoneCount, Public_RXBuffer and MAXLength are base-class members,
            // so framing state carries over between calls.
            for (WorkCount = 0; WorkCount < Len; WorkCount++)

            {
                switch (State)
                {

                    // The first byte of a frame is stored at index 0, and state switches to
                    // collecting.
                    case "IDLE":

                        DoneCount = 0;

                        Public_RXBuffer[DoneCount] = RXbuf[WorkCount];

                        State = "WDATA";

                        break;

                    case "WDATA":

                        // Guards the buffer. Once DoneCount reaches MAXLength, the partial frame
                        // is dropped.
                        if (DoneCount < MAXLength)

                        {

                            Public_RXBuffer[DoneCount] = RXbuf[WorkCount];

                            if (Public_RXBuffer[DoneCount] == 12)

                            {

                                // The length passed is the terminator's index, so the 12 byte
                                // itself is left out of the text.
                                OnBEA3Receive(Public_RXBuffer, DoneCount); // 데이터 받기

                                DoneCount = 0;

                                State = "IDLE";

                            }

                            // After a terminator this sets DoneCount to 1, but the IDLE branch
                            // resets it to 0 on the next byte.
                            DoneCount = DoneCount + 1;

                        }
                        else

                        {
                            // The byte that hit the limit is discarded, and the next byte starts a
                            // new frame.
                            DoneCount = 0;

                            State = "IDLE";

                        }

                        break;

                    default:

                        break;

                }

            }

        }

        /// <summary>
        /// Each row is read by its position relative to the row's CRLF, so the report layout must
        /// match exactly. A missing marker makes Substring or Remove get a negative index, which
        /// throws and lands in the catch.
        /// </summary>
        protected override void OnBEA3Receive(byte[] data, int length)
        {
            // 결과 처리
            
            string res = StringLib.ByteArrayToString(data, 0, length); // must not be 0 value

            // Clearing first means rows marked "---", or a message without dashes, leave their
            // fields empty.
            gasViewModel.Emission.Clear();
            try
            {
                if (res.IndexOf("----------------------------------------------------------------------") == -1)
                    return;

                // Drops everything up to 70 characters past the start of the first dash line.
                res = res.Remove(0, 70 + res.IndexOf("----------------------------------------------------------------------"));

                // Repeats while more than one dash line remains, so res ends up starting after the
                // last one.
                while (res.IndexOf("----------------------------------------------------------------------") != res.LastIndexOf("----------------------------------------------------------------------"))
                {
                    res = res.Remove(0, 70 + res.IndexOf("----------------------------------------------------------------------"));
                }

                // Moves to the first idle row, which begins at a "[" character.
                res = res.Remove(0, res.IndexOf("["));

                // Row rule: if the three characters before CRLF are "---", the value is absent and
                // stays empty. If the last two are "OK", the 5 characters starting 19 before CRLF
                // are read. Otherwise the 5 characters just before CRLF are read. For example, a
                // row ending in " 1.02\r\n" yields GetFloat(" 1.02").
                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IdleSpeed = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IdleSpeed = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();

                // Drops the row just read, so the next IndexOf("\r\n") finds the following row's
                // end.
                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IdleLambda = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IdleLambda = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IdleCO = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IdleCO = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IdleCO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IdleCO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IdleHC = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IdleHC = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IdleO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IdleO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                // Skips the last idle row and one more line, then moves to the "[" that starts the
                // increased-speed rows.
                res = res.Remove(0, res.IndexOf("\r\n") + 2);
                res = res.Remove(0, res.IndexOf("\r\n") + 2);
                res = res.Remove(0, res.IndexOf("["));

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IncrSpeed = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IncrSpeed = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IncrLambda = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IncrLambda = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IncrCO = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IncrCO = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();                    

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IncrCO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IncrCO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IncrHC = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IncrHC = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();

                res = res.Remove(0, res.IndexOf("\r\n") + 2);

                if (res.Substring(res.IndexOf("\r\n") - 3, 3) != "---")
                    if (res.Substring(res.IndexOf("\r\n") - 2, 2) != "OK")
                        gasViewModel.Emission.IncrO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5)).ToString();
                    else
                        gasViewModel.Emission.IncrO2 = GetFloat(res.Substring(res.IndexOf("\r\n") - 19, 5)).ToString();

                res = res.Remove(0, res.IndexOf("\r\n") + 2);
            }
            catch
            {
                // Clears again so that values written before the failure do not survive.
                gasViewModel.Emission.Clear();
            }
        }        

    }

}
