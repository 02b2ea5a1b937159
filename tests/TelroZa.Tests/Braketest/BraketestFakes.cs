using System;
using System.Collections.Generic;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    /// <summary>
    /// These tests set the process-wide CoreControl.appControl and MyVar.BrakeSystem, so they run
    /// on their own, after the parallel collections.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class BraketestGlobalStateCollection
    {
        public const string Name = "Braketest global state";
    }

    /// <summary>
    /// What a brake test needs around it: the app control with settings in memory, a dispatcher
    /// that runs at once and a link that reports the station relay's protocol.
    /// </summary>
    internal static class BraketestFakes
    {
        public static CoreControl NewAppControl()
        {
            var appControl = new CoreControl();
            appControl.Settings = new TSettings(new MemorySettings());
            return appControl;
        }

        public class ImmediateDispatcher : ICoreDispatcher
        {
            public void BeginInvoke(Action action)
            {
                action();
            }
        }

        public class MemorySettings : ISettings
        {
            private readonly Dictionary<string, string> values = new Dictionary<string, string>();

            public string GetValueOrDefault(string key, string defaultValue = default)
            {
                return values.TryGetValue(key, out string value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                values[key] = value;
                return true;
            }

            public void Remove(string key)
            {
                values.Remove(key);
            }
        }

        public class UdpConnection : ConnectionBase
        {
            public UdpConnection()
            {
                Protocol = ConnectionProtocol.UDP;
            }
        }
    }
}
