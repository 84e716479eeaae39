/*
 * Runs external Python executables that train a model and then export it, talking to them through
 * JSON parameter files and a pulse file in the training directory. StartAsync writes the training
 * parameters and a start pulse, then runs the executable chosen by task type inside a work
 * directory. StopAsync rewrites the pulse to request a stop and waits for the process to end,
 * killing it after a timeout. ExportModelFileAsync waits for running processes, runs the exporter,
 * and moves model.ts and model.onnx from the work directory into the training directory. The
 * process IDs of the running training and export processes are shared state guarded by lockObj,
 * with -1 meaning none.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Logging;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// トレーニング管理クラス。
    /// </summary>
    public class Trainer
    {
        /// <summary>
        /// 鼓動ファイル名。
        /// </summary>
        private const string pulseFileName = @"pulse.json";

        /// <summary>
        /// 現行 .irm ファイル名。
        /// </summary>
        private const string currentWeightFileName = "currentweight.irm";

        /// <summary>
        /// トレーニングパラメーター .json ファイル名。
        /// </summary>
        private const string trainingParameters = "training.json";

        /// <summary>
        /// JIT,ONNXモデル出力パラメーター .json ファイル名。
        /// </summary>
        private const string makeJitParameters = "makejit.json";

        /// <summary>
        /// ログファイルディレクトリ。
        /// </summary>
        private const string logDirectoryName = "py_logs";

        /// <summary>
        /// ログファイル拡張子。
        /// </summary>
        private const string logFileExtension = ".log";

        /// <summary>
        /// ONNXモデル出力が可能な最大画素数（1920x1080）。
        /// </summary>
        private const int MaxPixelSizeToExportOnnx = 1920 * 1080;

        /// <summary>
        /// 管理中のトレーニングデータセット。
        /// </summary>
        private TrainingDataSetProvider dataset;

        /// <summary>
        /// アプリケーションデータフォルダパス。
        /// </summary>
        private string appDataDirectory;

        /// <summary>
        /// Python 作業フォルダのパス。
        /// </summary>
        private string pythonWorkDirectoryPath;

        /// <summary>
        /// 作業データフォルダ名。
        /// </summary>
        private const string WorkDirectoryName = @"PyTemp";

        /// <summary>
        /// テスト出力画像保存フォルダ名。
        /// </summary>
        private const string TrainingTestOutputImageDirectoryName = @"py_testOutImage";

        /// <summary>
        /// トレーニング管理情報へのアクセス。
        /// </summary>
        public TaskData TaskData => dataset.TaskData;

        /// <summary>
        /// 画像提供クラス。
        /// </summary>
        public ROIImageProvider ROIImageProvider => dataset.ROIImageProvider;

        /// <summary>
        /// トレーニングログファイルへのパス。
        /// </summary>
        public string TrainingLogFilePath => Path.Combine(dataset.TrainingDirectoryPath, TrainingHistory.TrainingLogFileName);

        /// <summary>
        /// トレーニングの途中経過の推論結果出力先フォルダのパス。
        /// </summary>
        public string TrainingTempImageDirectoryPath { get; private set; }

        /// <summary>
        /// 生成ファイルパス。
        /// </summary>
        public string ModelFilePath => Path.Combine(dataset.TrainingDirectoryPath, @"model.ts");

        /// <summary>
        /// ONNX 生成ファイルパス。
        /// </summary>
        public string OnnxModelFilePath => Path.Combine(dataset.TrainingDirectoryPath, @"model.onnx");

        /// <summary>
        /// 鼓動ファイルへのパス。
        /// </summary>
        private string pulseFilePath
        {
            get => Path.Combine(dataset.TrainingDirectoryPath, pulseFileName);
        }

        /// <summary>
        /// タスク種別ごとの重みファイルへのパス。
        /// </summary>
        private string currentWeightFilePath
        {
            // The file name comes from TrainingHistory and depends on the task type, so this path
            // changes with TaskData.TaskType; the export step reads its weights from here.
            get => Path.Combine(dataset.TrainingDirectoryPath, TrainingHistory.GetWeightFileName(TaskData.TaskType));
        }

        /// <summary>
        /// 現行 .irm ファイルへのパス。
        /// </summary>
        private string currentIrmFilePath
        {
            // Fixed name for every task type, unlike currentWeightFilePath;
            // ExistsCurrentWeightFile checks this path, not the task-specific one.
            get => Path.Combine(dataset.TrainingDirectoryPath, currentWeightFileName);
        }

        /// <summary>
        /// トレーニングパラメーター .json ファイルへのパス。
        /// </summary>
        private string trainingParametersPath
        {
            get => Path.Combine(dataset.TrainingDirectoryPath, trainingParameters);
        }

        /// <summary>
        /// JIT,ONNXモデル出力パラメーター .json ファイルへのパス。
        /// </summary>
        private string makeJitParametersPath
        {
            get => Path.Combine(dataset.TrainingDirectoryPath, makeJitParameters);
        }


        /// <summary>
        /// Python 処理 .exe ファイルへのパス。
        /// </summary>
        private string pythonExeFilePath_Train
        {
            // These executable paths are built again on each read from the resolved Python
            // directory; they are passed to python as script arguments, not started directly.
            get => Path.Combine(pythonDirectoryPath, "Train.exe");
        }

        private string pythonExeFilePath_Infer
        {
            get => Path.Combine(pythonDirectoryPath, "Infer.exe");
        }

        private string pythonExeFilePath_Eval
        {
            get => Path.Combine(pythonDirectoryPath, "Eval.exe");
        }

        private string pythonExeFilePath_ExportJitONNX
        {
            get => Path.Combine(pythonDirectoryPath, "ExportJit_ONNX.exe");
        }

        private string pythonExeFilePath_Convert
        {
            get => Path.Combine(pythonDirectoryPath, "mo.exe");
        }

        /// <summary>
        /// Python 実行環境フォルダ。
        /// </summary>
        private string pythonDirectoryPath { get => AppData.GetRealAppDataDirectoryPath(appDataDirectory); set => appDataDirectory = value; }

        /// <summary>
        /// ロックオブジェクト。
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// Pythonプロセス ID。
        /// </summary>
        private int trainPythonProcessId = -1;

        /// <summary>
        /// ExportJitONNX用 Pythonプロセス ID。
        /// </summary>
        private int exportJitOnnxPythonProcessId = -1;


        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="datasetProvider">トレーニングデータセット。</param>
        /// <param name="pythonPath">python実行パスファイル。</param>
        /// <exception cref="ArgumentNullException">datasetProvider が null。</exception>
        public Trainer(TrainingDataSetProvider datasetProvider, string pythonPath)
        {
            // Both arguments are required; a null for either throws before any state is set.
            dataset = datasetProvider ?? throw new ArgumentNullException(nameof(datasetProvider));
            appDataDirectory = pythonPath ?? throw new ArgumentNullException(nameof(pythonPath));
        }

        /// <summary>
        /// トレーニングプロセスを開始する。
        /// </summary>
        public async Task StartAsync(TrainingHistory pretrainingHistory)
        {
            // The parameter JSON and the pulse file are written before the process starts, because
            // the JSON passed to the process names the pulse file and the weight, log and CSV
            // paths it must use.
            LogManager.Logger.Information("トレーニングパラメーター出力。");
            string pretrainWeightPath = GetPretrainWeightPath(pretrainingHistory);
            CreateTrainingParameterJson(pretrainWeightPath);

            LogManager.Logger.Information("トレーニングプロセス死活制御ファイル出力。");
            // Writes the start state; StopAsync later overwrites the same file with the stop state
            // to ask the process to finish on its own.
            CreatePulseFile(true);

            LogManager.Logger.Information("トレーニングプロセス実行。");
            // param stays null if the task type matches no case; appending to null gives a string
            // that holds only the --json part. For Segmentation it becomes "<python
            // dir>\Train.exe" --json "<training dir>\training.json".
            string param = null;
            switch (dataset.TaskData.TaskType)
            {
                case TaskType.Detection:
                    param = $@"""{pythonExeFilePath_Eval}""";
                    break;
                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                    param = $@"""{pythonExeFilePath_Train}""";
                    break;
                case TaskType.Classification:
                    param = $@"""{pythonExeFilePath_Infer}""";
                    break;
            }
            param += $@" --json ""{trainingParametersPath}""";

            // The work directory must be set before the temp image path is derived and before any
            // export, which also runs in it.
            UpdatePythonWorkDirectory();
            TrainingTempImageDirectoryPath = Path.Combine(pythonWorkDirectoryPath, TrainingTestOutputImageDirectoryName);
            // Completes only when the process exits, and throws ApplicationException if its exit
            // code is not zero.
            await TaskPythonProcessStartAsync(param, pythonWorkDirectoryPath, PythonProcessType.トレーニング用).ConfigureAwait(false);
        }

        /// <summary>
        /// Python 実行ディレクトリを更新する。
        /// </summary>
        public void UpdatePythonWorkDirectory()
        {
            // Public so a caller can set the work directory for an export without starting a
            // training run first.
            pythonWorkDirectoryPath = Path.Combine(dataset.TrainingDirectoryPath, WorkDirectoryName);
        }

        /// <summary>
        /// 学習事前情報から、事前学習済み重みファイルパスを取得する。
        /// </summary>
        /// <param name="pretrainingHistory">事前学習の履歴。</param>
        /// <returns>事前学習済み重みファイルパス。</returns>
        private string GetPretrainWeightPath(TrainingHistory pretrainingHistory)
        {
            // Classification never uses a pretrained weight file, so an empty path is passed on.
            if (dataset.TaskData.TaskType == TaskType.Classification)
            {
                return string.Empty;
            }

            // Stock weights live under the folder of the running assembly; the trailing separator
            // makes this the folder path itself.
            string currentWeightFullPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                @"Modeling\Engines",
                @"Resources\StockWeightBinaries\Current\");

            string pretrainWeightFilePath = currentWeightFullPath;

            // A previous training's weights are used only when pretraining is enabled and a
            // history was given; otherwise the stock file for the task is used.
            if (dataset.TrainingParameters.IsPretrain && pretrainingHistory != null)
            {
                return pretrainingHistory.GetWeightFilePath(dataset.TaskData.TaskType);
            }

            // AnomalyDetection matches no case here and gets the stock folder path itself, not a
            // file.
            switch (dataset.TaskData.TaskType)
            {
                case TaskType.Detection:
                    pretrainWeightFilePath = Path.Combine(pretrainWeightFilePath, "FasterRCNN.irm");
                    break;
                case TaskType.Segmentation:
                    pretrainWeightFilePath = Path.Combine(pretrainWeightFilePath, "MaskRCNN.irm");
                    break;
            }

            return pretrainWeightFilePath;
        }

        /// <summary>
        /// 生成ファイル（整形前）を書き出す。
        /// </summary>
        public async Task ExportModelFileAsync(bool waitFinishedTraining, bool exportOnnxFile)
        {
            // Only the log text differs by task type; all types go through the same export
            // routine.
            switch (TaskData.TaskType)
            {
                case TaskType.Detection:
                case TaskType.Segmentation:
                case TaskType.AnomalyDetection:
                    LogManager.Logger.Information("TorchScript 出力。");
                    break;
                case TaskType.Classification:
                    LogManager.Logger.Information("構造合わせ処理開始。");
                    break;
            }
            await ExportTorchJitAndOnnxAsync(waitFinishedTraining, exportOnnxFile).ConfigureAwait(false);
        }

        /// <summary>
        /// トレーニングプロセスを停止する。
        /// </summary>
        public async Task StopAsync()
        {
            LogManager.Logger.Information("トレーニング終了開始。");

            LogManager.Logger.Information("Python プロセス停止指示。");
            // The stop request is written first so the process can end on its own; the wait below
            // kills it only if it has not exited after 180 seconds.
            CreatePulseFile(false);

            LogManager.Logger.Information("Python プロセス停止。");
            await KillPythonProcessAsync().ConfigureAwait(false);

            LogManager.Logger.Information("トレーニング終了完了。");
        }

        /// <summary>
        /// 現行の重みファイルが存在しているか。
        /// </summary>
        public bool ExistsCurrentWeightFile()
        {
            return File.Exists(currentIrmFilePath);
        }

        /// <summary>
        /// トレーニングログファイルが存在しているか。
        /// </summary>
        public bool ExistsTrainingLogFile()
        {
            return File.Exists(TrainingLogFilePath);
        }

        /// <summary>
        /// トレーニングパラメーター .json ファイルを出力する。
        /// </summary>
        private void CreateTrainingParameterJson(string pretrainWeightPath)
        {
            // Collects the task data and every path the Python side reads or writes into one
            // object saved as training.json.
            TrainingParametersPython parameters = new TrainingParametersPython(
                dataset.TaskData,
                pulseFilePath,
                currentWeightFilePath,
                currentIrmFilePath,
                TrainingLogFilePath,
                dataset.TrainingCsvFilePath,
                dataset.TrainingDetectsCsvFilePath,
                "", 
                pretrainWeightPath);

            parameters.SaveJson(trainingParametersPath);
        }

        /// <summary>
        /// 鼓動ファイルを生成する。
        /// </summary>
        /// <param name="isTraining">トレーニング継続を指示するか。</param>
        private void CreatePulseFile(bool isTraining)
        {
            // The same file is written in both cases; only the state recorded in it differs.
            TrainingPulse pulse = new TrainingPulse();
            if (isTraining)
            {
                pulse.ExportStartTraing(pulseFilePath);
            }
            else
            {
                pulse.ExportStopTraing(pulseFilePath);
            }
        }

        /// <summary>
        /// Python プロセスをタスク実行する。
        /// </summary>
        private Task TaskPythonProcessStartAsync(string parameter, string workDirectory, PythonProcessType pythonProcessType)
        {
            // The work directory is created on first use so pushd or cd into it does not fail.
            string workDirectoryPath = workDirectory;
            if (!Directory.Exists(workDirectoryPath))
            {
                Directory.CreateDirectory(workDirectoryPath);
            }

            // The process runs synchronously on a thread-pool thread, so the returned task
            // completes only after the process exits or throws on failure.
            return Task.Run(() =>
            {
                Process process = new Process();
                // The command shell is started instead of python so the command can first change
                // into the work directory; output is redirected so it can be logged.
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = "",
                    RedirectStandardInput = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (process)
                {
                    // イベントハドラ登録
                    process.OutputDataReceived += (sender, e) =>
                    {
                        // Empty lines, and the null sent when the stream closes, are skipped.
                        if (string.IsNullOrEmpty(e.Data))
                            return;
                        LogManager.Logger.Debug(@"[python] " + e.Data);
                    };

                    // Standard error lines are logged as errors, except progress-bar updates,
                    // which would otherwise flood the error log.
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (string.IsNullOrEmpty(e.Data))
                            return;

                        // プログレスバーの途中経過（"it/s]" を含む行）はエラーログに出力しない。
                        if (e.Data.Contains("it/s]", StringComparison.Ordinal))
                            return;

                        LogManager.Logger.Error(@"[python] " + e.Data);
                    };

                    process.Exited += (sender, e) =>
                    {
                        LogManager.Logger.Debug(@"[python] プロセス終了");
                    };

                    LogManager.Logger.Information(@"workDirectoryPath=" + workDirectoryPath);
                    LogManager.Logger.Information(@"parameter=" + parameter);

                    // For training this gives /c pushd "<work>" & "<python dir>\python" "<python
                    // dir>\Train.exe" --json "<json>" & popd &exit, so relative paths in the run
                    // resolve against the work directory.
                    process.StartInfo.Arguments = @"/c ";
                    process.StartInfo.Arguments += @"pushd """ + workDirectoryPath + @""" & ";
                    process.StartInfo.Arguments += @"""" + Path.Combine(pythonDirectoryPath, "python") + @""" ";
                    process.StartInfo.Arguments += parameter + " & popd &exit";
                    // Off Windows the same run goes through /bin/sh: into the work directory, then python.
                    if (!OperatingSystem.IsWindows())
                    {
                        // Arguments is cleared because ProcessStartInfo refuses to start when both
                        // Arguments and ArgumentList are set.
                        process.StartInfo.FileName = "/bin/sh";
                        process.StartInfo.Arguments = "";
                        process.StartInfo.ArgumentList.Add("-c");
                        process.StartInfo.ArgumentList.Add($@"cd ""{workDirectoryPath}"" && ""{Path.Combine(pythonDirectoryPath, "python")}"" {parameter}");
                    }
                    process.Start();

                    // Asynchronous reading can begin only after Start; until then no output events
                    // fire.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // The recorded ID belongs to the shell, not python; the kill methods use
                    // Kill(true), which ends the whole process tree including python.
                    lock (lockObj)
                    {
                        if (pythonProcessType == PythonProcessType.トレーニング用)
                        {
                            trainPythonProcessId = process.Id;
                        }
                        else if (pythonProcessType == PythonProcessType.ExportJitONNX用)
                        {
                            exportJitOnnxPythonProcessId = process.Id;
                        }
                    }

                    // Blocks this thread-pool thread until the shell, and so the command it runs,
                    // has finished.
                    process.WaitForExit();

                    // The ID is reset before the exit code is checked, so code polling for -1 is
                    // released even when the run failed.
                    lock (lockObj)
                    {
                        if (pythonProcessType == PythonProcessType.トレーニング用)
                        {
                            trainPythonProcessId = -1;
                        }
                        else if (pythonProcessType == PythonProcessType.ExportJitONNX用)
                        {
                            exportJitOnnxPythonProcessId = -1;
                        }
                    }


                    // On a non-zero exit every .log file in the py_logs folder under the work
                    // directory is copied into the error log before the exception is thrown.
                    if (process.ExitCode != 0)
                    {
                        try
                        {
                            LogManager.Logger.Error("Python エラーログ収集開始");

                            string pyLogDirectoryPath = Path.Combine(workDirectoryPath, logDirectoryName);

                            if (Directory.Exists(pyLogDirectoryPath))
                            {
                                var files = Directory.GetFiles(pyLogDirectoryPath, "*" + logFileExtension);

                                foreach (var filePath in files)
                                {
                                    LogManager.Logger.Error(@"Python エラーログ開始=" + filePath);
                                    LogManager.Logger.Error(File.ReadAllText(filePath));
                                    LogManager.Logger.Error(@"Python エラーログ終了=" + filePath);
                                }
                            }
                            else
                            {
                                LogManager.Logger.Warning(@"Python ログディレクトリが存在しない。path=" + pyLogDirectoryPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while reading the log files is only logged, so the
                            // ApplicationException below is still thrown.
                            LogManager.Logger.Error("ログファイル解析異常。", ex);
                        }

                        throw new ApplicationException("Python プロセス異常。");
                    }
                }
            });
        }


        /// <summary>
        /// Python プロセスを終了する。
        /// </summary>
        public void KillPythonProcess()
        {
            // Only the training process is killed; a running export process is left alone.
            lock (lockObj)
            {
                if (trainPythonProcessId != -1)
                {
                    try
                    {
                        // Any exception, such as the process having already exited, is ignored;
                        // the ID is cleared in the finally block either way.
                        Process.GetProcessById(trainPythonProcessId).Kill(true);
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        trainPythonProcessId = -1;
                    }
                }
            }
        }


        /// <summary>
        /// Python プロセスを終了する。
        /// </summary>
        private async Task KillPythonProcessAsync()
        {
            // No training process is recorded, so there is nothing to wait for.
            if (trainPythonProcessId == -1)
                return;

            // 続行したくない処理が終わるまで待つ

            await Task.Run(() =>
            {
                // Polls every 100 ms until the run clears the ID or the process can no longer be
                // found, and kills the tree once 180 seconds have passed since the stop request.
                DateTime start = DateTime.Now;

                while (true)
                {
                    lock (lockObj)
                    {
                        if (trainPythonProcessId == -1)
                            break;

                        Process p = null;
                        try
                        {
                            p = Process.GetProcessById(trainPythonProcessId);
                            Thread.Sleep(100);
                        }
                        catch (Exception)
                        {
                            // GetProcessById throws when no process has that ID, which is taken to
                            // mean it has already exited.
                            break;
                        }

                        if ((DateTime.Now - start).TotalSeconds > 180)
                        {
                            // After the kill, the next pass ends the loop when the ID has been
                            // cleared or the process can no longer be found.
                            p?.Kill(true);
                        }
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// TorchScript と ONNX ファイルを生成する。
        /// </summary>
        private async Task ExportTorchJitAndOnnxAsync(bool waitFinishedTraining, bool exportOnnxFile)
        {
            // These polling loops run before the first await, so they block the calling thread in
            // 100 ms steps until the recorded IDs are -1.
            if (waitFinishedTraining)
            {
                bool doLoop = true;
                while (doLoop)
                {
                    lock (lockObj)
                    {
                        doLoop = (trainPythonProcessId != -1);
                    }
                    Thread.Sleep(100);
                }
            }

            // Always waits for an earlier export or conversion so two of them never use the same
            // work directory at once.
            bool doLoop2 = true;
            while (doLoop2)
            {
                lock (lockObj)
                {
                    doLoop2 = (exportJitOnnxPythonProcessId != -1);
                }
                Thread.Sleep(100);
            }

            // Without trained weights nothing is exported; this returns with a warning, not an
            // exception.
            if (!File.Exists(currentWeightFilePath))
            {
                LogManager.Logger.Warning("重みファイルが存在しない。path=" + currentWeightFilePath);
                return;
            }


            if (dataset.TaskData.TaskType == TaskType.Classification)
            {
                // Classification needs no conversion: the weight file is copied as model.ts,
                // overwriting any earlier one.
                File.Copy(currentWeightFilePath, ModelFilePath, true);
                return;
            }

            // Only Segmentation and Detection can produce ONNX; AnomalyDetection gets TorchScript
            // only.
            bool isExportOnnx =
                (dataset.TaskData.TaskType == TaskType.Segmentation) ||
                (dataset.TaskData.TaskType == TaskType.Detection);

            bool isExportOnnxFile = isExportOnnx && exportOnnxFile;
            // The largest image size in the dataset decides the ONNX input size. For 2048x1536 the
            // count is 3,145,728, above 2,073,600, so ONNX is skipped; exactly 1920x1080 is still
            // allowed because the test is strictly greater.
            var pixel = dataset.MaxImageWidth * dataset.MaxImageHeight;
            if (pixel > MaxPixelSizeToExportOnnx)
            {
                isExportOnnxFile = false;
                var msg = string.Format(CultureInfo.CurrentCulture, $"画像サイズが大きいためONNX出力を行わない。 画素数 = {pixel}");
                LogManager.Logger.Warning(msg);
            }

            // The output names are relative, so the exporter writes them into its working
            // directory, the work directory, where they are picked up below.
            var makeJitParam = new MakeJitParameters()
            {
                WeightFilePath = currentWeightFilePath,
                ExportFilePath = "model.ts",
                IsExportOnnx = isExportOnnxFile,
                OnnxExportFilePath = "model.onnx",
                ChannelNum = dataset.TaskData.TrainingParameters.ImageChannel,
                OnnxInputWidth = dataset.MaxImageWidth,
                OnnxInputHeight = dataset.MaxImageHeight,
            };
            AtomicJsonSerializer.Serialize(makeJitParam, makeJitParametersPath);

            string param = @"""" + pythonExeFilePath_ExportJitONNX + @"""";
            param += $@" --json ""{makeJitParametersPath}""";
            // Throws if the exporter fails, in which case the existing model files in the training
            // directory are left untouched.
            await TaskPythonProcessStartAsync(param, pythonWorkDirectoryPath, PythonProcessType.ExportJitONNX用).ConfigureAwait(false);

            // The old model is deleted first because File.Move with two arguments throws when the
            // destination exists.
            if (File.Exists(ModelFilePath))
            {
                File.Delete(ModelFilePath);
            }

            var modelFilePath = Path.Combine(pythonWorkDirectoryPath, "model.ts");

            if (!File.Exists(modelFilePath))
            {
                // A zero exit code without a model.ts is still treated as a failed conversion.
                throw new ApplicationException($"TorchScript 変換異常");
            }

            LogManager.Logger.Information("モデルファイル移動。From=" + modelFilePath + ", To=" + ModelFilePath);
            File.Move(modelFilePath, ModelFilePath);

            // The old ONNX file is removed even when no ONNX was requested, so it cannot be left
            // beside a newer model.ts.
            if (File.Exists(OnnxModelFilePath))
            {
                File.Delete(OnnxModelFilePath);
            }

            if (!isExportOnnxFile)
                return;

            var onnxModelFilePath = Path.Combine(pythonWorkDirectoryPath, "model.onnx");

            // ONNX 出力失敗時（とりあえず）継続
            if (!File.Exists(onnxModelFilePath))
            {
                // A missing ONNX file does not fail the export; model.ts has already been moved
                // into place.
                LogManager.Logger.Information($"ONNX 出力失敗。変換処理中止。");
                return;
            }

            LogManager.Logger.Information("ONNX モデルファイル移動。From=" + onnxModelFilePath + ", To=" + OnnxModelFilePath);
            File.Move(onnxModelFilePath, OnnxModelFilePath);


            // OpenVINO conversion is optional and runs only when the converter executable is
            // present.
            if (string.IsNullOrEmpty(pythonExeFilePath_Convert) || !File.Exists(pythonExeFilePath_Convert))
                return;

            LogManager.Logger.Information("ONNX モデル -> OpenVino モデル 変換。");

            // The converter gets the ONNX file in the training directory and is run with that
            // directory as its working directory, not the work directory.
            param = $@"""{pythonExeFilePath_Convert}"" --data_type FP16  --input_model ""{OnnxModelFilePath}""";

            // A conversion failure is only logged, so the export still counts as successful with
            // model.ts and model.onnx in place.
            try
            {
                await TaskPythonProcessStartAsync(param, dataset.TrainingDirectoryPath, PythonProcessType.ExportJitONNX用).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("ONNX モデル -> OpenVino モデル 変換失敗。", ex);
            }
        }


        /// <summary>
        /// JIT、ONNX 出力用パラメーター。
        /// </summary>
        [DataContract]
        class MakeJitParameters
        {
            /// <summary>
            /// タスク種別（LibTorch1 時代）。
            /// </summary>
            [DataMember(Name = "task")]
            public string TaskType { get; set; } = "u2net";

            /// <summary>
            /// モデル名（LibTorch1 時代）。
            /// </summary>
            [DataMember(Name = "model")]
            public string ModelName { get; set; } = "U2NET_full";

            /// <summary>
            /// バージョン（LibTorch1 時代）。
            /// </summary>
            [DataMember(Name = "version")]
            public double Version { get; set; } = 0.3;

            /// <summary>
            /// トレーニング済み重みファイルへのパス。
            /// </summary>
            [DataMember(Name = "import_irm_path")]
            public string WeightFilePath { get; set; }

            /// <summary>
            /// デバイス情報（LibTorch1 時代）。
            /// </summary>
            [DataMember(Name = "device_id")]
            public string DeviceId { get; set; } = "";

            /// <summary>
            /// 出力する torchscript ファイルファイルへのパス。
            /// </summary>
            [DataMember(Name = "jit_export_path")]
            public string ExportFilePath { get; set; }

            /// <summary>
            /// ONNX 出力をするか。
            /// </summary>
            [DataMember(Name = "is_export_onnx")]
            public bool IsExportOnnx { get; set; }

            /// <summary>
            /// ONNX Export へのファイルパス。
            /// </summary>
            [DataMember(Name = "onnx_export_path")]
            public string OnnxExportFilePath { get; set; }

            /// <summary>
            /// モデルレイヤー入力 Channel 数
            /// </summary>
            [DataMember(Name = "image_channel")]
            public int ChannelNum { get; set; }

            /// <summary>
            /// ONNX モデルのレイヤー入力の横幅。
            /// </summary>
            [DataMember(Name = "onnx_input_width")]
            public int OnnxInputWidth { get; set; }

            /// <summary>
            /// ONNX モデルのレイヤー入力の高さ。
            /// </summary>
            [DataMember(Name = "onnx_input_height")]
            public int OnnxInputHeight { get; set; }


        }

        /// <summary>
        /// Tells TaskPythonProcessStartAsync which process ID field to set while a run is active
        /// and reset to -1 when it ends.
        /// </summary>
        enum PythonProcessType
        {
            /// <summary>
            /// Marks a training run, whose ID StopAsync, KillPythonProcess and the training wait in
            /// the export step use.
            /// </summary>
            トレーニング用,
            /// <summary>
            /// Used both for the exporter and for the OpenVINO converter, so the export wait also
            /// covers a running conversion.
            /// </summary>
            ExportJitONNX用,
        }
    }
}
