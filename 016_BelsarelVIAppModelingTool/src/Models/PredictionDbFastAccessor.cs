/*
 * Keeps one PredictionContext open for the whole life of the object, built on the dataset's
 * prediction directory, and runs every find, save and remove through the base class overloads that
 * take that context and the dataset name. A single lock object serializes these calls and the
 * final save. Dispose(true) saves any pending changes under the same lock and then disposes the
 * context, so call it once all database work is finished.
 */
using System;
using static Belsarel.VI.App.ModelingTool.Models.Database.FastModels;
using Belsarel.VI.App.ModelingTool.Models.Database;
using Belsarel.VI.Core.Logging;
using Microsoft.EntityFrameworkCore;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Serialization;
using Belsarel.VI.App.Common.Components.Common;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// データベースの各処理ごとに新規接続してアクセスするクラス
    /// </summary>
    public class PredictionDbFastAccessor : PredictionDbAccessor, IDisposable
    {
        /// <summary>
        /// Created in the constructor and kept until Dispose, rather than opened again for each
        /// call.
        /// </summary>
        private PredictionContext Database;
        private string DatasetName;
        /// <summary>
        /// Every use of the context, including the final SaveChanges, takes this lock, because an
        /// EF Core context must not be used by two threads at once.
        /// </summary>
        private object lockObject = new object();

        public PredictionDbFastAccessor(IProjectPath projectPath, string datasetName)
            : base(projectPath)
        {
            LogManager.Logger.Information($"データベースにアクセスする[{nameof(PredictionDbFastAccessor)}]を作成する。", null);
            lock (this.lockObject)
            {
                this.Database = new PredictionContext(this.ProjectPath.GetDatasetPredictionDirectoryPath(datasetName));
                this.DatasetName = datasetName ??
                    throw new ArgumentNullException(nameof(datasetName));
            }
        }

        /// <summary>
        /// ファイル名からデータベースの検査結果を検索する。
        /// </summary>
        public DatabasePrediction FindPrediction(TaskData taskData, string imageFileName)
        {
            lock (this.lockObject)
            {
                // Passes the shared context and the stored dataset name to the base overload,
                // which does the actual lookup.
                return this.FindPrediction(this.Database, this.DatasetName, taskData, imageFileName);
            }
        }

        /// <summary>
        /// データベースから検査結果を削除する
        /// </summary>
        public override void RemovePrediction(DatabasePrediction prediction)
        {
            // Null is rejected before waiting on the lock, so a bad argument fails at once and
            // never blocks behind another thread.
            if (prediction is null)
            {
                throw new ArgumentNullException(nameof(prediction));
            }

            // The debug messages before and after the lock show how long the call waited for
            // another thread and how long it held the context.
            LogManager.Logger.Debug("データベース接続待ち", null);
            lock (this.lockObject)
            {
                LogManager.Logger.Debug("データベースに接続開始", null);
                this.RemovePrediction(this.Database, prediction);
            }
            LogManager.Logger.Debug("データベースに接続終了", null);
        }

        /// <summary>
        /// データベースに検査結果を保存する
        /// </summary>
        public override void SavePrediction(DatabasePrediction prediction)
        {
            if (prediction is null)
            {
                throw new ArgumentNullException(nameof(prediction));
            }

            LogManager.Logger.Debug("データベース接続待ち", null);

            lock (this.lockObject)
            {
                LogManager.Logger.Debug("データベースに接続開始", null);
                this.SavePrediction(this.Database, prediction);
            }
            LogManager.Logger.Debug("データベースに接続終了", null);
        }

        /// <summary>
        /// Follows the same pattern as RemovePrediction: null check, lock, then a delegated base
        /// call with the shared context.
        /// </summary>
        public override void RemoveImage(DatabaseImage databaseImage)
        {
            if (databaseImage is null)
            {
                throw new ArgumentNullException(nameof(databaseImage));
            }

            LogManager.Logger.Debug("データベース接続待ち", null);
            lock (this.lockObject)
            {
                LogManager.Logger.Debug("データベースに接続開始", null);
                this.RemoveImage(this.Database, databaseImage);
            }
            LogManager.Logger.Debug("データベースに接続終了", null);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only the disposing path touches the context, because from the finalizer it may already
        /// have been collected; disposedValue makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    LogManager.Logger.Information($"データベースのデタッチ開始", null);
                    lock (this.lockObject)
                    {
                        LogManager.Logger.Information($"データベースの保存開始", null);
                        // Flushes any changes the context still tracks, under the lock so that no
                        // save or remove is running at the same moment.
                        this.Database?.SaveChanges();
                        LogManager.Logger.Information($"データベースの保存終了", null);
                    }
                    this.Database?.Dispose();
                    LogManager.Logger.Information($"データベースのデタッチ終了", null);
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Passes false, so the context is neither saved nor disposed here.
        /// </summary>
        ~PredictionDbFastAccessor()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }



}
