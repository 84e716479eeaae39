/*
 * Kills a process together with every process it started, then waits up to a timeout for the root
 * to exit. On Windows, a nested native helper opens each process with query rights and kills it.
 * It then finds that process's children by scanning all processes for ones whose parent id, read
 * through NtQueryInformationProcess, matches and whose start time is later, and recurses into
 * each; the caller owns and releases the child handles it returns. On other platforms the
 * descendants are gathered first by running ps recursively, then each is killed by id and the root
 * last. Processes that are already gone when reached are skipped silently.
 */
using System;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Engine.Python
{
    /// <summary>
    /// Extends System.Diagnostics.Process
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// プロセスをタイムアウト付きで強制終了する。
        /// プロセスツリー全体を終了する。
        /// </summary>
        /// <param name="process"></param>
        /// <param name="timeout">プロセスの終了を待機する時間(ms)</param>
        public static void KillTree(this Process process, int timeout = 1000)
        {
            // The platform is checked at run time, so both paths compile everywhere while the
            // Win32 entry points are only called on Windows.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                //Windows用の実装
                try
                {
                    // process.Id throws InvalidOperationException when the Process object was
                    // never started, which the catch turns into a no-op. On this path the root is
                    // killed before its children are looked up.
                    NativeProcess.KillTreeRecursive(process.Id);
                }
                catch (InvalidOperationException)
                {
                    //プロセスが立ち上がっていない場合は終了する。
                }
            }
            else
            {
                //Linux用の実装
                var killProcessIDStack = new HashSet<int>();

                //プロセスツリーを構築して、プロセスを集める。
                GetProcessTree(process.Id, killProcessIDStack);

                //ツリーで保存したプロセスを全て終了する。
                foreach (var p in killProcessIDStack)
                {
                    // The set has no fixed order, so descendants die in whatever order it yields;
                    // the root is killed only after all of them.
                    KillProcess(p);
                }

                //対象のプロセスを終了する。
                KillProcess(process.Id);
            }
            // Only the root is waited on, not the descendants killed above; the wait is bounded,
            // e.g. the default 1000 ms, and the method returns either way.
            process.WaitForExit(timeout);
        }

        /// <summary>
        /// ルートプロセスのプロセスIDからプロセスツリーを作成し、 childProcessIDStackにプロセスIDを格納する。
        /// ルートプロセスは含まれない。 <br/>
        /// ※ Linux専用！
        /// </summary>
        /// <param name="rootProcess_Id">遡りの基点となるプロセスのプロセスID</param>
        /// <param name="childProcessIDStack">プロセスツリーの子プロセスのプロセスIDを格納するコレクション</param>
        private static void GetProcessTree(int rootProcess_Id, ISet<int> childProcessIDStack)
        {
            // ps is found through PATH, since the start info below gives no full path and shell
            // execution is off.
            var psOperation = @"ps";
            // Lists only direct children of the given pid, one pid per line and without a header,
            // e.g. "  4321"; deeper levels come from the recursion below.
            var psArgs = $"-o pid --no-heading --ppid {rootProcess_Id}";

            // Runs ps to completion; empty output means the process has no children or ps printed
            // nothing.
            StartExternalProcess(psOperation, psArgs, out var psOutput);

            //結果がない場合は終了する。
            if (string.IsNullOrEmpty(psOutput))
                return;

            //ルートプロセスの子プロセスのプロセスIDの一覧を取得し、childProcessIDStackに保存する。
            using (var textReader = new System.IO.StringReader(psOutput))
                while (true)
                {
                    var readLine = textReader.ReadLine();
                    if (readLine == null)
                        break;

                    //行をプロセスIDに変換する。数字でない場合は無視する。
                    if (!int.TryParse(readLine, out var id))
                        continue;

                    // int.TryParse accepts the leading spaces ps pads pids with, so "  4321"
                    // yields 4321; the set keeps each pid once.
                    childProcessIDStack.Add(id);
                    // Depth-first: a child's own children are collected before the next sibling
                    // line is read, so the set ends up holding the whole subtree below the root
                    // but not the root itself.
                    GetProcessTree(id, childProcessIDStack);
                }
        }

        /// <summary>
        /// 引数で渡されたプロセスIDのプロセスを終了する。 存在しない場合は無視する。 <br/>
        /// ※ Linux専用
        /// </summary>
        /// <param name="p">終了対象のプロセスID</param>
        private static void KillProcess(int p)
        {
            //プロセスが存在しない 又は 終了済みならスルー
            try
            {
                // GetProcessById throws ArgumentException when no process with this id is running,
                // e.g. a child that exited after ps listed it.
                using (var proc = Process.GetProcessById(p))
                {
                    // Kill throws InvalidOperationException if the process has already exited;
                    // both cases count as done.
                    proc.Kill();
                }
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }
        }

        /// <summary>
        /// プロセスを開始する。
        /// ※処理完了まで待機する。
        /// </summary>
        /// <param name="opr"></param>
        /// <param name="args"></param>
        /// <param name="stdoutput"></param>
        private static void StartExternalProcess(string opr, string args, out string stdoutput)
        {
            // Output is redirected so it can be captured, which requires UseShellExecute to be
            // false.
            var proc = Process.Start(new ProcessStartInfo
            {
                FileName = $"{opr}",
                Arguments = $"{args}",
                RedirectStandardOutput = true,
                //シェル機能の使用の可否
                UseShellExecute = false
            });
            // The output is drained before waiting: waiting first could block for good once the
            // child fills the pipe buffer and stalls on its next write.
            stdoutput = proc.StandardOutput.ReadToEnd();

            // No time limit, so this returns only after ps has exited.
            proc.WaitForExit();
        }

        /// <summary>
        /// Windows用の実装
        /// </summary>
        private static class NativeProcess
        {
            #region Privates

            private const uint MAX_LOOP = 5;

            /// <summary>
            /// The returned SafeProcessHandle closes the native handle when disposed; an invalid
            /// handle signals that the process could not be opened.
            /// </summary>
            [DllImport("KERNEL32.DLL")]
            private static extern Microsoft.Win32.SafeHandles.SafeProcessHandle OpenProcess(
                ProcessAccessFlags dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);


            /// <summary>
            /// Returns an NTSTATUS where 0 means success; GetParentProcessId treats any other value
            /// as no parent found.
            /// </summary>
            [DllImport("NTDLL.DLL")]
            private static extern int NtQueryInformationProcess(
                Microsoft.Win32.SafeHandles.SafeProcessHandle processHandle,
                ProcessInformationClass processInformationClass,
                ref ProcessBasicInfo processInformation,
                uint processInformationLength,
                ref int returnLength);

            /// <summary>
            /// プロセスを子プロセスも含めて強制終了する。
            /// </summary>
            /// <param name="pid"></param>
            public static void KillTreeRecursive(int pid)
            {
                //プロセスを取得する
                Process target;
                try
                {
                    // ArgumentException means no process with this pid is running, e.g. it exited
                    // after being listed as a child.
                    target = Process.GetProcessById(pid);
                }
                catch (ArgumentException)
                {
                    //プロセスが存在しなかった場合は終了する
                    return;
                }

                using (target)
                {
                    // The start time is read before the kill because it is needed afterwards to
                    // tell real children from unrelated processes carrying a stale parent id.
                    var starttime = target.StartTime;
                    // If the process cannot be opened for querying, neither it nor its children
                    // are touched.
                    using (var processHandle = OpenProcess(ProcessAccessFlags.QueryInformation, false, pid))
                    {
                        if (processHandle.IsInvalid)
                        {
                            return;
                        }

                        try
                        {
                            //ターゲットのプロセスを直接終了する。
                            try
                            {
                                // The parent is killed before its children are listed; children
                                // keep their recorded parent id after the parent dies, so they are
                                // still found below.
                                target.Kill();
                            }
                            catch (System.ComponentModel.Win32Exception e)
                            {
                                //アクセス拒否(ERROR_ACCESS_DENIED)以外の場合は例外を送出する
                                if (e.NativeErrorCode != 5)
                                    throw;
                            }

                            //ターゲットプロセスの子プロセスの情報を取得する
                            var others = GetChildProcesses(pid, starttime);

                            // Each child goes through this same method, so grandchildren are
                            // matched against the child's own start time; the finally releases
                            // every child handle even if a recursive kill throws.
                            try
                            {
                                //子プロセスを終了する。
                                foreach (var p in others)
                                    KillTreeRecursive(p.Key);
                            }
                            finally
                            {
                                //子プロセスのハンドルを破棄する。
                                foreach (var p in others)
                                {
                                    p.Value.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            // ハンドルを破棄する
                            processHandle.Dispose();
                        }
                    }
                }
            }

            /// <summary>
            /// 子プロセスの情報を取得する
            /// </summary>
            /// <param name="parentId"></param>
            /// <param name="parentStarttime"></param>
            /// <returns></returns>
            private static List<KeyValuePair<int, Microsoft.Win32.SafeHandles.SafeProcessHandle>> GetChildProcesses(
                int parentId, DateTime parentStarttime)
            {
                // Handles of matching processes are handed to the caller, which must dispose them;
                // all others are disposed here.
                var others = new List<KeyValuePair<int, Microsoft.Win32.SafeHandles.SafeProcessHandle>>();
                // Every process on the machine is scanned once per level of the recursion.
                var processes = Process.GetProcesses();

                foreach (var p in processes)
                {
                    using (p)
                    {
                        // Processes that cannot be opened with query rights are skipped.
                        var processHandle = OpenProcess(ProcessAccessFlags.QueryInformation, false, p.Id);
                        if (processHandle.IsInvalid)
                        {
                            continue;
                        }

                        var isChildProcessFlag = false;

                        try
                        {
                            // Windows keeps a process's parent id after the parent exits and
                            // reuses pids, so a candidate that started before the parent cannot be
                            // its child even when the ids match.
                            if (p.StartTime > parentStarttime)
                            {
                                var ppid = GetParentProcessId(p.Id);
                                // 0 comes back when the parent id could not be read, and is never
                                // taken as a match.
                                if (ppid != 0)
                                {
                                    if (parentId == ppid)
                                    {
                                        others.Add(new KeyValuePair<int, Microsoft.Win32.SafeHandles.SafeProcessHandle>(p.Id,
                                            processHandle));
                                        isChildProcessFlag = true;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The flag keeps the handle open only once it has been added to the
                            // list; on an exception before that point it is released.
                            if (!isChildProcessFlag)
                            {
                                processHandle.Dispose();
                            }
                        }
                    }
                }

                return others;
            }

            #endregion

            #region APIs

            /// <summary>
            /// 親プロセスのプロセスIDを取得する
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            internal static int GetParentProcessId(int id)
            {
                // Stays 0 unless the query below succeeds.
                var parentId = 0;

                //プロセスIDから親プロセスを取得する
                using (var handle = OpenProcess(ProcessAccessFlags.QueryInformation, false, id))
                {
                    if (handle.IsInvalid)
                        return parentId;

                    try
                    {
                        //プロセス情報の構造体を利用して処理を行い、親プロセスのプロセスIDを返却する
                        var pbi = new ProcessBasicInfo();
                        var returnLength = 0;
                        // pbi.Size passes the struct's unmanaged size for the current pointer
                        // width, so the buffer matches what the basic-information class writes.
                        var status = NtQueryInformationProcess(
                            handle,
                            ProcessInformationClass.ProcessBasicInformation,
                            ref pbi,
                            pbi.Size,
                            ref returnLength);
                        // The parent id arrives as a pointer-sized unsigned value; casting through
                        // uint to int keeps ordinary pids, e.g. 1234 stays 1234.
                        if (status == 0)
                            parentId = (int)(uint)pbi.InheritedFromUniqueProcessId;
                    }
                    finally
                    {
                        handle.Dispose();
                    }
                }

                return parentId;
            }

            /// <summary>
            /// リソースにアクセス可能であることを指定する列挙型。
            /// </summary>
            internal enum ProcessAccessFlags
            {
                Delete = 0x00010000,

                ReadControl = 0x00020000,

                WriteDac = 0x00040000,

                WriteOwner = 0x00080000,

                Synchronize = 0x00100000,

                StandardRightsRequired = 0x001F0000,

                Terminate = 0x0001,

                CreateThread = 0x0002,

                SetSessionId = 0x0004,
                //メモリ操作
                VmOperation = 0x0008,
                //読み込み操作
                VmRead = 0x0010,
                //書き込み操作
                VmWrite = 0x0020,

                DupHandle = 0x0040,

                CreateProcess = 0x0080,

                SetQuota = 0x0100,

                SetInformation = 0x0200,

                /// <summary>
                /// The only flag this code passes to OpenProcess.
                /// </summary>
                QueryInformation = 0x0400,

                AllAccess = 0x00100FFF
            }

            /// <summary>
            /// プロセス情報を列挙した列挙型。 <br/>
            /// ProcessBasicInformation = ProcessBasicInfo<br/>
            /// </summary>
            internal enum ProcessInformationClass
            {
                /// <summary>
                /// The only class this code requests; its result is read into ProcessBasicInfo.
                /// </summary>
                ProcessBasicInformation = 0,
                ProcessQuotaLimits = 1,
                ProcessIoCounters = 2,
                ProcessVmCounters = 3,
                ProcessTimes = 4,
                ProcessBasePriority = 5,
                ProcessRaisePriority = 6,
                ProcessDebugPort = 7,
                ProcessExceptionPort = 8,
                ProcessAccessToken = 9,
                ProcessLdtInformation = 10,
                ProcessLdtSize = 11,
                ProcessDefaultHardErrorMode = 12,
                ProcessIoPortHandlers = 13,
                ProcessPooledUsageAndLimits = 14,
                ProcessWorkingSetWatch = 15,
                ProcessUserModeIopl = 16,
                ProcessEnableAlignmentFaultFixup = 17,
                ProcessPriorityClass = 18,
                ProcessWow64Information = 19,
                ProcessImageFileName = 20,
                ProcessLuidDeviceMapsEnabled = 21,
                ProcessBreakOnTermination = 22,
                ProcessDebugObjectHandle = 23
            }

            /// <summary>
            /// <see cref="NtQueryInformationProcess"/>で取得されるプロセス情報を格納した構造体。
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            internal struct ProcessBasicInfo
            {
                /// <summary>
                /// Field order follows the native basic-information record, with pointer-sized
                /// members as IntPtr or UIntPtr so one definition fits both 32- and 64-bit
                /// processes.
                /// </summary>
                public uint ExitStatus;
                public IntPtr PebBaseAddress;
                public UIntPtr AffinityMask;
                public int BasePriority;
                public UIntPtr UniqueProcessId;
                public UIntPtr InheritedFromUniqueProcessId;

                /// <summary>
                /// sizeof on this struct needs an unsafe context and yields the unmanaged size with
                /// padding: 48 bytes in a 64-bit process, 24 in a 32-bit one.
                /// </summary>
                public unsafe uint Size => (uint)sizeof(ProcessBasicInfo);
            }

            #endregion
        }
    }
}
