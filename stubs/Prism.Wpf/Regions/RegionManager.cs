// Stand-in for Prism.Regions.RegionManager (Prism 7): plain stand-in. A ContentControl marked with the attached
// RegionName becomes a region of the nearest region manager above it (set with the attached RegionManager);
// RequestNavigate shows the registered view there, waiting for the region when it is not loaded yet.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prism.Ioc;

namespace Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        private readonly Dictionary<string, List<Action<Region>>> _pending = new Dictionary<string, List<Action<Region>>>();

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject obj) => (IRegionManager)obj.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject obj, IRegionManager value) => obj.SetValue(RegionManagerProperty, value);

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, source, null);
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), null, navigationParameters);
        }

        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            Action<Region> navigate = region => region.Navigate(source, navigationCallback, navigationParameters);
            Region found;
            lock (_regions)
            {
                // A region that has not been added yet holds the request until AddRegion runs.
                // Prism instead reports a failed result through the callback at once.
                if (!_regions.TryGetValue(regionName, out found))
                {
                    if (!_pending.TryGetValue(regionName, out var waiting))
                    {
                        _pending[regionName] = waiting = new List<Action<Region>>();
                    }

                    waiting.Add(navigate);
                    return;
                }
            }

            navigate(found);
        }

        public IRegionManager CreateRegionManager()
        {
            return new RegionManager();
        }

        /// <summary>
        /// Adds (or replaces) a region under its name and runs the navigations that waited for it.
        /// </summary>
        private void AddRegion(Region region)
        {
            List<Action<Region>> waiting;
            lock (_regions)
            {
                // Here a second region with the same name replaces the first. Prism's region
                // collection throws when a name is added twice.
                _regions[region.Name] = region;
                _pending.TryGetValue(region.Name, out waiting);
                _pending.Remove(region.Name);
            }

            waiting?.ForEach(navigate => navigate(region));
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not string name || string.IsNullOrEmpty(name))
            {
                return;
            }

            if (d is not ContentControl host)
            {
                // Prism also hosts regions in an ItemsControl or a Selector through its region
                // adapters. In this stub, any host other than a ContentControl throws.
                throw new NotSupportedException("Only a ContentControl can host a region: " + d.GetType().FullName);
            }

            var region = new Region(name, host);
            if (!TryRegister(region, false))
            {
                RoutedEventHandler loaded = null;
                loaded = (sender, args) =>
                {
                    host.Loaded -= loaded;
                    TryRegister(region, true);
                };
                host.Loaded += loaded;
            }
        }

        /// <summary>
        /// Registers the region with the first region manager found on the way up the element tree; once the
        /// host is loaded and none is found, with the application's region manager.
        /// </summary>
        private static bool TryRegister(Region region, bool useDefault)
        {
            IRegionManager manager = null;
            for (DependencyObject current = region.Host; current != null && manager == null; current = GetParent(current))
            {
                manager = GetRegionManager(current);
            }

            if (manager == null && useDefault && ContainerLocator.Container != null)
            {
                manager = ContainerLocator.Container.Resolve<IRegionManager>();
            }

            if (manager is not RegionManager regionManager)
            {
                return false;
            }

            regionManager.AddRegion(region);
            return true;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            var parent = LogicalTreeHelper.GetParent(element);
            if (parent == null && (element is Visual || element is System.Windows.Media.Media3D.Visual3D))
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            return parent ?? (element as FrameworkElement)?.TemplatedParent;
        }
    }

    /// <summary>
    /// A named place in the window (a ContentControl) that shows one view at a time and keeps the views shown
    /// before, so that navigating back to one reuses it.
    /// </summary>
    internal class Region
    {
        public Region(string name, ContentControl host)
        {
            Name = name;
            Host = host;
            NavigationService = new RegionNavigationService(this);
        }

        public string Name { get; }

        public ContentControl Host { get; }

        public List<object> Views { get; } = new List<object>();

        public object ActiveView => Host.Content;

        public RegionNavigationService NavigationService { get; }

        public void Activate(object view)
        {
            // Views stay in the region after navigation moves away from them. Prism removes a view
            // whose view or view model implements IRegionMemberLifetime with KeepAlive false,
            // which this stub does not check.
            if (!Views.Contains(view))
            {
                Views.Add(view);
            }

            Host.Content = view;
        }

        public void Navigate(Uri target, Action<NavigationResult> callback, NavigationParameters parameters)
        {
            if (Host.Dispatcher.CheckAccess())
            {
                NavigationService.RequestNavigate(target, callback, parameters);
            }
            else
            {
                Host.Dispatcher.Invoke(() => NavigationService.RequestNavigate(target, callback, parameters));
            }
        }
    }
}
