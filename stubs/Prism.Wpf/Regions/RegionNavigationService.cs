// Stand-in for Prism.Regions.RegionNavigationService and its journal (Prism 7): plain stand-in. Navigating asks
// the shown view (and its view model) to confirm, takes a view of the target already in the region that says it
// is the navigation target or creates the registered view with its view model, calls OnNavigatedFrom on the shown
// view, shows the target, calls OnNavigatedTo on it and records the step for GoBack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Common;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;

namespace Prism.Regions
{
    internal class RegionNavigationService : IRegionNavigationService
    {
        private static readonly Dictionary<string, Type> _viewTypes = new Dictionary<string, Type>();

        private readonly Region _region;

        private readonly RegionNavigationJournal _journal;

        public RegionNavigationService(Region region)
        {
            _region = region;
            _journal = new RegionNavigationJournal(this);
        }

        public IRegionNavigationJournal Journal => _journal;

        public static void RegisterViewName(string name, Type viewType)
        {
            _viewTypes[name] = viewType;
        }

        public void RequestNavigate(string target)
        {
            RequestNavigate(target, null);
        }

        public void RequestNavigate(string target, NavigationParameters navigationParameters)
        {
            RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), null, navigationParameters);
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var text = target.OriginalString;
            var parameters = new NavigationParameters(UriParsingHelper.GetQuery(text));
            if (navigationParameters != null)
            {
                foreach (var parameter in navigationParameters)
                {
                    parameters.Add(parameter.Key, parameter.Value);
                }
            }

            var context = new NavigationContext(this, target, parameters);
            var callback = navigationCallback ?? (_ => { });
            var confirmers = ViewAndViewModel(_region.ActiveView).OfType<IConfirmNavigationRequest>().ToList();
            Confirm(confirmers, 0, context, confirmed =>
            {
                if (!confirmed)
                {
                    callback(new NavigationResult(context, false));
                    return;
                }

                try
                {
                    Execute(UriParsingHelper.GetTarget(text), context, callback);
                }
                catch (Exception ex)
                {
                    // A failure goes only to the trace output and the callback. Prism's service
                    // also raises NavigationFailed, and it has Navigating and Navigated events as
                    // well; this stub has none of these.
                    NavigationLog.Failed(_region.Name, text, ex);
                    callback(new NavigationResult(context, ex));
                }
            });
        }

        private static void Confirm(List<IConfirmNavigationRequest> confirmers, int index, NavigationContext context, Action<bool> done)
        {
            if (index >= confirmers.Count)
            {
                done(true);
                return;
            }

            confirmers[index].ConfirmNavigationRequest(context, confirmed =>
            {
                if (confirmed)
                {
                    Confirm(confirmers, index + 1, context, done);
                }
                else
                {
                    done(false);
                }
            });
        }

        private void Execute(string name, NavigationContext context, Action<NavigationResult> callback)
        {
            var view = FindView(name, context) ?? CreateView(name);
            var active = _region.ActiveView;
            if (active != null)
            {
                foreach (var aware in ViewAndViewModel(active).OfType<INavigationAware>())
                {
                    aware.OnNavigatedFrom(context);
                }
            }

            _region.Activate(view);
            _journal.Record(new JournalEntry(context.Uri, context.Parameters));
            foreach (var aware in ViewAndViewModel(view).OfType<INavigationAware>())
            {
                aware.OnNavigatedTo(context);
            }

            callback(new NavigationResult(context, true));
        }

        /// <summary>
        /// A view already in the region that goes by the name (its class name or the registered one) and, when it
        /// or its view model is INavigationAware, answers IsNavigationTarget with true.
        /// </summary>
        private object FindView(string name, NavigationContext context)
        {
            _viewTypes.TryGetValue(name, out var registered);
            foreach (var view in _region.Views)
            {
                var type = view.GetType();
                if (type != registered && type.Name != name && type.FullName != name)
                {
                    continue;
                }

                var aware = view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
                if (aware == null || aware.IsNavigationTarget(context))
                {
                    return view;
                }
            }

            return null;
        }

        private static object CreateView(string name)
        {
            if (!_viewTypes.ContainsKey(name))
            {
                throw new InvalidOperationException("No view is registered for navigation under the name " + name + ".");
            }

            var view = ContainerLocator.Container.Resolve(typeof(object), name);
            ViewModelLocationProvider.AutoWire(view);
            return view;
        }

        private static IEnumerable<object> ViewAndViewModel(object view)
        {
            if (view == null)
            {
                yield break;
            }

            yield return view;
            if (view is FrameworkElement element && element.DataContext != null && element.DataContext != view)
            {
                yield return element.DataContext;
            }
        }
    }

    internal class JournalEntry
    {
        public JournalEntry(Uri uri, NavigationParameters parameters)
        {
            Uri = uri;
            Parameters = parameters;
        }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    /// <summary>
    /// This journal keeps only a back stack. Prism's journal also keeps a forward stack for
    /// GoForward and CanGoForward, clears it on each new navigation, and has Clear and
    /// CurrentEntry.
    /// </summary>
    internal class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<JournalEntry> _back = new Stack<JournalEntry>();

        private readonly IRegionNavigationService _navigationService;

        private JournalEntry _current;

        private bool _goingBack;

        public RegionNavigationJournal(IRegionNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public bool CanGoBack => _back.Count > 0;

        public void GoBack()
        {
            if (!CanGoBack)
            {
                return;
            }

            var entry = _back.Peek();
            _goingBack = true;
            _navigationService.RequestNavigate(entry.Uri, result =>
            {
                _goingBack = false;
                if (result.Result == true)
                {
                    _back.Pop();
                    _current = entry;
                }
            }, entry.Parameters);
        }

        public void Record(JournalEntry entry)
        {
            if (_goingBack)
            {
                return;
            }

            if (_current != null)
            {
                _back.Push(_current);
            }

            _current = entry;
        }
    }
}
