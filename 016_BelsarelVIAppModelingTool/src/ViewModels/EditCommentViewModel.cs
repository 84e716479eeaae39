/*
 * Backs the dialog that edits an image comment while offering earlier comments from a shared
 * history. OnDialogOpened sets the window layout and title, then assigns the incoming comment
 * through the Comment property, which also fills FilteredImageCommentHistories. Each later edit of
 * Comment refilters the history. OK returns the comment under the same parameter key and registers
 * it in the history, while Cancel closes without returning any comment. The Comment setter needs
 * AppConfig to be set, and the constructor guarantees this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public class EditCommentViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// OnDialogOpened and OK use a string literal with the same value, so renaming this
        /// constant alone does not change the key they use.
        /// </summary>
        public const string ImageCommentParameter = "ImageCommentParameter";
        private string _comment;
        private IEnumerable<string> _filteredImageCommentHistories;
        /// <summary>
        /// Shared configuration whose ImageCommentFilterHistory is read by the Comment setter and
        /// written by OK.
        /// </summary>
        private AppConfig AppConfig;
        private readonly IResourceReader _resourceReader;

        public string Comment
        {
            get => _comment;
            set
            {
                // The filter is recomputed on every assignment, including one that sets the same
                // value again.
                SetProperty(ref _comment, value);
                if (string.IsNullOrEmpty(value))
                {
                    // 未入力の場合は全件表示。
                    FilteredImageCommentHistories = new List<string>(AppConfig.ImageCommentFilterHistory.Items);
                }
                else
                {
                    // 入力済の場合はcontains検索。（大文字小文字関係なしの部分一致）
                    FilteredImageCommentHistories = AppConfig.ImageCommentFilterHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }
            }
        }

        /// <summary>
        /// 検索文字列で絞り込んだリスト。
        /// </summary>
        public IEnumerable<string> FilteredImageCommentHistories
        {
            get => _filteredImageCommentHistories;
            set => SetProperty(ref _filteredImageCommentHistories, value);
        }

        #region コマンド
        public DelegateCommand OKCommand { get; }

        public DelegateCommand CancelCommand { get; }
        #endregion

        public EditCommentViewModel(AppConfig appConfig, IResourceReader resourceReader)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            OKCommand = new DelegateCommand(OK);
            CancelCommand = new DelegateCommand(Cancel);
        }

        #region public メソッド

        /// <summary>
        /// ダイアログ表示開始時の処理。
        /// </summary>
        /// <param name="parameters">ダイアログ パラメーター</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            // The dialog has a fixed size and opens centered on its owner window.
            ResizeMode = System.Windows.ResizeMode.NoResize;
            WindowStartupLocation = FramelessWindowStartupLocation.CenterOwner;
            Title = _resourceReader.GetValue<string>("EditImageComment");
            // Assigning the property instead of the field fills the filtered list. A null or empty
            // comment shows the whole history.
            Comment = parameters.GetValue<string>("ImageCommentParameter");
        }
        #endregion

        #region private メソッド

        /// <summary>
        /// OKボタンが押されたときの処理
        /// </summary>
        private void OK()
        {
            var result = new DialogResult(ButtonResult.OK);
            result.Parameters.Add("ImageCommentParameter", this.Comment);
            // The history is updated only on OK; Cancel leaves it unchanged.
            AppConfig.ImageCommentFilterHistory.Register(Comment);
            Close(result);
        }

        /// <summary>
        /// Cancelボタンを押した時の処理。
        /// </summary>
        private void Cancel() => Close(new DialogResult(ButtonResult.Cancel));

        #endregion
    }
}
