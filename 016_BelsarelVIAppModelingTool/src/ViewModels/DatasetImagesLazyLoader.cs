/*
 * Loads annotation, prediction and ROI data for a list of images in the background after a delay,
 * one image at a time. A newer request or Cancel stops the running pass, and each request is
 * chained after the previous task with its own token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    public static class DatasetImagesLazyLoader
    {
        private static Task _task;

        private static CancellationTokenSource _cancelToken;

        public static async void LoadAsync(IReadOnlyList<DatasetImageAdapter> images, int delayTime  = 3000)
        {
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            // The previous load is cancelled first, and the new one runs after it ends, so two
            // loops never run together.
            Cancel();

            var previous = _task ?? Task.CompletedTask;

            _cancelToken = new CancellationTokenSource();
            var token = _cancelToken.Token;

            // LazyCancellation keeps a cancelled continuation from completing before the previous
            // task ends, so passes stay ordered; the token is also checked before each image.
            _task = previous.ContinueWith(_ =>
            {
                Thread.Sleep(delayTime);

                foreach (var image in images)
                {
                    if (token.IsCancellationRequested)
                    {
                        LogManager.Logger.Debug("ROI 画像ロードキャンセル。");
                        return;
                    }
                    image.LoadDatabaseAnnotation();
                    image.LoadDatabasePrediction();
                    image.LoadROIs();

                    // タスクをスレッドプールに返す
                    Thread.Sleep(1);
                }
            }, token, TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
        }

        public static void Cancel()
        {
            var task = _task;

            if (task == null)
            {
                return;
            }

            if (_task.IsCompleted)
            {
                return;
            }

            // Only an unfinished task is cancelled; the source is then disposed and cleared.
            _cancelToken?.Cancel();
            _cancelToken?.Dispose();
            _cancelToken = null;
        }
    }
}
