// Stand-ins for the devices and servers this machine lacks (the OBD adapter, the station PC, the
// testers, the upload server). One program: `dotnet run --project stubs/Devices -- KIND ARGS...`.
// Each kind is a class marked [Kind("name")] that implements IStandIn; it answers the wire
// protocol as the project's own code reads and writes it, from data given on its command line.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace TelroZa.Devices
{
    /// <summary>Names a stand-in kind for the command line.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class KindAttribute : Attribute
    {
        public KindAttribute(string name, string usage)
        {
            Name = name;
            Usage = usage;
        }

        public string Name { get; }
        public string Usage { get; }
    }

    /// <summary>A stand-in: built from its command-line arguments, started, stopped.</summary>
    public interface IStandIn : IDisposable
    {
        /// <summary>Starts listening; returns the port taken (0 asks the system for a free one).</summary>
        int Start();
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var kinds = typeof(Program).Assembly.GetTypes()
                .Select(t => (Type: t, Kind: t.GetCustomAttribute<KindAttribute>()))
                .Where(k => k.Kind != null)
                .OrderBy(k => k.Kind.Name)
                .ToList();
            var chosen = kinds.FirstOrDefault(k => args.Length > 0 && k.Kind.Name == args[0]);
            if (chosen.Type == null)
            {
                Console.Error.WriteLine("usage: Devices KIND [options]");
                foreach (var k in kinds)
                {
                    Console.Error.WriteLine($"  {k.Kind.Name} {k.Kind.Usage}");
                }
                return 2;
            }

            using (var standIn = (IStandIn)Activator.CreateInstance(chosen.Type, new object[] { args.Skip(1).ToArray() }))
            {
                int port = standIn.Start();
                Console.WriteLine($"{chosen.Kind.Name} listening on 127.0.0.1:{port}; Ctrl+C stops it");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
