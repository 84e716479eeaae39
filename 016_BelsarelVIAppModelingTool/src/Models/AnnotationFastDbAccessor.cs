/*
 * Keeps one annotation database context open for a single dataset's annotation directory from
 * construction until Dispose, instead of opening one per call. Lookups and saves hand that shared
 * context and the dataset name to the base accessor's helpers. The same lock is held around each
 * of those calls. Dispose(true) saves the changes still pending in the context and then disposes
 * it, so callers must dispose the accessor explicitly. The finalizer path neither saves nor
 * disposes anything.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Belsarel.VI.Core.Logging;
using System;

namespace Belsarel.VI.App.ModelingTool.Models
{
   /// <summary>
   /// デスクトップ提供の高速化した注釈書き込みライブアクセスを提供する。
   /// マルチプロセスのアクセスを想定しているため、
   /// 明示的に破棄処理を行うこと。
   /// </summary>
    public class AnnotationFastDbAccessor : AnnotationDbAccessor, IDisposable
    {
        /// <summary>
        /// Guards the single context, so the constructor, FindAnnotation, SaveAnnotation and the
        /// final save in Dispose never use it on two threads at once.
        /// </summary>
        object _Lock = new object();

        private Database.AnnotationContext _AnnotationContext = null;
        private string DatasetName = null;
        private bool disposedValue;

        public AnnotationFastDbAccessor(
            IProjectPath projectPath,
            string datasetName)
            : base(projectPath)
        {
            LogManager.Logger.Information($"アクセサが作られました。");
            lock (_Lock)
            {
                // The context is bound to the dataset's annotation directory as resolved by the
                // project path and is reused by every later call.
                this._AnnotationContext = new Database.AnnotationContext(
                    this.ProjectPath.GetDatasetAnnotationDirectoryPath(datasetName));
                // A null dataset name ends construction here with ArgumentNullException.
                this.DatasetName = datasetName ?? throw new ArgumentNullException(datasetName);
            }
        }

        /// <summary>
        /// プロジェクト管理情報DBのデータセットから、指定したファイル名の画像に対する
        /// アノテーションを取得する。アノテーションがなければnullを返す。
        /// </summary>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        public DatabaseAnnotation FindAnnotation(TaskData taskData, string imageFileName)
        {
            lock (_Lock)
            {
                // Passes this accessor's long-lived context and dataset name to the base lookup,
                // which yields null when the image has no annotation.
                return FindAnnotation(
                    this._AnnotationContext, this.DatasetName, taskData, imageFileName);
            }
        }

        /// <summary>
        /// プロジェクト管理情報DBのデータセットに、指定した<see cref="DatabaseAnnotation"/>を書き込む。
        /// </summary>
        /// <param name="annotation"></param>
        public override void SaveAnnotation(DatabaseAnnotation annotation)
        {
            // The null check runs before logging and before taking the lock.
            if (annotation == null)
            {
                throw new ArgumentNullException(nameof(annotation));
            }

            LogManager.Logger.Debug($"[SaveAnnotation]");
            lock (_Lock)
            {
                // Writes through the shared context rather than one created for this call.
                SaveAnnotation(this._AnnotationContext, annotation);
            }
            LogManager.Logger.Debug($"[SaveAnnotation] END.");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The log line identifies the workspace, project directory and dataset being
                    // closed.
                    LogManager.Logger.Information($"Dispose - disposing - START. [{ProjectPath.EditingWorkspaceName}{AppData.LocalSystemPathDelimiter}{ProjectPath.ProjectDirectoryName}]{AppData.LocalSystemPathDelimiter}[{DatasetName}]");

                    lock (_Lock)
                    {
                        LogManager.Logger.Information($"DB変更内容の保存を開始しました。");
                        // Pending changes are written here, so anything saved since construction
                        // is persisted only if Dispose(true) runs.
                        _AnnotationContext?.SaveChanges();
                        LogManager.Logger.Information($"DB変更内容の保存を終了しました。");
                    }

                    _AnnotationContext?.Dispose();
                    LogManager.Logger.Information($"接続情報の破棄を行いました。");
                }

                // Set on both paths, so a second Dispose call, or the finalizer after Dispose,
                // does nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, and passes false so the context is neither
        /// saved nor disposed from the finalizer thread.
        /// </summary>
        ~AnnotationFastDbAccessor()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            // After an explicit dispose the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
    }
}
