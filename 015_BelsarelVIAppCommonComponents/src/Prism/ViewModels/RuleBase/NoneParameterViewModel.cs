/*
 * NoneParameterViewModel is a navigation target for blocks that have no settings to edit. It holds
 * no state, and its navigation callbacks do nothing. Its imports include the shape-extraction
 * model namespace, but no type from it is used here.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    /// <summary>
    /// パラメータ無しのViewModelです。
    /// </summary>
    public class NoneParameterViewModel : BindableBase,
        INavigationAware
    {
        /// <summary>
        /// パラメータ無しのViewModelのコンストラクタです。
        /// </summary>

        #region コンストラクタ

        public NoneParameterViewModel()
        {
        }

        #endregion

        #region INavigationAwareの実装
        /// <summary>
        /// ナビゲーション実施後の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// ナビゲーション対象であるかを判定します。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        /// <returns>ナビゲーション対象であるか否か</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse the existing instance of this view model when
            // navigating to it, instead of creating a new one.
            return true;
        }

        /// <summary>
        /// ナビゲーション実施前の呼び出し処理です。
        /// </summary>
        /// <param name="navigationContext">ナビゲーションコンテキスト</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        #endregion
    }
}
