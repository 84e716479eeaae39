/*
 * ResizeModeViewModel pairs a ResizeMode value with a display name, so the view can show a
 * readable choice while binding to the underlying value. Both properties are get-only and fixed at
 * construction. The private parameterless constructor leaves both at their defaults.
 */
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Belsarel.VI.Core.Data;
using Prism.Mvvm;
using Prism.Regions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase
{
    /// <summary>
    /// 解像度のタイプのViewModelです。
    /// </summary>
    public class ResizeModeViewModel : BindableBase
    {
        #region プロパティ

        /// <summary>
        /// 解像度のタイプを取得します。
        /// </summary>
        public ResizeMode ResizeMode { get; }

        /// <summary>
        /// 解像度のタイプの表示名を取得します。
        /// </summary>
        public string Name { get; }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 解像度のタイプのViewModelのコンストラクタです。
        /// </summary>
        /// <param name="resizeMode">解像度のタイプ</param>
        /// <param name="name">表示名</param>
        public ResizeModeViewModel(ResizeMode resizeMode, string name)
        {
            // The name is stored exactly as given, with no null or empty check.
            this.ResizeMode = resizeMode;
            this.Name = name;
        }

        /// <summary>
        /// 解像度のタイプのViewModelのコンストラクタです。
        /// </summary>
        private ResizeModeViewModel()
        {
            
        }
        #endregion
    }
}
