using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// マスクカラーの ViewModel
    /// </summary>
    public class MaskColorViewModel : BindableBase
    {
        /// <summary>
        /// マスクカラー
        /// </summary>
        private readonly MaskColor color;
        /// <summary>
        /// マスクカラー
        /// </summary>
        public MaskColor Color => this.color;

        /// <summary>
        /// マスクカラー名
        /// </summary>
        private readonly string name;
        /// <summary>
        /// マスクカラー名
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// base を使わないように
        /// </summary>
        private MaskColorViewModel() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="color">マスクカラー</param>
        /// <param name="name">マスクカラー名</param>
        public MaskColorViewModel(MaskColor color, string name)
        {
            // Color and name are readonly and fixed here, so the view model never raises a change
            // notification.
            this.color = color;
            this.name = name;
        }
    }
}
