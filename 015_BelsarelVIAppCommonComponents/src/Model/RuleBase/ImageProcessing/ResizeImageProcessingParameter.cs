/*
 * Holds the resize step's target size and resize mode for the editor. The size is nullable. A new
 * instance starts with no size and NoConsiderAspect, and the other constructors take both values
 * as given or copy them from a core ResizeImageProcessing object. Each setter raises the shared
 * update event, even when the value does not change.
 */
using System;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    /// <summary>
    /// リサイズ前処理のパラメータのモデル
    /// </summary>
    public class ResizeImageProcessingParameter : ImageProcessingParameter
    {
        /// <summary>
        /// Nullable so that the size can be left unset; both constructors with arguments pass null
        /// through unchanged.
        /// </summary>
        private int? _resizeSize;
        private ResizeMode _resizeMode;

        /// <summary>
        /// 画像のリサイズサイズ。
        /// NULLに設定した場合、ResizeModeに従う。
        /// </summary>
        public int? ResizeSize
        {
            get => _resizeSize;
            set
            {
                // SetProperty treats null to null as no change, so PropertyChanged stays silent,
                // yet the update event below still fires.
                SetProperty(ref _resizeSize, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// リサイズ方法
        /// </summary>
        public ResizeMode ResizeMode
        {
            get => _resizeMode;
            set
            {
                // A change of mode notifies separately from a change of size, so a listener may
                // see two events for one edit of both.
                SetProperty(ref _resizeMode, value);
                UpdateRuleBaseParameterEventArgs?.Invoke(this, new UpdateRuleBaseParameterEventArgs(RuleBaseType, this));
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ResizeImageProcessingParameter() : base(ImageProcessingMethod.Resize)
        {
            // Starts with no fixed size together with the default mode.
            _resizeSize = null;
            _resizeMode = ResizeMode.NoConsiderAspect;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resizeSize">画像のリサイズサイズ</param>
        /// <param name="resizeMode">リサイズ方法</param>
        public ResizeImageProcessingParameter(int? resizeSize, ResizeMode resizeMode) : base(ImageProcessingMethod.Resize)
        {
            _resizeSize = resizeSize;
            _resizeMode = resizeMode;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resizeImageProcessing">標準リサイズに関するモデル</param>
        /// <exception cref="ArgumentNullException">
        /// 引数属性「resizeImageProcessing」がNULLへの参照ならば
        /// </exception>
        public ResizeImageProcessingParameter(ResizeImageProcessing resizeImageProcessing)
            : base(ImageProcessingMethod.Resize)
        {
            if (resizeImageProcessing is null) throw new ArgumentNullException(nameof(resizeImageProcessing));
            // A null size on the core object is copied as null.
            _resizeSize = resizeImageProcessing.ResizeSize;
            _resizeMode = resizeImageProcessing.ResizeMode;
        }
    }
}
