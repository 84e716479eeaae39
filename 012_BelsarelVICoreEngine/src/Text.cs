namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// 推論器が使用する名前の定数です。
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// GPUで処理する場合のデバイス名です。<see cref="ImagePredictor.DeviceType"/>が GPU と判定する名前です。
        /// </summary>
        public const string PROCESSOR_GPU_DEVICE_NAME = "cuda";

        /// <summary>
        /// CPUで処理する場合のデバイス名です。
        /// </summary>
        public const string PROCESSOR_CPU_DEVICE_NAME = "cpu";

        /// <summary>
        /// 文字検出のプラグインを置くフォルダ名です。
        /// </summary>
        public const string CATEGORY_TEXT_DETECTION = "text_detection";

        /// <summary>
        /// CRAFTによる文字検出のプラグインスクリプト名です。
        /// </summary>
        public const string PREDICTOR_CRAFT = "craft_service_plugin.py";
    }
}
