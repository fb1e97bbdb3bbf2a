// Stand-in for Prism's region navigation (Prism is not served by the package registries here):
// named regions declared in XAML, views registered by name, RequestNavigate, activation and
// the navigation callbacks on views and their view models; and the view model locator that gives a
// view its view model.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using CommonServiceLocator;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]

namespace Prism.Regions
{
    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationContext
    {
        public NavigationContext(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewSortHintAttribute : Attribute
    {
        public ViewSortHintAttribute(string hint) { Hint = hint; }
        public string Hint { get; }
    }

    public interface IRegion
    {
        string Name { get; }
        IEnumerable<object> Views { get; }
        IEnumerable<object> ActiveViews { get; }
        void Add(object view);
        void Activate(object view);
        void Deactivate(object view);
    }

    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
        void Add(IRegion region);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        void RequestNavigate(string regionName, Uri source);
        void RequestNavigate(string regionName, string source);
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// A region shows its active views in its host: a ContentControl shows one at a time (the
    /// first view it gets until another is activated), an ItemsControl lists them ordered by
    /// ViewSortHint, a Selector (a TabControl) lists all views and selects the one active view. A
    /// region without host only keeps its views.
    /// </summary>
    public class Region : IRegion
    {
        private readonly List<object> views = new List<object>();
        private readonly List<object> active = new List<object>();
        private readonly object host;
        private readonly bool isList;
        private readonly bool isContent;

        public Region(string name, object host = null)
        {
            Name = name;
            this.host = host;
            isList = host != null && HostUpdater.IsList(host);
            isContent = host != null && HostUpdater.IsContent(host);
            if (host != null) HostUpdater.OnSelected(host, Activate);
        }

        public string Name { get; }
        public IEnumerable<object> Views => views.ToArray();
        public IEnumerable<object> ActiveViews => active.ToArray();

        public void Add(object view)
        {
            // A view already in the region is ignored here, while Prism's Region.Add throws an
            // InvalidOperationException for it.
            if (views.Contains(view)) return;
            views.Add(view);
            views.Sort((a, b) => string.CompareOrdinal(Hint(a), Hint(b)));
            // A list shows every view; a content host shows the first view it gets until another is activated.
            if (isList || (isContent && !active.Any())) Activate(view);
            else UpdateHost();
        }

        public void Activate(object view)
        {
            // A view not yet in the region is added first, while Prism's Activate throws an
            // ArgumentException for a view the region does not contain.
            Add(view);
            if (active.Contains(view)) return;
            if (!isList)
            {
                foreach (var other in active.ToArray()) Deactivate(other);
            }
            active.Add(view);
            UpdateHost();
            SetActive(view, true);
        }

        public void Deactivate(object view)
        {
            if (!active.Remove(view)) return;
            UpdateHost();
            SetActive(view, false);
        }

        private static string Hint(object view) =>
            ((ViewSortHintAttribute)Attribute.GetCustomAttribute(view.GetType(), typeof(ViewSortHintAttribute)))?.Hint ?? "";

        private void UpdateHost()
        {
            if (host != null) HostUpdater.Update(host, views.ToList(), views.Where(active.Contains).ToList());
        }

        private static void SetActive(object view, bool isActive)
        {
            foreach (var target in RegionManager.ViewAndModel(view).OfType<IActiveAware>()) target.IsActive = isActive;
        }
    }

    /// <summary>Kept apart so that regions without host never load WPF's controls.</summary>
    internal static class HostUpdater
    {
        [ThreadStatic] private static bool updating;

        public static bool IsContent(object host) => host is ContentControl;

        public static bool IsList(object host) => host is ItemsControl && !(host is ContentControl) && !(host is Selector);

        /// <summary>A tab the user selects becomes the region's active view.</summary>
        public static void OnSelected(object host, Action<object> activate)
        {
            if (host is Selector s)
                s.SelectionChanged += (o, e) => { if (!updating && e.OriginalSource == s && s.SelectedItem != null) activate(s.SelectedItem); };
        }

        public static void Update(object host, List<object> all, List<object> shown)
        {
            updating = true;
            try
            {
                if (host is ContentControl cc) cc.Content = shown.FirstOrDefault();
                else if (host is ItemsControl ic)
                {
                    ic.Items.Clear();
                    foreach (var v in host is Selector ? all : shown) ic.Items.Add(v);
                    if (host is Selector s) s.SelectedItem = shown.FirstOrDefault();
                }
            }
            finally { updating = false; }
        }
    }

    public class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IRegion this[string regionName] =>
            regions.TryGetValue(regionName, out var r) ? r : throw new KeyNotFoundException($"Region {regionName} is not registered");

        public bool ContainsRegionWithName(string regionName) => regions.ContainsKey(regionName);

        public void Add(IRegion region)
        {
            // A second region with the same name replaces the first here, while Prism's
            // RegionCollection.Add throws for a name that is already registered.
            regions[region.Name] = region;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region));
        }

