using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Tests
{
    /// <summary>
    /// Stands in for an interface: records every call and answers with an empty value (a
    /// completed task, an empty sequence, null or zero).
    /// </summary>
    public class RecordingFake<T> : DispatchProxy where T : class
    {
        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static (T Proxy, RecordingFake<T> Recorder) Create()
        {
            var proxy = DispatchProxy.Create<T, RecordingFake<T>>();
            return (proxy, (RecordingFake<T>)(object)proxy);
        }

        public IEnumerable<object[]> CallsTo(string name) => Calls.Where(c => c.Name == name).Select(c => c.Args);

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            lock (Calls)
            {
                Calls.Add((targetMethod.Name, args));
            }
            return EmptyValue(targetMethod.ReturnType);
        }

        private static object EmptyValue(Type type)
        {
            if (type == typeof(void))
                return null;
            if (type == typeof(Task))
                return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var inner = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(inner).Invoke(null, new[] { EmptyValue(inner) });
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return Array.CreateInstance(type.GetGenericArguments()[0], 0);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Presents an object as an interface it does not declare, calling the members of the same
    /// name and signature. CoreControl has the members TQueue uses but does not declare
    /// ITAppControl.
    /// </summary>
    public class ForwardingFake<T> : DispatchProxy where T : class
    {
        private object target;

        public static T For(object target)
        {
            var proxy = DispatchProxy.Create<T, ForwardingFake<T>>();
            ((ForwardingFake<T>)(object)proxy).target = target;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var parameterTypes = targetMethod.GetParameters().Select(p => p.ParameterType).ToArray();
            var method = target.GetType().GetMethod(targetMethod.Name, parameterTypes)
                ?? throw new MissingMethodException(target.GetType().Name, targetMethod.Name);
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }

    /// <summary>
    /// Records where the view models navigate to.
    /// </summary>
    public class RecordingNavigation : INavigationService
    {
        public List<Type> Destinations { get; } = new List<Type>();
        public int GoBackCount { get; private set; }

        public bool CanGoBack => true;
        public uint BarBackgroundColor { get; set; }

        public void GoBack() => GoBackCount++;

        public Task PopToRootAsync() => Task.CompletedTask;

        public Task<IViewModel> Navigate<TDestinationViewModel>(object parameter = null) where TDestinationViewModel : class, IViewModel
        {
            Destinations.Add(typeof(TDestinationViewModel));
            return Task.FromResult<IViewModel>(null);
        }

        public Task<IViewModel> Popup<TDestinationViewModel>(object parameter = null) where TDestinationViewModel : class, IViewModel
        {
            Destinations.Add(typeof(TDestinationViewModel));
            return Task.FromResult<IViewModel>(null);
        }

        public Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
        {
            Destinations.Add(typeof(TViewModel));
            return Task.FromResult(viewModel);
        }
    }

    /// <summary>
    /// Settings kept in memory.
    /// </summary>
    public class MemorySettings : ISettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetValueOrDefault(string key, string defaultValue = default)
        {
            return values.TryGetValue(key, out var value) ? value : defaultValue;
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

    /// <summary>
    /// The view models read a few services through the service locator when they are made; this
    /// gives them a container holding what register adds and, over it, stand-ins for those (the
    /// permission and data services), and returns it.
    /// </summary>
    public static class TestLocator
    {
        public static IContainer Set(Action<ContainerBuilder> register = null)
        {
            var builder = new ContainerBuilder();
            register?.Invoke(builder);
            builder.RegisterInstance(RecordingFake<IPermissionService>.Create().Proxy).As<IPermissionService>();
            builder.RegisterInstance(RecordingFake<IDataService>.Create().Proxy).As<IDataService>();
            var container = builder.Build();
            var locator = new AutofacServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
            return container;
        }
    }

    /// <summary>Runs dispatched work at once, on the calling thread.</summary>
    public class ImmediateDispatcher : ICoreDispatcher
    {
        public void BeginInvoke(Action action)
        {
            action();
        }
    }
}
