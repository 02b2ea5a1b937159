/*
 * A dispatcher whose BeginInvoke queues an action without waiting for it.
 */
using System;

namespace TelroZa.Core.Helpers
{
    public interface ICoreDispatcher
    {
        void BeginInvoke(Action action);
    }
}
