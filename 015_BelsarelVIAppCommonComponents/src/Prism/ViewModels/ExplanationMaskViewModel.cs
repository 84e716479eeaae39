/*
 * Backs a fixed-size, centered dialog that explains masks, setting only its title from resources
 * when it opens.
 */
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// マスク説明の ViewModel
    /// </summary>
    public class ExplanationMaskViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// リソース読取用クラス
        /// </summary>
        private IResourceReader resourceReader;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExplanationMaskViewModel(IResourceReader resourceReader)
        {
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            // Resize mode is fixed once in the constructor, while position and title are applied
            // on each open.
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
        }
        /// <summary>
        /// ダイアログ起動時処理
        /// </summary>
        /// <param name="parameters">パラメータ一覧</param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // A null parameter set is rejected even though no parameter is read.
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            this.WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;

            // The title comes from the resource reader under a fixed key, so its text can vary by
            // language.
            this.Title = this.resourceReader.GetValue<string>("Dlg_Explanation_Mask_Title");
        }
    }
}
