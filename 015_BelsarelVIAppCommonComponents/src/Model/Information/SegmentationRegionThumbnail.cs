/*
 * Builds thumbnails of the segmentation regions in a set of task images and shows one of them for
 * the task named by DisplayTaskName. UpdateSegmentationRegionThumbnailTaskImagesAsync cancels any
 * earlier run and crops up to four of the largest annotation blobs per image on a pool thread.
 * Back on the captured context, it merges the crops into per-task entries and reassigns the entry
 * list so the displayed thumbnail refreshes. UpdateDisplayRegionThumbnail picks the entry for the
 * displayed task name and cycles through its thumbnails. The cancellation source field is shared
 * between overlapping runs, and each run releases it only if no newer run has replaced it.
 */
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Model.Information
{
    public class SegmentationRegionThumbnail : BindableBase, IDisposable
    {
        /// <summary>
        /// One entry per task name, holding thumbnails grouped by the key passed to AddThumbnail
        /// and a position used to cycle through them.
        /// </summary>
        private class TaskImageRegionThumbnail
        {
            private string _taskName;

            /// <summary>
            /// Keyed by the thumbnailTaskName argument of AddThumbnail; a later call with the same
            /// key replaces that group.
            /// </summary>
            private IDictionary<string, IList<BitmapSource>> TaskThumbnail
            {
                get;
                set;
            } = new Dictionary<string, IList<BitmapSource>>();

            private int _currentThumbnailIndex;

            public string TaskName
            {
                get => _taskName;
                private set => _taskName = value;
            }

            public int CurrentThumbnailIndex
            {
                get => _currentThumbnailIndex;
                set => _currentThumbnailIndex = value;
            }

            public IList<BitmapSource> Thumbnails
            {
                get
                {
                    // Builds a new flat list on every read by concatenating all groups, so
                    // CurrentThumbnailIndex counts across the combined list.
                    var result = new List<BitmapSource>();
                    if (TaskThumbnail.Any())
                    {
                        foreach (var thumbnails in TaskThumbnail.Values)
                        {
                            result.AddRange(thumbnails);
                        }
                    }

                    return result;
                }
            }

            public TaskImageRegionThumbnail(string taskName)
            {
                TaskName = taskName ?? throw new ArgumentNullException(nameof(taskName));
            }

            public void AddThumbnail(string thumbnailTaskName, IEnumerable<IImage> images)
            {
                // ToList performs every conversion now, before the caller gets a chance to dispose
                // the source images; the update method disposes them in its finally block.
                var bitmaps = images.Select(image => BitmapSourceConverter.ToBitmapSource(image)).ToList();
                AddThumbnail(thumbnailTaskName, bitmaps);
            }

            public void AddThumbnail(string thumbnailTaskName, IList<BitmapSource> images)
            {
                // A null key is ignored and nothing is stored.
                if (thumbnailTaskName == null)
                {
                    return;
                }

                if (TaskThumbnail.ContainsKey(thumbnailTaskName))
                {
                    TaskThumbnail.Remove(thumbnailTaskName);
                }
                TaskThumbnail.Add(thumbnailTaskName, images);
            }
        }

        /// <summary>
        /// Belongs to the most recent update run; a new call cancels the run that owns the current
        /// value.
        /// </summary>
        private CancellationTokenSource _updateSegmentationRegionThumbnailTaskImagesAsyncToken;

        private IList<TaskImageRegionThumbnail> _taskImageRegionThumbnails = new List<TaskImageRegionThumbnail>();

        private IList<TaskImageRegionThumbnail> TaskImageRegionThumbnails
        {
            get => _taskImageRegionThumbnails;
            set
            {
                // Prism's SetProperty raises a change only when the value differs; the display
                // refresh below runs on every assignment regardless.
                SetProperty(ref _taskImageRegionThumbnails, value);
                // バインディングでタスクの再描画を行わないと
                // 上手くいかないのでプロパティの更新で描画を行うように変更する
                UpdateDisplayRegionThumbnail();
            }
        }

        private string _displayTaskName;

        public string DisplayTaskName
        {
            get => _displayTaskName;
            set
            {
                // Changing the displayed task name re-selects the thumbnail from the matching
                // entry.
                SetProperty(ref _displayTaskName, value);
                UpdateDisplayRegionThumbnail();
            }
        }

        private BitmapSource _displayRegionThumbnail;

        public BitmapSource DisplayRegionThumbnail
        {
            get => _displayRegionThumbnail;
            private set => SetProperty(ref _displayRegionThumbnail, value);
        }

        /// <summary>
        /// タスク画像情報を基に切り抜き済み画像情報を考慮して画像切り抜き領域画像を更新します。
        /// </summary>
        /// <param name="taskImageViewModels"></param>
        public async void UpdateSegmentationRegionThumbnailTaskImagesAsync(IReadOnlyList<TaskImageViewModel> taskImageViewModels)
        {
            // Keeps a local reference to the new source so the finally block can tell whether a
            // newer run has since replaced the field.
            _updateSegmentationRegionThumbnailTaskImagesAsyncToken?.Cancel();
            _updateSegmentationRegionThumbnailTaskImagesAsyncToken?.Dispose();
            _updateSegmentationRegionThumbnailTaskImagesAsyncToken = new CancellationTokenSource();
            var tokenSource = _updateSegmentationRegionThumbnailTaskImagesAsyncToken;
            var token = tokenSource.Token;
            // Written only by the background lambda, and read after the await completes. Its
            // images are disposed in finally whether or not the run finishes.
            var croppedTaskImages = new Dictionary<string, IList<IImage>>();

            try
            {
                // A null or empty list ends the run early, but the finally block still cleans up
                // the token source.
                if (taskImageViewModels?.Any() != true)
                {
                    return;
                }

                // The first view model's file name becomes the group key under which this run's
                // thumbnails are stored in every entry.
                var displayTaskName = taskImageViewModels?.Select(data => data.Image.FileName).FirstOrDefault();
                if (displayTaskName == null)
                {
                    return;
                }

                // 切り取り済み画像情報の取得
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // On cancellation the lambda returns normally instead of throwing, so the
                    // check after the await is what stops the run.
                    foreach (var taskImageViewModel in taskImageViewModels)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }

                        var datasetImage = taskImageViewModel.Image;
                        var taskData = datasetImage?.TaskData;
                        // Only images that have task data and a segmentation annotation
                        // contribute, and their crops are grouped by the task data's name.
                        if (taskData != null)
                        {
                            var annotationData = datasetImage?.AnnotationData as SegmentationAnnotationData;
                            if (annotationData is not null)
                            {
                                IImage? annotationImage = null;
                                try
                                {
                                    // The cloned annotation is disposed in the finally block even
                                    // if loading or cropping throws.
                                    annotationImage = annotationData.AnnotationImage?.Clone();
                                    using (var sourceImage = datasetImage!.LoadImage())
                                    {
                                        if (annotationImage != null)
                                        {
                                            var blobs = annotationImage.GetConnectedComponetBlobs(0.5);
                                            if (blobs != null && blobs.Any())
                                            {
                                                if (!croppedTaskImages.ContainsKey(taskData.Name))
                                                {
                                                    croppedTaskImages.Add(taskData.Name, new List<IImage>());
                                                }
                                                var count = 0;
                                                // Blobs are taken largest area first, so the size
                                                // cap below keeps the largest regions.
                                                var orders = blobs.OrderByDescending(data => data.Area);
                                                foreach (var blob in orders)
                                                {
                                                    if (token.IsCancellationRequested)
                                                    {
                                                        return;
                                                    }

                                                    // The crop is a square centred on the blob, with a
                                                    // side twice the blob's larger dimension and at
                                                    // least 40. A 15×8 blob gives a 40×40 square
                                                    // starting 20 pixels left of and above its centre. A
                                                    // 50×30 blob gives a 100×100 square.
                                                    const int minimumWidth = 20;
                                                    var regionSizeMax = Math.Max(blob.Width, blob.Height);
                                                    var regionSize = regionSizeMax < minimumWidth ? minimumWidth : regionSizeMax;
                                                    var cropRegion = new Rectangle((int)(blob.Center.X - regionSize), (int)(blob.Center.Y - regionSize), regionSize * 2, regionSize * 2);
                                                    using (var croppedImage = sourceImage.Crop(cropRegion))
                                                    {
                                                        // Only the 128×128 resized copy is kept; the
                                                        // intermediate crop is disposed when this block
                                                        // ends.
                                                        croppedTaskImages[taskData.Name].Add(croppedImage.CreateResizedImage(128, 128, ResizeMode.Linear));
                                                    }

                                                    // The break fires once count reaches 4, so each
                                                    // image yields at most four crops.
                                                    count++;
                                                    if (count > 3)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    annotationImage?.Dispose();
                                }
                            }
                        }
                    }
                }, token).ConfigureAwait(true);

                if (token.IsCancellationRequested)
                {
                    return;
                }

                // This is the same list instance as the property, so additions here modify the
                // stored list directly.
                var taskImageRegionThumbnails = TaskImageRegionThumbnails;
                if (croppedTaskImages.Any())
                {
                    // 処理対象の切り抜き済み画像情報が存在する場合
                    foreach (var croppedTaskImage in croppedTaskImages)
                    {
                        // Adds an entry for each task that produced crops but has no entry yet.
                        var taskImageRegionThumbnail = taskImageRegionThumbnails.FirstOrDefault(data => data.TaskName == croppedTaskImage.Key);
                        if (taskImageRegionThumbnail == null)
                        {
                            taskImageRegionThumbnail = new TaskImageRegionThumbnail(croppedTaskImage.Key);
                            taskImageRegionThumbnails.Add(taskImageRegionThumbnail);
                        }
                    }
                }

                // Every entry gets a group under the current display key. Entries with no crops
                // this run get an empty list, which replaces any earlier group under that key.
                foreach (var taskImageRegionThumbnail in taskImageRegionThumbnails)
                {
                    var croppedTaskImage = croppedTaskImages.FirstOrDefault(data => data.Key == taskImageRegionThumbnail.TaskName);
                    if (croppedTaskImage.Value?.Any() == true)
                    {
                        // 処理対象の切り抜き済み画像情報が存在する場合
                        taskImageRegionThumbnail.AddThumbnail(displayTaskName, croppedTaskImage.Value);
                    }
                    else
                    {
                        // 切り抜き済み画像情報が空の場合空リストを追加して閉じる
                        taskImageRegionThumbnail.AddThumbnail(displayTaskName, new List<BitmapSource>());
                    }
                }
                // Setting null first makes SetProperty see a change, because reassigning the same
                // reference would not raise a notification. Each assignment also refreshes the
                // display, so the thumbnail briefly becomes null.
                TaskImageRegionThumbnails = null;
                TaskImageRegionThumbnails = taskImageRegionThumbnails;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // A newer run's token source is left to that run.
                if (_updateSegmentationRegionThumbnailTaskImagesAsyncToken == tokenSource)
                {
                    _updateSegmentationRegionThumbnailTaskImagesAsyncToken.Dispose();
                    _updateSegmentationRegionThumbnailTaskImagesAsyncToken = null;
                }

                // The crops have already been converted to BitmapSource in AddThumbnail, so the
                // IImage copies are released here on every path, including cancellation and early
                // return.
                if (croppedTaskImages?.Any() == true)
                {
                    var disposableImages = croppedTaskImages.Values.Where(images => images != null)
                        .SelectMany(images => images);
                    foreach (var image in disposableImages)
                    {
                        image?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="DisplayRegionThumbnail"/>を更新します。
        /// </summary>
        /// <param name="countUpThumbnailIndex"><see cref="DisplayRegionThumbnail"/>を一つ次の領域に更新する場合は<c>true</c>。</param>
        public void UpdateDisplayRegionThumbnail(bool countUpThumbnailIndex = false)
        {
            BitmapSource displayImage = null;
            // Shows nothing when the list is null (as during the reset to null above), when no
            // entry matches the display name, or when the entry has no thumbnails.
            if (TaskImageRegionThumbnails != null)
            {
                var taskImageRegionThumbnail = TaskImageRegionThumbnails.FirstOrDefault(data => data.TaskName == _displayTaskName);
                if (taskImageRegionThumbnail?.Thumbnails is { } roiThumbnails && roiThumbnails.Any())
                {
                    if (countUpThumbnailIndex)
                    {
                        // The index wraps to 0 past the end. With three thumbnails and an index of
                        // 2, counting up gives 3, which resets to 0. A shrunken list also resets
                        // an out-of-range index.
                        taskImageRegionThumbnail.CurrentThumbnailIndex++;
                    }
                    if (taskImageRegionThumbnail.CurrentThumbnailIndex > roiThumbnails.Count - 1)
                    {
                        taskImageRegionThumbnail.CurrentThumbnailIndex = 0;
                    }
                    displayImage = roiThumbnails[taskImageRegionThumbnail.CurrentThumbnailIndex];
                }
            }
            DisplayRegionThumbnail = displayImage;
        }

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// Only the current token source is held here; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _updateSegmentationRegionThumbnailTaskImagesAsyncToken?.Dispose();
                _updateSegmentationRegionThumbnailTaskImagesAsyncToken = null;
            }

            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
