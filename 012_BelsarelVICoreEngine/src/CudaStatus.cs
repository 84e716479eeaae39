namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// CUDAランタイム/ドライバーの状態を表します。値はネイティブ側が返却する整数と一致します。
    /// </summary>
    public enum CudaStatus
    {
        /// <summary>
        /// CUDAドライバーが見つかりません。
        /// </summary>
        NotInstalled = 0,

        /// <summary>
        /// CUDAランタイム/ドライバーが利用できます。
        /// </summary>
        Available = 1,

        /// <summary>
        /// ドライバーがランタイムに対して古く、互換性がありません。
        /// </summary>
        DriverIncompatible = 2,
    }
}
