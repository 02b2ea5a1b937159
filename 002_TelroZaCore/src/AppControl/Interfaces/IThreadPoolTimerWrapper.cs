/*
 * Timer abstraction whose Enabled flag is get-only; callers act through Start, Stop and Interval.
 */
using System;

namespace TelroZa.Core.AppControl.Interfaces
{
    public interface IThreadPoolTimerWrapper
    {
        bool Enabled { get; }
        TimeSpan Interval { get; set; }
        void Start();
        void Stop();
    }
}
