/*
 * Exposes two native checks of the CUDA setup through P/Invoke into the
 * Belsarel.VI.Core.Engine.Native library: a driver compatibility flag, and a status code with an
 * error number. The public methods only forward to the private NativeMethods declarations. The
 * static constructor calls NativeInitializer.EnsureInitialized before either of them can run.
 */
using System.Runtime.InteropServices;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// CUDAを利用するためのユーティリティクラスです。
    /// </summary>
    public static class CudaUtils
    {
        static CudaUtils()
        {
            // A static constructor runs before the first access to any static member of the class,
            // so this call always comes before both native calls below.
            NativeInitializer.EnsureInitialized();
        }

        /// <summary>
        /// このユーティリティクラスが有するNativeメソッドの宣言クラスです。
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// このシステムが搭載しているNVIDIA製グラフィックボードのGPUで利用できる
            /// CUDAランタイム/ドライバーとの互換性を判定します。
            /// </summary>
            /// <returns>
            /// 互換性があれば<c>true</c>、なければ<c>false</c>。
            /// </returns>
            [DllImport("Belsarel.VI.Core.Engine.Native",
               CharSet = CharSet.Ansi,
               BestFitMapping = false,
               ThrowOnUnmappableChar = true,
               EntryPoint = "CudaUtils_CheckDriverCompatibility")]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool CheckDriverCompatibility2();

            /// <summary>
            /// このシステムが搭載しているNVIDIA製グラフィックボードで利用できる
            /// CUDAランタイム/ドライバーとそのバージョンを取得します。
            /// </summary>
            /// <param name="errno">
            /// 各エラーコードを指す値。
            /// エラーコードの詳細については以下の文書を参照してください。
            /// https://docs.microsoft.com/en-us/windows/win32/debug/system-error-codes
            /// </param>
            /// <returns>CUDAの状態を表す値。</returns>
            [DllImport("Belsarel.VI.Core.Engine.Native",
                CharSet = CharSet.Ansi,
                BestFitMapping = false,
                ThrowOnUnmappableChar = true,
                EntryPoint = "CudaUtils_GetCudaStatus")]
            internal static extern int GetCudaStatus2(out int errno);
        }

        /// <summary>
        /// このシステムが搭載しているNVIDIA製グラフィックボードのGPUで利用できる
        /// CUDAランタイム/ドライバーとの互換性を判定します。
        /// </summary>
        /// <returns>
        /// 判定結果。互換性があれば<c>true</c>、
        /// なければ<c>false</c>を返却します。
        /// </returns>
        public static bool CheckDriverCompatibility()
        {
            // The native result is read as a one-byte bool because of MarshalAs(UnmanagedType.I1)
            // on the declaration. Without it, the default four-byte Win32 BOOL layout would be
            // used.
            return NativeMethods.CheckDriverCompatibility2();
        }

        /// <summary>
        /// このシステムが搭載しているNVIDIA製グラフィックボードで利用できる
        /// CUDAランタイム/ドライバーとそのバージョンを取得します。
        /// </summary>
        /// <param name="errorNo">
        /// <para>
        /// WindowsAPI(CUDAランタイム/ドライバーを含む)にて試行した全処理の中で
        /// 最後に発生したエラーのコード。
        /// 未発生の場合は-1。
        /// </para>
        /// <para>
        /// エラーコードの詳細については以下の文書を参照してください。
        /// https://docs.microsoft.com/en-us/windows/win32/debug/system-error-codes
        /// </para>
        /// </param>
        public static CudaStatus GetCudaStatus(out int errorNo)
        {
            // errorNo holds -1, the documented no-error value, before it is passed as the native
            // out argument. The returned int is then cast to CudaStatus, and an enum cast does not
            // check that the value is a defined member.
            errorNo = -1;
            return (CudaStatus)NativeMethods.GetCudaStatus2(out errorNo);
        }
    }
}
