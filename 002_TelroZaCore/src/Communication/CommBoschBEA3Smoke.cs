/*
 * Computes a smoke K value from a BEA3 report's text. It averages the five-character numbers at
 * the end of each row lying between two short dash marker lines, then stores the result rounded to
 * three decimals in the smoke view model's current test. Any parse error stores 0.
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

    public class CommBoschBEA3Smoke : CommBoschBEA3

    {
        private ISmokeViewModel smokeViewModel;

        public CommBoschBEA3Smoke(IConnectionBase connection, IViewModelBase model) : base(connection, model)

        {
            this.smokeViewModel = model as ISmokeViewModel;
        }


        protected override void OnBEA3Receive(byte[] data, int length)
        {
            // 결과 처리
            string res = StringLib.ByteArrayToString(data, 0, length); // must not be 0 value
            int count = 0;
            try
            {
                float K = 0;
                // Zero is set up front, so an early return when no marker is found leaves 0.
                smokeViewModel.CurrentTest.KValue = K;

                // Removing the long dash lines first means only the short marker lines take part
                // in the search.
                res = res.Replace("----------------------------------------------------------------------", string.Empty);

                if (res.IndexOf(" ------------------------------------------------------\r\n") == -1)
                    return;

                res = res.Remove(0, 56 + res.IndexOf(" ------------------------------------------------------\r\n"));

                // Loops while the next marker lies beyond the next line end, meaning a data row
                // comes first. A missing closing marker gives -1 and ends the loop.
                while (res.IndexOf(" ------------------------------------------------------\r\n") > res.IndexOf("\r\n"))
                {
                    K += GetFloat(res.Substring(res.IndexOf("\r\n") - 5, 5));
                    count++;

                    res = res.Remove(0, res.IndexOf("\r\n") + 2);
                }

                if (count > 0)
                {
                    // Example: rows ending 0.50, 0.60 and 0.70 sum to 1.80; divided by 3 this
                    // gives 0.600.
                    K = K / count;
                    K = (float)Math.Round(K, 3);
                    smokeViewModel.CurrentTest.KValue = K;
                }
                else
                {
                    smokeViewModel.CurrentTest.KValue = 0;
                }
            }
            catch
            {
                smokeViewModel.CurrentTest.KValue = 0;
            }
        }
    }
}
