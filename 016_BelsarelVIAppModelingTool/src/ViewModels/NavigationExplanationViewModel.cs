/*
 * Shows an explanation dialog for one work step. The constructor builds a fixed table that maps
 * each NavigationType to a NavigationExplanation. Each entry's texts, link and thumbnail come from
 * resources. OnDialogOpened then reads the requested type from the dialog parameters, looks it up
 * in that table and assigns it to SelectedNavigation. That setter copies each field into its own
 * bindable property for the view. Three commands open either the selected entry's link or the two
 * fixed URLs through the shell. Any failure to open a link is logged instead of thrown. The table
 * must exist before OnDialogOpened runs, and the constructor guarantees this.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    ///     作業指示説明ウィンドウの ViewModel
    /// </summary>
    public class NavigationExplanationViewModel : DialogWindowViewModel
    {
        /// <summary>
        ///     作業支持の種類
        /// </summary>
        public const string NavigationTypeKey = "NavigationType";

        /// <summary>
        /// These backing fields hold copies of the selected entry's values so the view can bind to
        /// each one separately. SelectedNavigation's setter overwrites all of them together, but
        /// each public setter can also change one on its own.
        /// </summary>
        private string _selectedNavigationTitle;
        private string _selectedNavigationOperationMessage;
        private string _selectedNavigationMessage;
        private string _selectedNavigationDetailsMessage;
        private string _selectedNavigationLink;
        /// <summary>
        /// This is the entry most recently assigned through SelectedNavigation. The individual
        /// properties above may differ from it if they were later set directly.
        /// </summary>
        private NavigationExplanation _selectedNavigation;
        private BitmapSource _selectedNavigationThumbnailImage;

        /// <summary>
        /// The reader is kept after construction because the dialog title and the home page and
        /// forum URLs are read from it later, at open and click time.
        /// </summary>
        private readonly IResourceReader _resourceReader;
        /// <summary>
        /// The table is filled once in the constructor with seven entries, one per listed
        /// NavigationType. OnDialogOpened looks entries up with the indexer, so a type that is not
        /// a key throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<NavigationType, NavigationExplanation> _navigationExplanationsMap;
        /// <summary>
        /// This backing field is assigned once, at the end of the constructor.
        /// </summary>
        private IReadOnlyCollection<NavigationExplanation> _navigationExplanations;

        /// <summary>
        ///     選択中の作業支持のタイトル
        /// </summary>
        public string SelectedNavigationTitle
        {
            get => _selectedNavigationTitle;
            // Every property setter in this class goes through SetProperty, the base class's
            // change-notifying setter, so bound views are told about new values.
            set => SetProperty(ref _selectedNavigationTitle, value);
        }

        /// <summary>
        ///     選択中の作業支持の作業指示
        /// </summary>
        public string SelectedNavigationOperationMessage
        {
            get => _selectedNavigationOperationMessage;
            set => SetProperty(ref _selectedNavigationOperationMessage, value);
        }

        /// <summary>
        ///     選択中の作業支持の説明メッセージ
        /// </summary>
        public string SelectedNavigationMessage
        {
            get => _selectedNavigationMessage;
            set => SetProperty(ref _selectedNavigationMessage, value);
        }

        /// <summary>
        ///     選択中の作業支持の説明メッセージ
        /// </summary>
        public string SelectedNavigationDetailsMessage
        {
            get => _selectedNavigationDetailsMessage;
            set => SetProperty(ref _selectedNavigationDetailsMessage, value);
        }

        /// <summary>
        ///     選択中の作業支持について記載されたページへのリンク
        /// </summary>
        public string SelectedNavigationLink
        {
            get => _selectedNavigationLink;
            set => SetProperty(ref _selectedNavigationLink, value);
        }

        /// <summary>
        /// 選択中の作業支持
        /// </summary>
        public NavigationExplanation SelectedNavigation
        {
            get => _selectedNavigation;
            set
            {
                // The field is stored first because the six copies below read from
                // _selectedNavigation rather than from value. The assigned entry must not be null,
                // since each following line dereferences it.
                SetProperty(ref _selectedNavigation, value);
                // Each copy goes through its own property setter, so every binding on the separate
                // Title, message, link and image properties is notified when a new entry is
                // selected.
                SelectedNavigationTitle = _selectedNavigation.Title;
                SelectedNavigationMessage = _selectedNavigation.Message;
                SelectedNavigationOperationMessage = _selectedNavigation.OperationMessage;
                SelectedNavigationDetailsMessage = _selectedNavigation.DetailsMessage;
                SelectedNavigationLink = _selectedNavigation.ExplanationLink;
                SelectedNavigationThumbnailImage = _selectedNavigation.ThumbnailImage;
            }
        }

        /// <summary>
        /// 選択中の作業支持について記載されたページのサムネイル
        /// </summary>
        public BitmapSource SelectedNavigationThumbnailImage
        {
            get => _selectedNavigationThumbnailImage;
            // This property is filled only from the selected entry's ThumbnailImage, which the
            // constructor loads as a BitmapImage.
            set => SetProperty(ref _selectedNavigationThumbnailImage, value);
        }

        /// <summary>
        /// リンクが押下されたときのコマンド
        /// </summary>
        public DelegateCommand LinkClickCommand { get; }

        /// <summary>
        /// ひめなびのホームページへのリンクが押下されたときのコマンド
        /// </summary>
        public DelegateCommand HomePageLinkClickCommand { get; }

        /// <summary>
        ///     ひめなびのフォーラムへのリンクが押下されたときのコマンド
        /// </summary>
        public DelegateCommand ForumClickCommand { get; }

        /// <summary>
        ///     説明ページのコレクション
        /// </summary>
        public IReadOnlyCollection<NavigationExplanation> NavigationExplanations
        {
            // The list holds the same NavigationExplanation objects as the table's values, so
            // either path reaches the same entries.
            get => _navigationExplanations;
            // The setter is private; the collection is set only in the constructor and stays fixed
            // for the life of the view model.
            private set => SetProperty(ref _navigationExplanations, value);
        }

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="resourceReader">リソースから値を取得する<see cref="IResourceReader"/>のインスタンス</param>
        /// <exception cref="ArgumentNullException"><paramref name="resourceReader"/>が<c>null</c></exception>
        public NavigationExplanationViewModel(IResourceReader resourceReader)
        {
            // The null check runs before the reader is used to build the table below, so a null
            // argument fails here with ArgumentNullException and not partway through construction.
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            // The commands are created without a can-execute delegate, so they are always enabled.
            // Whether a link actually opens is decided inside OpenLink.
            LinkClickCommand = new DelegateCommand(LinkClick);
            HomePageLinkClickCommand = new DelegateCommand(HomePageLinkClick);
            ForumClickCommand = new DelegateCommand(ForumClick);
            // The table has seven entries, each built the same way. Six resource keys per entry
            // are formed with nameof on DialogKeys members, so each key is the member name itself,
            // for example "Explanation_Training_Title". Thumbnails are read as BitmapImage and
            // stored in the BitmapSource property. To add a NavigationType, add an entry here with
            // its six keys, or opening the dialog for that type will throw.
            _navigationExplanationsMap = new Dictionary<NavigationType, NavigationExplanation>
            {
                {
                    NavigationType.None, new NavigationExplanation
                    {
                        NavigationType = NavigationType.None,
                        Title = resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_None_Title)),
                        Message = resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_None_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_None_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_None_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_None_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_None_ThumbnailImage))
                    }
                },
                {
                    NavigationType.CreateDataset, new NavigationExplanation
                    {
                        NavigationType = NavigationType.CreateDataset,
                        Title =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateDataset_Title)),
                        Message =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateDataset_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateDataset_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateDataset_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateDataset_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_CreateDataset_ThumbnailImage))
                    }
                },
                {
                    NavigationType.CreateProject, new NavigationExplanation
                    {
                        NavigationType = NavigationType.CreateProject,
                        Title =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateProject_Title)),
                        Message =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateProject_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateProject_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateProject_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_CreateProject_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_CreateProject_ThumbnailImage))
                    }
                },
                {
                    NavigationType.SelectModel, new NavigationExplanation
                    {
                        NavigationType = NavigationType.SelectModel,
                        Title =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_SelectModel_Title)),
                        Message =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_SelectModel_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_SelectModel_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_SelectModel_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_SelectModel_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_SelectModel_ThumbnailImage))
                    }
                },
                {
                    NavigationType.Annotation, new NavigationExplanation
                    {
                        NavigationType = NavigationType.Annotation,
                        Title =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_Annotation_Title)),
                        Message =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Annotation_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Annotation_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Annotation_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Annotation_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_Annotation_ThumbnailImage))
                    }
                },
                {
                    NavigationType.Training, new NavigationExplanation
                    {
                        NavigationType = NavigationType.Training,
                        Title =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_Training_Title)),
                        Message =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Training_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Training_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Training_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Training_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_Training_ThumbnailImage))
                    }
                },
                {
                    NavigationType.Evaluation, new NavigationExplanation
                    {
                        NavigationType = NavigationType.Evaluation,
                        Title =
                            resourceReader.GetValue<string>(nameof(DialogKeys.Explanation_Evaluation_Title)),
                        Message =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Evaluation_Message)),
                        OperationMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Evaluation_OperationMessage)),
                        DetailsMessage =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Evaluation_DetailsMessage)),
                        ExplanationLink =
                            resourceReader.GetValue<string>(nameof(DialogKeys
                                .Explanation_Evaluation_ExplanationLink)),
                        ThumbnailImage = resourceReader.GetValue<BitmapImage>(nameof(DialogKeys.Explanation_Evaluation_ThumbnailImage))
                    }
                }
            };
            // ToList copies the table's values into a separate list. Later changes to the table
            // would not change this collection, but the entries themselves are shared objects.
            NavigationExplanations = _navigationExplanationsMap.Values.ToList();
        }

        /// <inheritdoc />
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // Prism passes the parameters given to the dialog service. A null value is rejected
            // before any state is changed.
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The title is read from resources each time the dialog opens rather than once in the
            // constructor, and the window is fixed at its laid-out size.
            Title = _resourceReader.GetValue<string>(nameof(DialogTitles.Explanation));
            ResizeMode = ResizeMode.NoResize;

            // The caller must supply a NavigationType under NavigationTypeKey for this dialog to
            // show the matching explanation.
            var navigationType = parameters.GetValue<NavigationType>(NavigationTypeKey);

            // The indexer throws for any type that is not one of the seven keys. Assigning
            // SelectedNavigation fills every display property in one step.
            SelectedNavigation = _navigationExplanationsMap[navigationType];
        }

        /// <summary>
        /// リンクを開く
        /// </summary>
        private void OpenLink(string link)
        {
            // A failure to open the link must not escape the command handler, so everything from
            // Process.Start is caught below.
            try
            {
                // With UseShellExecute set to true, the string goes to the shell, so a URL opens
                // in the system's default handler rather than being treated as an executable path.
                Process.Start(new ProcessStartInfo
                {
                    FileName = link,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // The exception and the link that failed are logged together, and nothing is
                // rethrown. A click that cannot open a link leaves the dialog open and unchanged.
                LogManager.Logger.Error($"リンクを開けませんでした. link={link}", ex);
            }
        }

        /// <summary>
        /// リンクが押下されたときのコマンド
        /// </summary>
        private void LinkClick() => OpenLink(SelectedNavigationLink);

        /// <summary>
        /// ひめなびのホームページへのリンクが押下されたときのコマンド
        /// </summary>
        private void HomePageLinkClick()
        {
            // The home page URL is read from resources at click time, not cached, and is passed to
            // the same OpenLink path as the explanation link.
            var link = _resourceReader.GetValue<string>(nameof(HimenaviResource.HimenaviWebPageUrl));
            OpenLink(link);
        }

        /// <summary>
        ///     ひめなびのフォーラムへのリンクが押下されたときのコマンド
        /// </summary>
        private void ForumClick()
        {
            // The forum link works the same way as the home page link, using its own resource key,
            // HimenaviForumUrl.
            var link = _resourceReader.GetValue<string>(nameof(HimenaviResource.HimenaviForumUrl));
            OpenLink(link);
        }
    }
}
