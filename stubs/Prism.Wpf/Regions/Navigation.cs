// Stand-in for Prism.Regions navigation contracts (Prism 7): plain stand-in, the parameters, context, result and
// hooks that region navigation hands to views and view models.
using System;
using Prism.Common;

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
        public NavigationParameters()
        {
        }

        public NavigationParameters(string query)
            : base(query)
        {
        }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters parameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            // The query part of the Uri is not read here. Prism's constructor parses it into
            // Parameters and then adds the given ones, whereas this stub's navigation service
            // merges them before calling the constructor.
            Parameters = parameters ?? new NavigationParameters();
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public NavigationContext Context { get; }

        public bool? Result { get; }

        public Exception Error { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        void GoBack();
    }

    public interface IRegionNavigationService
    {
        IRegionNavigationJournal Journal { get; }

        void RequestNavigate(string target);

        void RequestNavigate(string target, NavigationParameters navigationParameters);

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);

        /// <summary>
        /// A new manager with regions of its own (for a window that hosts its own regions).
        /// </summary>
        IRegionManager CreateRegionManager();
    }
}
