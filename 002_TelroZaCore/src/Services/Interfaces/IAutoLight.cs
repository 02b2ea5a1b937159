/*
 * Defines a single connect call that pairs a named device with a callback that receives integer
 * lists.
 */
using System.Collections.Generic;

namespace TelroZa.Core.Services.Interfaces
{
    public delegate void OnIntListDataCallback(IList<int> opacityMeasurements);

    public interface IAutoLight
    {
        /// <summary>
        /// The callback receives each reported batch of integers, named as opacity measurements,
        /// from the device given by name.
        /// </summary>
        bool Connect(string deviceName, OnIntListDataCallback callback);
    }
}
