/*
 * Loads a runtime model, lists its task names and inspectors, and forwards images to that runtime
 * for prediction. `Load` passes through `LoadEx` to `Create`, which takes a factory for the
 * runtime. `Create` walks every root task depth-first, collecting names and inspectors, then
 * appends enabled script tasks. If loading or walking fails, it logs the error, disposes the
 * partly built predictor and rethrows. The `Predict` overloads turn a file path, bytes or an
 * `IBelsarelImage` into an `IImage`, wrap the runtime's output in `PredictionResult`, and
 * `Dispose` releases the runtime.
 */
using Belsarel.Rennemex.Runtime.Core;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.Rennemex.Runtime
{
    /// <summary>
    /// 推論クラスを提供するクラスです。
    /// </summary>
    public class Predictor : IPredictor, IDisposable
    {
        #region プロパティ

        /// <summary>
        /// タスク名一覧を取得します。
        /// </summary>
        public IReadOnlyCollection<string> TaskNames { get; set; }

        /// <summary>
        /// タスク検査クラス一覧を取得します。
        /// </summary>
        public IReadOnlyCollection<ITaskInspector> TaskInspectors { get; set; }

        #endregion プロパティ

        #region プロパティ[非公開/内部]

        /// <summary>
        /// ランタイムモデル。
        /// </summary>
        private VI.Core.Prediction.Image.IPredictRuntime Runtime { get; set; }

        #endregion プロパティ

        #region フィールド[非公開/内部]

        /// <summary>
        /// このインスタンスが破棄されているかどうかを表します。
        /// </summary>
        private bool disposed;

        #endregion フィールド

        #region メソッド

        /// <summary>
        /// ランタイムモデルをロードします。
        /// </summary>
        /// <param name="runtimeFilePath">ランタイムファイルのパス。</param>
        /// <param name="licenseDirectoryPath">ライセンスファイルのあるディレクトリのパス。<paramref name="runtimeFilePath"/>が指定された場所にある場合は<c>null</c>でも全機能を使用できます。</param>
        /// <returns><see cref="IPredictor"/></returns>
        public static IPredictor Load(string runtimeFilePath, string licenseDirectoryPath = null)
        {
            // The public entry never passes a python path; only the internal `LoadEx` can supply
            // one.
            return LoadEx(runtimeFilePath, licenseDirectoryPath, null);
        }

        /// <summary>
        /// ランタイムモデルをロードします。
        /// </summary>
        /// <param name="runtimeFilePath">ランタイムファイルのパス。</param>
        /// <param name="licenseDirectoryPath">ライセンスファイルのあるディレクトリのパス。<paramref name="runtimeFilePath"/>が指定された場所にある場合は<c>null</c>でも全機能を使用できます。</param>
        /// <param name="pythonPath">pythonファイルを実行する環境のパス。</param>
        /// <returns><see cref="IPredictor"/></returns>
        internal static IPredictor LoadEx(string runtimeFilePath, string licenseDirectoryPath = null, string pythonPath = null)
        {
            // Only the runtime path is checked; a null license directory is passed on as is.
            if (runtimeFilePath == null)
            {
                throw new System.ArgumentNullException("runtimeFilePath");
            }

            // Loading runs inside the lambda, so its exceptions reach `Create`'s catch and are
            // logged there.
            return Create(() => VI.Core.Prediction.Image.PredictRuntime.Load(runtimeFilePath, "", licenseDirectoryPath, pythonPath, typeof(ScriptParameter)));
        }

        /// <summary>
        /// Builds a predictor over the runtime that loadRuntime gives, walking its tasks.
        /// </summary>
        internal static IPredictor Create(Func<VI.Core.Prediction.Image.IPredictRuntime> loadRuntime)
        {
            // Declared before the try so the catch block can dispose a predictor whose runtime
            // failed partway.
            Predictor predictor = null;
            try
            {
                predictor = new Predictor();

                // If the factory throws, `Runtime` stays null, and `Dispose` tolerates that
                // through its null-conditional call.
                predictor.Runtime = loadRuntime();

                List<string> taskNames = new List<string>();
                List<ITaskInspector> taskInspectors = new List<ITaskInspector>();

                // Adds the task's name before visiting its children, so names come out in
                // pre-order. Every task contributes a name, but only prediction tasks and
                // rule-based tasks whose data list is not an `ImageProcessingDataList` contribute
                // an inspector, so the two lists can differ in length. For example, a prediction
                // root with one image-processing rule child gives names [root, child] but
                // inspectors [root].
                void recursiveAddTaskInspector(IImageProcessingTask rootTask)
                {
                    // 送出するタスク名を設定
                    taskNames.Add(rootTask.Name);

                    switch (rootTask)
                    {
                        case PredictTask predictTask:
                            // 推論タスクの判定

                            // 送出する検査クラスを追加
                            taskInspectors.Add(new TaskInspector(rootTask.Name, predictTask.Inspector));
                            break;

                        case RuleBaseTask ruleBaseDataList:
                            // ルールベースの判定

                            // 送出する検査クラスを追加
                            // 画像処理データリストのものは追加しない。
                            if (!(ruleBaseDataList.RuleBaseDataList is ImageProcessingDataList))
                            {
                                taskInspectors.Add(new TaskInspector(rootTask.Name, ruleBaseDataList.Inspector));
                            }
                            break;
                    }

                    // 送出するタスク名と検査クラスを追加
                    if (rootTask.Children != null)
                    {
                        // Null children are skipped, so a sparse child list does not stop the
                        // walk.
                        foreach (var childTask in rootTask.Children)
                        {
                            if (childTask == null)
                            {
                                continue;
                            }

                            // 再起呼び出し
                            recursiveAddTaskInspector(childTask);
                        }
                    }
                }

                // Null root tasks are skipped in the same way as null children.
                foreach (var rootTask in predictor.Runtime.Tasks)
                {
                    if (rootTask == null)
                    {
                        continue;
                    }

                    recursiveAddTaskInspector(rootTask);
                }

                // Script tasks exist only on the concrete `PredictRuntime`, so they are appended
                // after the whole tree: the script task first, then each enabled fixed script task
                // in order.
                if (predictor.Runtime is VI.Core.Prediction.Image.PredictRuntime predictRuntime)
                {
                    // A null script task counts as not in use.
                    if (predictRuntime.ScriptTask?.UseScript ?? false)
                    {
                        taskNames.Add(predictRuntime.ScriptTask.Name);
                        taskInspectors.Add(new TaskInspector(predictRuntime.ScriptTask.Name, predictRuntime.ScriptTask.Inspector));
                    }

                    if (predictRuntime.FixedScriptTasks != null)
                    {
                        foreach (var fixedScriptTask in predictRuntime.FixedScriptTasks.Where(fixedScriptTask => fixedScriptTask.UseFixedScript))
                        {
                            taskNames.Add(fixedScriptTask.Name);
                            taskInspectors.Add(new TaskInspector(fixedScriptTask.Name, fixedScriptTask.Inspector));
                        }
                    }
                }

                // The lists are assigned only after the walk succeeds, so a failed load never
                // exposes partial lists.
                predictor.TaskNames = taskNames;
                predictor.TaskInspectors = taskInspectors;

                return predictor;
            }
            catch (System.Exception ex)
            {
                // The error is logged before disposal, and the bare `throw` keeps the original
                // stack trace.
                VI.Core.Logging.LogManager.Logger.Error("ランタイムモデルロードエラー。", ex);

                predictor?.Dispose();

                throw;
            }
        }

        /// <summary>
        /// 画像から、推論処理を行います。
        /// </summary>
        /// <param name="imageFilePath">画像のファイルパス。</param>
        /// <returns><see cref="IPredictionResult"/></returns>
        public virtual IPredictionResult Predict(string imageFilePath)
        {
            // The runtime's output is wrapped before the `using` block disposes the image.
            using (var image = new OpenCvImage(imageFilePath))
            {
                return new PredictionResult(this.Runtime.Predict(image));
            }
        }

        /// <summary>
        /// 画像から、推論処理を行います。
        /// </summary>
        /// <param name="image">画像のバイト配列。</param>
        /// <returns><see cref="IPredictionResult"/></returns>
        public virtual IPredictionResult Predict(byte[] image)
        {
            using (var imageObj = new OpenCvImage(image))
            {
                return new PredictionResult(this.Runtime.Predict(imageObj));
            }
        }

        /// <inheritdoc />
        public virtual IPredictionResult Predict(IBelsarelImage image)
        {
            // BelsarelImage implements IBelsarelImageInternal. Any other implementation throws
            // NotSupportedException naming its type, and null throws it with no message.
            if (image is IBelsarelImageInternal iBelsarelImage)
            {
                // Forwards the wrapped image with no preprocessing dictionary.
                return this.Predict(iBelsarelImage.InternalImage);
            }
            throw new NotSupportedException(image?.GetType().ToString());
        }

        /// <summary>
        /// 画像から、推論処理を行います。
        /// </summary>
        /// <param name="image">画像。</param>
        /// <param name="preprocessingImageDictionary">前処理画像。</param>
        /// <returns><see cref="IPredictionResult"/></returns>
        internal IPredictionResult Predict(IImage image, Dictionary<string, List<ProcessingImageBuffer>> preprocessingImageDictionary = null)
        {
            // A null dictionary, the default, is passed unchanged to the runtime.
            return new PredictionResult(this.Runtime.Predict(image, preprocessingImageDictionary));
        }

        /// <summary>
        /// このインスタンスが使用しているアンマネージド オブジェクトを解放します。
        /// </summary>
        /// <param name="disposing">マネージド オブジェクトの破棄フラグ。</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the runtime is disposed at most once.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // The runtime is the only resource this class releases; it may be null after a
                // failed `Create`.
                this.Runtime?.Dispose();
            }

            this.disposed = true;
        }

        #endregion メソッド

        #region メソッド(IPredictor)

        /// <summary>
        /// このインスタンスが使用しているアンマネージド オブジェクトを解放します。
        /// </summary>
        public void Dispose()
        {
            // Subclasses override `Dispose(bool)`; this entry point stays non-virtual.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion メソッド(IPredictor)
    }
}