        public IEnumerator<IRegion> GetEnumerator() => regions.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RegionManager : IRegionManager
    {
        // Navigations and registrations for regions whose view is not created yet.
        private readonly List<KeyValuePair<string, Action<IRegion>>> pending = new List<KeyValuePair<string, Action<IRegion>>>();

        public RegionManager()
        {
            Regions.CollectionChanged += (s, e) =>
            {
                foreach (IRegion region in e.NewItems)
                {
                    var due = pending.Where(p => p.Key == region.Name).ToList();
                    pending.RemoveAll(due.Contains);
                    due.ForEach(p => p.Value(region));
                }
            };
        }

        public IRegionCollection Regions { get; } = new RegionCollection();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);
        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is string name && ServiceLocator.IsLocationProviderSet)
                ServiceLocator.Current.GetInstance<IRegionManager>().Regions.Add(new Region(name, d));
        }

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute));

        /// <summary>
        /// Navigation to a region not created yet is queued and runs when that region is added,
        /// while Prism's RequestNavigate does not wait and reports the navigation as failed.
        /// </summary>
        public void RequestNavigate(string regionName, Uri source) => WhenRegion(regionName, region => Navigate(region, source));

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            WhenRegion(regionName, region => region.Add(ServiceLocator.Current.GetInstance(viewType)));
            return this;
        }

        private void WhenRegion(string regionName, Action<IRegion> action)
        {
            if (Regions.ContainsRegionWithName(regionName)) action(Regions[regionName]);
            else pending.Add(new KeyValuePair<string, Action<IRegion>>(regionName, action));
        }

        private static void Navigate(IRegion region, Uri source)
        {
            var context = new NavigationContext(source);
            var viewName = source.OriginalString.Split('?')[0];
            var view = region.Views.FirstOrDefault(v => v.GetType().Name == viewName &&
                ViewAndModel(v).OfType<INavigationAware>().All(n => n.IsNavigationTarget(context)));
            if (view == null)
            {
                view = ServiceLocator.Current.GetInstance<object>(viewName);
                region.Add(view);
            }
            foreach (var old in region.ActiveViews.Where(v => v != view))
            {
                foreach (var n in ViewAndModel(old).OfType<INavigationAware>()) n.OnNavigatedFrom(context);
            }
            region.Activate(view);
            foreach (var n in ViewAndModel(view).OfType<INavigationAware>()) n.OnNavigatedTo(context);
        }

        /// <summary>The view and, for a WPF element, its DataContext; read by reflection so that plain views need no WPF.</summary>
        internal static IEnumerable<object> ViewAndModel(object view)
        {
            yield return view;
            var model = view.GetType().GetProperty("DataContext")?.GetValue(view);
            if (model != null && model != view) yield return model;
        }
    }
}

namespace Prism.Mvvm
{
    /// <summary>Finds the view model type of a view and creates it through the service locator.</summary>
    public static class ViewModelLocationProvider
    {
        private static Func<Type, Type> viewModelType = view =>
            Type.GetType(view.FullName.Replace(".Views.", ".ViewModels.") + (view.Name.EndsWith("View") ? "Model" : "ViewModel") + ", " + view.Assembly.FullName);

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> resolver) => viewModelType = resolver;

        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var type = viewModelType(view.GetType());
            if (type != null) setDataContext(view, ServiceLocator.Current.GetInstance(type));
        }
    }

    /// <summary>AutoWireViewModel="True" in a view's XAML sets its DataContext to its view model.</summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);
        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && ServiceLocator.IsLocationProviderSet)
                ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, model) => ((FrameworkElement)view).DataContext = model);
        }
    }
}
