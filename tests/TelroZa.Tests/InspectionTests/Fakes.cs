using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using TelroZa.Core.Interfaces;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    /// <summary>
    /// A stand-in for any interface: every call is recorded, a Task comes back completed and any
    /// other result is the type's default.
    /// </summary>
    public class Recorder<T> : DispatchProxy where T : class
    {
        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static (T Proxy, Recorder<T> Recorder) Create()
        {
            var proxy = DispatchProxy.Create<T, Recorder<T>>();
            return (proxy, (Recorder<T>)(object)proxy);
        }

        public IEnumerable<object[]> CallsTo(string name)
        {
            return Calls.Where(c => c.Name == name).Select(c => c.Args);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            lock (Calls)
            {
                Calls.Add((targetMethod.Name, args));
            }

            var type = targetMethod.ReturnType;
            if (type == typeof(void))
                return null;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                var value = result.IsValueType ? Activator.CreateInstance(result) : null;
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { value });
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// The view models read a few services through the service locator when they are made; these
    /// tests give them a container holding only stand-ins for those.
    /// </summary>
    public static class TestLocator
    {
        public static void Set()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Recorder<IPermissionService>.Create().Proxy).As<IPermissionService>();
            var container = builder.Build();
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));
        }
    }

    /// <summary>
    /// These tests set the process-wide CoreControl.appControl and service locator, so they run
    /// on their own, after the parallel collections.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class GlobalStateCollection
    {
        public const string Name = "Inspection tests global state";
    }
}
