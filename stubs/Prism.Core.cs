// Stand-in for the Prism library (not served by the package registries here): the MVVM base,
// event aggregation, active-awareness, logging facade and module catalog members this program calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        // The context of the thread that built the aggregator (the UI thread in the program).
        private readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var e))
                {
                    e = new TEventType { UIContext = uiContext };
                    events[typeof(TEventType)] = e;
                }
                return (TEventType)e;
            }
        }
    }

    public abstract class EventBase
    {
        internal SynchronizationContext UIContext { get; set; }
        private readonly List<KeyValuePair<Delegate, ThreadOption>> subscribers = new List<KeyValuePair<Delegate, ThreadOption>>();

        protected void InternalSubscribe(Delegate action, ThreadOption option)
        {
            // Subscribers are held by strong reference until unsubscribed, unlike Prism, which by
            // default holds them through weak references so that a collected subscriber drops out.
            lock (subscribers) subscribers.Add(new KeyValuePair<Delegate, ThreadOption>(action, option));
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (subscribers) subscribers.RemoveAll(s => s.Key.Equals(action));
        }

        protected void InternalPublish(Action<Delegate> invoke)
        {
            KeyValuePair<Delegate, ThreadOption>[] current;
            lock (subscribers) current = subscribers.ToArray();
            foreach (var s in current)
            {
                var d = s.Key;
                switch (s.Value)
                {
                    case ThreadOption.UIThread when UIContext != null && UIContext != SynchronizationContext.Current:
                        UIContext.Post(_ => invoke(d), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(_ => invoke(d));
                        break;
                    default:
                        invoke(d);
                        break;
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Returns nothing and takes no filter, unlike Prism's Subscribe, which returns a
        /// SubscriptionToken.
        /// </summary>
        public void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread) => InternalSubscribe(action, threadOption);
        public void Unsubscribe(Action action) => InternalUnsubscribe(action);
        public void Publish() => InternalPublish(d => ((Action)d)());
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread) => InternalSubscribe(action, threadOption);
        public void Unsubscribe(Action<TPayload> action) => InternalUnsubscribe(action);
        public void Publish(TPayload payload) => InternalPublish(d => ((Action<TPayload>)d)(payload));
    }
}

namespace Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }
    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<T>();
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        /// <summary>Makes the view resolvable by name for IRegionManager.RequestNavigate.</summary>
        IContainerRegistry RegisterForNavigation<TView>(string name);
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleInfo
    {
        string ModuleName { get; }
        string ModuleType { get; }
        Collection<string> DependsOn { get; }
    }

    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo(Type type)
        {
            ModuleName = type.Name;
            ModuleType = type.AssemblyQualifiedName;
        }
        public string ModuleName { get; }
        public string ModuleType { get; }
        public Collection<string> DependsOn { get; } = new Collection<string>();
    }

    public interface IModuleCatalog
    {
        IEnumerable<IModuleInfo> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<IModuleInfo> modules = new List<IModuleInfo>();
        public IEnumerable<IModuleInfo> Modules => modules;

        public ModuleCatalog AddModule(Type moduleType, params string[] dependsOn)
        {
            var info = new ModuleInfo(moduleType);
            foreach (var d in dependsOn) info.DependsOn.Add(d);
            modules.Add(info);
            return this;
        }
    }

    /// <summary>The configuration-file catalog; this program keeps no modules in its configuration file.</summary>
    public class ConfigurationModuleCatalog : ModuleCatalog { }

    public interface IModuleInitializer
    {
        void Initialize(IModuleInfo moduleInfo);
    }

    public interface IModuleManager
    {
        void Run();
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleInitializer initializer;
        private readonly IModuleCatalog catalog;

        public ModuleManager(IModuleInitializer moduleInitializer, IModuleCatalog moduleCatalog)
        {
            initializer = moduleInitializer;
            catalog = moduleCatalog;
        }

        public void Run()
        {
            // Modules are initialized in catalog order, and DependsOn is never read, unlike Prism,
            // which initializes a module's dependencies before the module itself.
            foreach (var m in catalog.Modules) initializer.Initialize(m);
        }
    }
}
