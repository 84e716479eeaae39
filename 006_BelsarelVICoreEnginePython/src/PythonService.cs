/*
 * Runs a resident Python service script in a child process and exchanges data with it through
 * named memory-mapped files. Startup writes the initial parameters and a placeholder status into
 * two long-lived maps, launches Python through a shell with the script paths, the instance's
 * unique name and the host pid, then polls the status map until Python writes "service_runnning".
 * Each Process call, serialized by a lock, creates per-call image and result maps, writes
 * PNG-encoded images, posts "process_images" to the status map and waits for the same reply before
 * reading the results. Every map uses one layout: a 32-bit count, then a 32-bit length and the
 * bytes of each entry. Startup must run before Process, and Dispose kills the Python process tree
 * and releases the maps.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Engine.Python
{
    /// <summary>
    /// PythonServiceを管理するクラス
    /// </summary>
    public class PythonService : IDisposable
    {
        /// <summary>
        /// 実行処理を実行するスクリプトファイルの既定パス
        /// </summary>
        public const string DefaultServiceScriptPath = "belsarel\\service\\service_process.py";
        /// <summary>
        /// メモリマッピングファイルの既定の最大サイズ
        /// </summary>
        private const int DefaultMaxMMFileSize = 1073741824;
        /// <summary>
        /// Python側の処理の既定タイムアウト(ms)
        /// </summary>
        private const int DefaultProcessTimeout = 60000;
        /// <summary>
        /// サービスの一意識別子を次に生成する際に利用する値
        /// </summary>
        private static uint sGenerateNextUnique = 0;
        /// <summary>
        /// サービスの一意識別子を次に生成する際に利用する排他オブジェクト
        /// </summary>
        private static readonly object sGenerateNextUnique_AccessLocker = new object();
        /// <summary>
        /// 連続して渡る処理(排他したいもの)を排他するオブジェクト
        /// </summary>
        private readonly object _processExceptionLocker = new object();
        /// <summary>
        /// 常駐しているPythonプロセス
        /// </summary>
        private Process PythonProcess;
        /// <summary>
        /// 初期化パラメータを受け渡しする共有メモリ
        /// </summary>
        private MemoryMappedFile _mmfileInitParameter;
        /// <summary>
        /// 結果を受け取る共有メモリ
        /// </summary>
        private MemoryMappedFile _mmfileInitResult;
        #region Properties
        /// <summary>
        /// サービスの一意識別名
        /// </summary>
        public string ServiceName { get; private set; }
        /// <summary>
        /// 利用するEmbeddedモードのPythonの実行パス(venvとか)
        /// </summary>
        public string PythonPath { get; set; }
        /// <summary>
        /// 利用する処理プラグインスクリプト
        /// </summary>
        public string ServicePluginScriptPath { get; set; }
        /// <summary>
        /// サービス本体の実行スクリプト
        /// </summary>
        public string ServiceScriptPath { get; set; }
        /// <summary>
        /// 作業ディレクトリ
        /// </summary>
        public string WorkDirectoryPath { get; set; }
        /// <summary>
        /// Python側の処理意向タイムアウト(ms)
        /// </summary>
        public int ProcessTimeout { get; set; } = DefaultProcessTimeout;
        /// <summary>
        /// メモリマッピングファイルの最大サイズ
        /// </summary>
        public int MaxMMFileSize { get; set; } = DefaultMaxMMFileSize;
        /// <summary>
        /// サービスの一意識別子生成用の処理番号
        /// </summary>
        private string _serviceUnique
        {
            get
            {
                // Each read advances the shared counter and so returns a new name: the first read
                // in a process gives 1, and after uint.MaxValue it restarts at 0.
                uint unique;
                //クラスの静的プロパティが利用される為
                lock (sGenerateNextUnique_AccessLocker)
                {
                    //値が上限に達したら、0からやり直し
                    if (sGenerateNextUnique >= uint.MaxValue)
                        sGenerateNextUnique = 0;
                    else
                        sGenerateNextUnique++;
                    // Captured inside the lock so another thread's increment cannot change the
                    // number this call returns.
                    unique = sGenerateNextUnique;
                }

                using (var currentProcess = System.Diagnostics.Process.GetCurrentProcess())
                {
                    // The pid keeps names apart between processes on one machine, e.g.
                    // "belsarel_3_12345". Within one process, names repeat only after the counter
                    // wraps.
                    return $@"belsarel_{unique}_{currentProcess.Id}";
                }
            }
        }
        /// <summary>
        /// パラメータを受け渡しする専用メモリのID
        /// </summary>
        private string _mmfileID_init_parameter => $@"{ServiceName}_init_param";
        /// <summary>
        /// 処理結果を受け取る専用メモリのID
        /// </summary>
        private string _mmfileID_init_result => $@"{ServiceName}_init_res";
        /// <summary>
        /// 処理移譲を行う専用メモリのID
        /// </summary>
        private string _mmfileID_process_image => $@"{ServiceName}_process_img";
        /// <summary>
        /// 処理結果を受け取る専用メモリのID
        /// </summary>
        private string _mmfileID_process_result => $@"{ServiceName}_process_res";
        #endregion
        #region Constructor
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pythonPath">Python.EmbeddedのPATH</param>
        /// <param name="servicePluginScriptPath">プラグインスクリプトパス</param>
        /// <param name="serviceScriptPath">サービススクリプトのパス</param>
        /// <param name="workDirectoryPath">作業ディレクトリのパス</param>
        /// <param name="timeout">1件処理のタイムアウト</param>
        /// <param name="maxMMFileSize">1件処理時のプロキシデータの最大サイズ</param>
        public PythonService(string pythonPath, string servicePluginScriptPath, string serviceScriptPath = null, string workDirectoryPath = null, int? timeout = null, int? maxMMFileSize = null)
        {
            // Fixed for the instance's lifetime. All four shared-memory names derive from it, e.g.
            // "belsarel_3_12345_init_param", and the Python script receives it on its command line
            // to open the same names.
            ServiceName = _serviceUnique;
            // Only the Python folder and the plugin script are required; null for either throws
            // before any path is normalized.
            PythonPath = pythonPath ?? throw new ArgumentNullException("Python.EmbeddedのPATHがnullです。");
            ServicePluginScriptPath = servicePluginScriptPath ?? throw new ArgumentNullException("servicePluginScriptPathがnullです。");
            // The default script lies under the Python folder with backslashes turned into the
            // platform separator, e.g. on Linux <PythonPath>/belsarel/service/service_process.py.
            ServiceScriptPath = serviceScriptPath ?? Path.Combine(PythonPath, DefaultServiceScriptPath.Replace('\\', Path.DirectorySeparatorChar));
            WorkDirectoryPath = workDirectoryPath;
            // Null keeps the defaults of 60000 ms per wait and 1073741824 bytes per map.
            if (timeout.HasValue)
                ProcessTimeout = timeout.Value;
            if (maxMMFileSize.HasValue)
                MaxMMFileSize = maxMMFileSize.Value;
            // The three script and folder paths are made absolute here, so later use does not
            // depend on the current directory; the work directory is kept as given.
            ConsistencyDirectoryPath();
        }
        #endregion

        /// <summary>
        /// Pythonプロセスを起動する。(サービスやなんやかんや お供に使う)
        /// </summary>
        /// <param name="pythonPath">EmbeddedのPythonパス</param>
        /// <param name="arguments">引数</param>
        /// <param name="workDirectoryPath">作業ディレクトリのパス</param>
        /// <param name="waitForExitFlag">処理完了まで待機フラグ(デバッグや単発処理の場合に使用)</param> 
        /// <returns>プロセス</returns>

        public static Process StartPythonProcess(
            string pythonPath,
            string arguments,
            string workDirectoryPath = null,
            bool waitForExitFlag = false)
        {
            if (pythonPath == null)
                throw new ArgumentNullException("start_pythonPath");

            #region Prepare

            // Resolved against the current directory before the shell may change into the work
            // directory.
            pythonPath = Path.GetFullPath(pythonPath);

            if (arguments == null)
                throw new ArgumentNullException("start_arguments");

            LogManager.Logger.Information($@"PythonPath=>[{pythonPath}], arguments=>[{arguments}]", null);

            // Defaults for non-Windows, where the built line is run by /bin/sh; Windows switches
            // to cmd.exe with its /C switch below.
            var fileName = @"/bin/sh";
            var opt = "";
            var optionSFlag = "";

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                //windows
                fileName = @"cmd.exe";
                opt = @"/C";
                optionSFlag = @"/S ";
            }
            #endregion

            Process pythonProcess = null;

            try
            {
                #region Start
                // Arguments start empty and are assembled after the handlers are attached.
                pythonProcess = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = fileName,
                        Arguments = $@"",
                        RedirectStandardInput = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                    }
                };
                // Needed for the Exited handler below to be raised.
                pythonProcess.EnableRaisingEvents = true;

                // Each non-empty stdout line is logged at debug level, tagged with the child's
                // pid; null data, which marks end of stream, and empty lines are ignored.
                pythonProcess.OutputDataReceived +=
                    (sender, e) =>
                    {
                        if (string.IsNullOrEmpty(e.Data))
                            return;

                        LogManager.Logger.Debug(
                            $@"[Python(pid={pythonProcess.Id})] {e.Data}",null);
                    };

                // stderr lines are logged as errors, so anything Python prints there appears in
                // the error log.
                pythonProcess.ErrorDataReceived +=
                    (sender, e) =>
                    {
                        if (string.IsNullOrEmpty(e.Data))
                            return;

                        LogManager.Logger.Error(
                            $@"[Python(pid={pythonProcess.Id})] {e.Data}",null);
                    };

                pythonProcess.Exited += (sender, e) =>
                {
                    LogManager.Logger.Debug($@"[Python(pid={pythonProcess.Id})] プロセス終了",null);
                };

                // The line is built as: shell switch, an optional cd into the work directory
                // joined with &&, then python from the given folder with the caller's arguments.
                // On Linux with a work directory it reads cd "/w" && @"/py/python" args before the
                // rewrite below.
                pythonProcess.StartInfo.Arguments = $"{opt}";

                if (workDirectoryPath != null)
                    pythonProcess.StartInfo.Arguments
                        += $@" cd ""{workDirectoryPath}"" &&{optionSFlag}";

                pythonProcess.StartInfo.Arguments
                    += $@" @""{Path.Combine(pythonPath, @"python")}"" {arguments}{optionSFlag}";

                if (workDirectoryPath != null)
                    pythonProcess.StartInfo.Arguments
                        += $@" {optionSFlag}";

                pythonProcess.StartInfo.Arguments += $@"";

                LogManager.Logger.Debug($@"python_args:" +pythonProcess.StartInfo.Arguments, null);

                // /bin/sh takes the line as the one argument after -c; the @ before the quoted
                // python path is cmd's echo-off mark.
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Only the marker right after a space is dropped, giving cd "/w" &&
                    // "/py/python" args. Arguments is cleared because Process.Start rejects a
                    // start info that sets both Arguments and ArgumentList.
                    var command = pythonProcess.StartInfo.Arguments.Replace(@" @""", @" """);
                    pythonProcess.StartInfo.Arguments = "";
                    pythonProcess.StartInfo.ArgumentList.Add("-c");
                    pythonProcess.StartInfo.ArgumentList.Add(command);
                }

                pythonProcess.Start();
                
                // Asynchronous reading can begin only after Start, and keeping both pipes drained
                // stops the child from blocking on a full output buffer.
                pythonProcess.BeginOutputReadLine();

                    pythonProcess.BeginErrorReadLine();
                // With the flag the call blocks until the shell exits; otherwise the running
                // process is returned and the caller owns and disposes it.
                if (waitForExitFlag == true)
                {
                    pythonProcess.WaitForExit();
                }

                
                #endregion
            }
            catch (Exception e)
            {
                LogManager.Logger.Error($@"プロセス起動に失敗しました。", e);
                // A process that was created, started or not, is killed along with any children
                // and disposed before the exception is rethrown.
                if (pythonProcess != null)
                {
                    pythonProcess.KillTree(1000);
                    pythonProcess.Dispose();
                }
                throw;
            }

            return pythonProcess;
        }

        /// <summary>
        /// サービスの実行基盤を起動する
        /// </summary>
        /// <param name="initialParameters">初期化パラメータ</param>
        public void Startup(string initialParameters)
        {
            // The maps must exist before Python starts, because the script opens them by name.
            AllocParameterMMF(initialParameters);
            // The status map starts as "NOTHING", so the wait below can only succeed on a reply
            // written by Python.
            AllocResultMMF();
            // Python receives, in order, the quoted service script, the quoted plugin script, the
            // service name from which the map names are derived, and this host's pid.
            PythonProcess = StartPythonProcess(
                PythonPath,
                string.Format(@"""{0}"" ""{1}"" {2} {3}", ServiceScriptPath, ServicePluginScriptPath, ServiceName, System.Diagnostics.Process.GetCurrentProcess().Id),
                WorkDirectoryPath,
                false);
            // Returns once Python reports "service_runnning"; throws TimeoutException after
            // ProcessTimeout ms, or ApplicationException if Python exits first.
            WaitUntilResult();
        }

        /// <summary>
        /// サービスを利用して画像処理を実行する
        /// </summary>
        /// <param name="images">画像データ一覧</param>
        /// <returns></returns>
        public List<byte[]> Process(IReadOnlyList<IImage> images)
        {
            if (images == null)
                throw new ArgumentNullException(nameof(images));

            // The per-call map names are fixed for the instance, so overlapping calls would
            // collide; the lock also keeps the command and reply exchange on the status map one at
            // a time.
            lock (_processExceptionLocker)
            {
                // Confirms that the service is still alive and idle, reading the
                // "service_runnning" left by its last reply, before new input is written.
                WaitUntilResult();

                // Both maps are created on each call and released on return, after the result has
                // been copied out; on non-Windows their temp files are deleted then.
                using (var mmfileImage = CreateMMF(_mmfileID_process_image, MaxMMFileSize))
                using (var mmfileResponse = CreateMMF(_mmfileID_process_result, MaxMMFileSize))
                {
                    // Each image is encoded to PNG and becomes one entry in the image map.
                    WriteImageData(mmfileImage, images.Select(image => image.ToBytes(".png")));

                    // The command overwrites the previous "service_runnning", so the wait that
                    // follows returns only after Python answers this request.
                    WriteParameter(_mmfileInitResult, "process_images");

                    WaitUntilResult();

                    // Returns null when Python wrote a count of zero, otherwise one byte array per
                    // entry in the order written.
                    return ReadImageData(mmfileResponse);
                }
            }
        }

        #region Privates

        /// <summary>
        /// Named maps exist only on Windows. Elsewhere the map is backed by a file of that name in
        /// the temp folder, where the Python side opens it; the file is deleted when the map closes.
        /// </summary>
        private static MemoryMappedFile CreateMMF(string mapName, int capacity)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return MemoryMappedFile.CreateNew(mapName, capacity);
            // FileMode.CreateNew throws IOException if a file with this name already exists in the
            // temp folder; FileShare.ReadWrite lets the Python process open it while this handle
            // is held.
            var stream = new FileStream(Path.Combine(Path.GetTempPath(), mapName), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
            // The capacity sets the file's length, and leaveOpen is false, so disposing the map
            // closes the stream and thereby deletes the file.
            return MemoryMappedFile.CreateFromFile(stream, null, capacity, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
        }

        /// <summary>
        /// スクリプトパス等のインスペクション
        /// </summary>
        private void ConsistencyDirectoryPath()
        {
            PythonPath = Path.GetFullPath(PythonPath);
            LogManager.Logger.Debug($@"Python Folder PATH:{PythonPath}", null);

            #region Plugin

            ServicePluginScriptPath = Path.GetFullPath(ServicePluginScriptPath);
            LogManager.Logger.Debug($@"ProcessPluginScriptPath:{ServicePluginScriptPath}", null);

            #endregion
            #region service

            ServiceScriptPath = Path.GetFullPath(ServiceScriptPath);
            LogManager.Logger.Debug($@"ProcessMasterScriptPath:{ServiceScriptPath}", null);

            #endregion
        }

        /// <summary>
        /// パラメータ送信先の共有メモリを確保する
        /// </summary>
        /// <param name="parameters"></param>
        private void AllocParameterMMF(string parameters)
        {
            LogManager.Logger.Debug($@"allocate context mmfs.", null);
            // The parameter map is kept until Dispose, so Python can read it at any time after
            // startup.
            _mmfileInitParameter = CreateMMF(_mmfileID_init_parameter, MaxMMFileSize);
            WriteParameter(_mmfileInitParameter, parameters);
        }

        /// <summary>
        /// 結果受け取り用の共有メモリを確保する
        /// </summary>
        private void AllocResultMMF()
        {
            LogManager.Logger.Debug($@"allocate response mmfs.", null);
            _mmfileInitResult = CreateMMF(_mmfileID_init_result, MaxMMFileSize);
            // Stored as one entry: count 1, length 7, then the UTF-8 bytes of NOTHING.
            WriteParameter(_mmfileInitResult, "NOTHING");
        }

        /// <summary>
        /// Pythonプロセスが結果を返すまで待機する
        /// </summary>
        private void WaitUntilResult()
        {
            //開始時刻を記憶 => タイムアウト値になるまでpythonのプロセスからの応答を確認
            var started = DateTime.Now;
            // Polls about once per millisecond against wall-clock time; with the default 60000 ms
            // it gives up after a minute without a reply.
            while ((DateTime.Now - started).TotalMilliseconds < ProcessTimeout)
            {
                //プロセスがまだ居た場合
                if (PythonProcess.HasExited == false)
                {
                    //読み込み時の例外は無視する
                    try
                    {
                        //結果ファイルを確認し、読み込めて、結果が確認完了だった場合は成果物ありとして成功を返却する。
                        if (ReadParameter(_mmfileInitResult) == "service_runnning")
                        {
                            // Only the exact reply text counts; a read that throws, e.g. while
                            // Python is in the middle of writing, is swallowed and the loop polls
                            // again.
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else
                {
                    // An exited process can never reply, so failing here avoids waiting out the
                    // whole timeout.
                    throw new ApplicationException("pythonサービスの常駐処理が終了しました。デバッグログを確認してください。");
                }

                Thread.Sleep(1);
            }

            //応答がなかった場合はタイムアウトとする。
            LogManager.Logger.Error("初期化処理からの応答がタイムアウトしました。再度実行してください。失敗要因はLinuxのオーバーコミット設定かもしれません。0(ヒューリスティック)を指定して見てください", null);
            // Reached only when no reply arrived within ProcessTimeout while the process stayed
            // alive.
            throw new TimeoutException();
        }

        /// <summary>
        /// 共有メモリにパラメータを書き込む
        /// </summary>
        /// <param name="mmfile">書き込む先</param>
        /// <param name="parameter">書き込む対象のパラメータ</param>
        private void WriteParameter(MemoryMappedFile mmfile, string parameter)
        {
            //空データの場合
            byte[] data = new byte[0];
            // Null and empty both become a single zero-length entry, which ReadParameter turns
            // back into an empty string rather than null.
            if (!string.IsNullOrEmpty(parameter))
            {
                //空データではない場合は、パラメータから変換したデータを利用する。
                data = Encoding.UTF8.GetBytes(parameter);
            }
            WriteImageData(mmfile, new List<byte[]> { data });
        }

        /// <summary>
        /// Pythonプロセスから共有メモリを介して結果を受け取る
        /// </summary>
        /// <param name="mmfile">結果を受け取る共有メモリ</param>
        /// <returns></returns>
        private string ReadParameter(MemoryMappedFile mmfile)
        {
            var data = ReadImageData(mmfile);
            // Only the first entry is decoded as UTF-8; a count of zero makes ReadImageData return
            // null, so this returns null too.
            return data?.Select(x => Encoding.UTF8.GetString(x, 0, x.Length)).FirstOrDefault();
        }

        /// <summary>
        /// 共有メモリに画像データを書き込む
        /// ※書式
        /// ・Python側の仕様に合わせて以下のように実装する。(C#側は他の実装でも良い)
        /// </summary>
        /// <param name="mmfile">書き込む先の共有メモリ</param>
        /// <param name="images">画像データ一覧</param>
        private void WriteImageData(MemoryMappedFile mmfile, IEnumerable<byte[]> images)
        {
            using (var viewAccessor = mmfile.CreateViewAccessor())
            {
                var offset = 0;
                // A null or empty sequence writes only a 32-bit zero count, which ReadImageData
                // maps to null.
                if (images == null || images.Any() == false)
                {
                    viewAccessor.Write(0, 0);
                }
                else
                {
                    // Counts and lengths are written little-endian whatever the host order.
                    var imageCountBytes = BitConverter.GetBytes(images.Count());
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(imageCountBytes);
                    }
                    viewAccessor.WriteArray(0, imageCountBytes, 0, imageCountBytes.Length);
                    // Marshal.SizeOf of an int is 4, so the first entry starts at byte 4. For
                    // entries of 3 and 0 bytes: count 2 at 0, length 3 at 4, data at 8 to 10,
                    // length 0 at 11, 15 bytes in all.
                    offset += Marshal.SizeOf(images.Count());

                    foreach (var imageBuffer in images)
                    {
                        byte[] pngLenBuffer = BitConverter.GetBytes(imageBuffer.Length);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(pngLenBuffer);
                        }
                        viewAccessor.WriteArray(offset, pngLenBuffer, 0, pngLenBuffer.Length);
                        offset += Marshal.SizeOf(imageBuffer.Length);

                        // A zero length is still written, so empty entries keep their place in the
                        // sequence.
                        if (imageBuffer.Length != 0)
                        {
                            viewAccessor.WriteArray(offset, imageBuffer, 0, imageBuffer.Length);
                            offset += imageBuffer.Length;
                        }
                    }
                }

                // Pushes the view's changes to the map before the view is disposed and before the
                // status map is used to signal Python.
                viewAccessor.Flush();
            }
        }

        /// <summary>
        /// 共有メモリから画像データを読み込む
        ///※書式
        /// ・Python側の仕様に合わせて以下のように実装する。(C#側は他の実装でも良い)
        /// </summary>
        /// <param name="mmfile">読み込む先の共有メモリ</param>
        /// <returns>読み込んだデータ</returns>
        private List<byte[]> ReadImageData(MemoryMappedFile mmfile)
        {
            using (var viewAccessor = mmfile.CreateViewAccessor())
            {
                var offset = 0;
                int imageCount;

                // The view starts at the map's beginning, so offset 0 holds the count written by
                // WriteImageData or by Python.
                viewAccessor.Read(0, out imageCount);
                if (imageCount == 0)
                    return null;
                offset += Marshal.SizeOf(imageCount);

                var images = new List<byte[]>();
                // Each entry is a 4-byte length followed by that many bytes, read back in the
                // order written.
                for (int i = 0; i < imageCount; ++i)
                {
                    int pngLen;
                    viewAccessor.Read(offset, out pngLen);
                    offset += Marshal.SizeOf(pngLen);

                    //バイト数が0の場合は空データとする
                    if (pngLen == 0)
                    {
                        // A zero length yields an empty array rather than null, matching what
                        // WriteImageData writes for empty entries.
                        images.Add(new byte[0]);
                        continue;
                    }

                    byte[] pngBuffer = new byte[pngLen];
                    viewAccessor.ReadArray(offset, pngBuffer, 0, pngBuffer.Length);
                    images.Add(pngBuffer);
                    offset += pngBuffer.Length;
                }

                return images;
            }
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Disposeのフラグ
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// PythonServiceの終了処理
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Once the flag is set, repeat calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Killing the whole tree reaches both the shell and the python it started;
                    // failures are logged, not thrown, so the maps below are still released.
                    try
                    {
                        PythonProcess?.KillTree(1000);
                        PythonProcess?.Dispose();
                    }
                    catch (Exception e)
                    {
                        LogManager.Logger.Error("プロセス終了に失敗しました", e);
                    }

                    // Only the two long-lived maps are held in fields; the per-call maps are
                    // released inside Process.
                    _mmfileInitParameter?.Dispose();
                    _mmfileInitParameter = null;

                    _mmfileInitResult?.Dispose();
                    _mmfileInitResult = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
