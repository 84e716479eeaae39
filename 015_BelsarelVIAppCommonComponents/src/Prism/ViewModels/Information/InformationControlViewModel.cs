/*
 * Hosts one of several information content views inside the SelectedInformationControlContent
 * region and lets the user step between them. OnNavigatedTo takes the shared data and an
 * InformationControlIndexer from the incoming parameters, rebuilds the list of view names from the
 * indexer's types, then navigates the region to the view at the current index. The Prev and Next
 * commands move the indexer and navigate again, and the Loaded command repeats the navigation.
 * Each navigation passes the same thumbnail, image list, rule-base blocks and editable flag to the
 * content view.
 */
#nullable disable
using System.Collections.Generic;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Belsarel.VI.App.Common.Components.Model.Information;
using Belsarel.VI.App.Common.Components.Model.RuleBase;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.Information
{
    /// <summary>
    /// Both Prism navigation target and navigation source: it receives data by navigation and
    /// passes it on to a child region by navigation.
    /// </summary>
    public class InformationControlViewModel : BindableBase, INavigationAware
    {
        public TaskConnectionThumbnail TaskConnectionThumbnail
        {
            get => _TaskConnectionThumbnail;
            set => SetProperty(ref _TaskConnectionThumbnail, value);
        }

        public Contents.TaskImageViewModelList TaskImageViewModels
        {
            get => _TaskImageViewModels;
            private set => SetProperty(ref _TaskImageViewModels, value);
        }

        public RuleBaseBlockList RuleBaseBlockList
        {
            get => _RuleBaseBlockList;
            private set => SetProperty(ref _RuleBaseBlockList, value);
        }

        /// <summary>
        /// Set by ChangeControlNames from the indexer's entry count, so it reflects whether more
        /// than one content view is available.
        /// </summary>
        public bool IsControlChangeable
        {
            get => _IsControlChangeable;
            set => SetProperty(ref _IsControlChangeable, value);
        }
        public DelegateCommand LoadedCommand { get; private set; }
        public DelegateCommand PrevCommand { get; private set; }
        public DelegateCommand NextCommand { get; private set; }

        public const string IsAnnotation = nameof(IsAnnotation);
        private readonly IRegionManager _RegionManager;
        /// <summary>
        /// Chooses which entry of _ControlNameList is shown, and supplies the type list that list
        /// is built from.
        /// </summary>
        private InformationControlIndexer _Indexer;
        /// <summary>
        /// Parallel to _Indexer.TypeList: position i holds the view name for the i-th type, so
        /// _Indexer.Index can be used directly as a position in this list.
        /// </summary>
        private List<string> _ControlNameList;
        private TaskConnectionThumbnail _TaskConnectionThumbnail;
        private Contents.TaskImageViewModelList _TaskImageViewModels;
        private RuleBaseBlockList _RuleBaseBlockList;
        private bool _IsControlChangeable;
        /// <summary>
        /// Maps each content type to the view name that the region navigates to; covers exactly
        /// three types.
        /// </summary>
        private readonly Dictionary<InformationControlType, string> ControlNameDictionary;
        private bool IsEditable;
        public const string IsEditableParameter = nameof(IsEditableParameter);

        public InformationControlViewModel(IRegionManager regionManager)
        {
            _RegionManager = regionManager;
            _ControlNameList = new List<string>();
            ControlNameDictionary = new Dictionary<InformationControlType, string>()
            {
                {InformationControlType.TaskConnectionThumbnail,nameof(Views.Information.Contents.TaskConnectionThumbnailView)},
                {InformationControlType.SegmentationInformation,nameof(Views.Information.Contents.SegmentationInformationView)},
                {InformationControlType.RuleBaseParameter,nameof(Views.Information.Contents.RuleBaseParameterView)}
            };

            LoadedCommand = new DelegateCommand(Loaded);
            PrevCommand = new DelegateCommand(PrevExec);
            NextCommand = new DelegateCommand(NextExec);
        }
        
        /// <summary>
        /// Relies on _Indexer and _ControlNameList already being set by OnNavigatedTo.
        /// </summary>
        private void ControlChange()
        {
            var param = new NavigationParameters();
            param.Add(nameof(TaskConnectionThumbnail),TaskConnectionThumbnail);
            param.Add(nameof(TaskImageViewModels),TaskImageViewModels);
            param.Add(nameof(RuleBaseBlockList),RuleBaseBlockList);
            param.Add(IsEditableParameter, IsEditable);
            // Because IsNavigationTarget here returns true, navigating to the same view name again
            // can reuse the existing content view, which then receives the new parameters.
            _RegionManager.RequestNavigate(RegionNames.SelectedInformationControlContent, _ControlNameList[_Indexer.Index],param);
        }

        private void ChangeControlNames()
        {
            _ControlNameList = new List<string>();
            foreach (var type in _Indexer.TypeList)
            {
                // A type missing from ControlNameDictionary makes this lookup throw
                // KeyNotFoundException.
                _ControlNameList.Add(ControlNameDictionary[type]);
            }

            // For example, an indexer holding two types gives true and one holding a single type
            // gives false.
            IsControlChangeable = (_Indexer.Count > 1) ? true : false;
        }

        private void Loaded()
        {
            ControlChange();
        }
        private void PrevExec()
        {
            // The index is moved first so that ControlChange navigates to the new position rather
            // than the old one.
            _Indexer.Prev();
            ControlChange();
        }
        private void NextExec()
        {
            _Indexer.Next();
            ControlChange();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext != null)
            {
                var thumbnail = navigationContext.Parameters.GetValue<TaskConnectionThumbnail>(nameof(TaskConnectionThumbnail));
                var taskImageViewModels = navigationContext.Parameters.GetValue<Contents.TaskImageViewModelList>(nameof(TaskImageViewModels));
                var index = navigationContext?.Parameters.GetValue<InformationControlIndexer>(nameof(InformationControlIndexer));
                var blockList = navigationContext?.Parameters.GetValue<RuleBaseBlockList>(nameof(RuleBaseBlockList));
                // A parameter that is absent or null leaves the earlier value in place, so a later
                // navigation that sends only some of the values keeps the rest.
                if (thumbnail != null) TaskConnectionThumbnail = thumbnail;
                if (taskImageViewModels != null) TaskImageViewModels = taskImageViewModels;
                if (blockList != null) RuleBaseBlockList = blockList;
                if (index != null)
                {
                    _Indexer = index;
                }
                IsEditable = navigationContext?.Parameters.GetValue<bool>(IsEditableParameter) ?? true;
                // Names are rebuilt on every arrival, even when no new indexer came, and before
                // ControlChange so that the index refers to the current list.
                ChangeControlNames();
                ControlChange();
            }
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation to this view instead of
        /// creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }
    }
}
