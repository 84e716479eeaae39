namespace Belsarel.VI
{
    /// <summary>
    /// 推論・学習に使用するデバイスの種類を表します。
    /// </summary>
    /// <remarks>
    /// Belsarel.VI.Core.Engine と Belsarel.VI.App.Common の両方から同じ型として参照されるため、
    /// 共通の親名前空間に置きます。IGPU と Gpu は iGPU と GPU の別名です。
    /// </remarks>
    public enum DeviceType
    {
        CPU,
        GPU,
        iGPU,
        MYRIAD,
        CUDA,
        OpenVINO,
        File,
        IGPU = iGPU,
        Gpu = GPU,
    }
}
