/*
 * Builds a list of cropped region images from prediction task results laid over one source image
 * and exposes it as the PredictionResultRegions collection for a WPF list. Changes to
 * PredictionTaskResults, RegionCropSize or RegionImageSize, and each Revaluated event from a
 * result, call ReloadAsync. ReloadAsync cancels and awaits any running rebuild, then starts
 * ReloadImplAsync with a fresh token. ReloadImplAsync converts OriginalImage once and hands each
 * result to CreateRegionsAsync, which picks colors and hidden names by result type. A rebuild that
 * is not cancelled publishes a new collection and raises PredictionResultRegionsUpdated. Setting
 * SelectedRegion raises PredictionResultRegionSelected and, when SelectedRegionColor is set,
 * highlights the matching list item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.Core.Data;
using Color = System.Windows.Media.Color;
using Size = System.Drawing.Size;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public partial class PredictionResultRegionsViewer : UserControl
    {
        /// <summary>
        /// The change callback is empty, so a new image does not rebuild the regions by itself. It
        /// is read on the next reload and converted there to an IImage.
        /// </summary>
        public static readonly DependencyProperty OriginalImageProperty =
            DependencyProperty.Register(
                nameof(OriginalImage),
                typeof(BitmapSource),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                    }));

        public BitmapSource OriginalImage
        {
            get => (BitmapSource)GetValue(OriginalImageProperty);
            set => SetValue(OriginalImageProperty, value);
        }

        /// <summary>
        /// Names in this collection are matched against TaskName for segmentation, text detection,
        /// shape extraction and script results, and against ClassName for classification regions. A
        /// change does not reload by itself and takes effect on the next rebuild.
        /// </summary>
        public static readonly DependencyProperty HiddenTargetNamesProperty =
            DependencyProperty.Register(
                nameof(HiddenTargetNames),
                typeof(IReadOnlyCollection<string>),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                    }));

        public IReadOnlyCollection<string> HiddenTargetNames
        {
            get => (IReadOnlyCollection<string>)GetValue(HiddenTargetNamesProperty);
            set => SetValue(HiddenTargetNamesProperty, value);
        }

        /// <summary>
        /// Passed unchanged to every region constructor. A change forces a rebuild even though the
        /// task results are the same.
        /// </summary>
        public static readonly DependencyProperty RegionCropSizeProperty =
            DependencyProperty.Register(
                nameof(RegionCropSize),
                typeof(Size?),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (s is PredictionResultRegionsViewer sender)
                        {
                            // Clearing the cached collection makes the Equals check in ReloadAsync
                            // fail, so the same results are rebuilt with the new crop size. When
                            // PredictionTaskResults is null, both values are null after this line
                            // and no rebuild runs.
                            sender.predictionTaskResults = null;
                            sender.ReloadAsync();
                        }
                    }));

        public Size? RegionCropSize
        {
            get => (Size?)GetValue(RegionCropSizeProperty);
            set => SetValue(RegionCropSizeProperty, value);
        }

        /// <summary>
        /// Keys are task names, classification class names or script dictionary keys, depending on
        /// the result type. A change is not applied until the next rebuild.
        /// </summary>
        public static readonly DependencyProperty BoundingBoxColorsProperty =
            DependencyProperty.Register(
                nameof(BoundingBoxColors),
                typeof(IReadOnlyDictionary<string, Color>),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                    }));

        public IReadOnlyDictionary<string, Color> BoundingBoxColors
        {
            get => (IReadOnlyDictionary<string, Color>)GetValue(BoundingBoxColorsProperty);
            set => SetValue(BoundingBoxColorsProperty, value);
        }

        /// <summary>
        /// Each result's Revaluated event is wired to this control while the result is in the
        /// current collection.
        /// </summary>
        public static readonly DependencyProperty PredictionTaskResultsProperty =
            DependencyProperty.Register(
                nameof(PredictionTaskResults),
                typeof(IReadOnlyCollection<IPredictionTaskResult>),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (!(s is PredictionResultRegionsViewer sender)) return;

                        // Unhooking the old results stops them from triggering rebuilds of a list
                        // they no longer belong to. It also stops their events from keeping a
                        // reference to this control.
                        if (e.OldValue is IReadOnlyCollection<IPredictionTaskResult> oldCollection)
                        {
                            foreach (IPredictionTaskResult value in oldCollection)
                            {
                                value.Revaluated -= sender.PredictionTaskResult_Revaluated;
                            }
                        }

                        if (e.NewValue is IReadOnlyCollection<IPredictionTaskResult> newCollection)
                        {
                            foreach (IPredictionTaskResult value in newCollection)
                            {
                                value.Revaluated += sender.PredictionTaskResult_Revaluated;
                            }
                        }

                        // The cache still holds the earlier collection, so ReloadAsync sees a
                        // difference and rebuilds for the new one.
                        sender.ReloadAsync();
                    }));
        
        /// <summary>
        /// A revaluated result changes in place inside the same collection reference. The cache is
        /// cleared so the Equals check does not skip the rebuild.
        /// </summary>
        private void PredictionTaskResult_Revaluated(object sender, EventArgs e)
        {
            predictionTaskResults = null;
            ReloadAsync();
        }

        public IReadOnlyCollection<IPredictionTaskResult> PredictionTaskResults
        {
            get => (IReadOnlyCollection<IPredictionTaskResult>)GetValue(PredictionTaskResultsProperty);
            set => SetValue(PredictionTaskResultsProperty, value);
        }

        public static readonly DependencyProperty IsViewNameProperty =
            DependencyProperty.Register(
                nameof(IsViewName),
                typeof(bool),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    true,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                    }));

        public bool IsViewName
        {
            get => (bool)GetValue(IsViewNameProperty);
            set => SetValue(IsViewNameProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes. Until Orientation is first set to
        /// something other than Vertical, both scroll bar visibilities keep their default of Auto.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                nameof(Orientation),
                typeof(Orientation),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    Orientation.Vertical,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (!(s is PredictionResultRegionsViewer sender)) return;

                        // Only one direction scrolls at a time. Horizontal disables the vertical
                        // bar, and Vertical disables the horizontal bar.
                        switch (sender.Orientation)
                        {
                            case Orientation.Horizontal:
                                sender.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                sender.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                                break;

                            case Orientation.Vertical:
                                sender.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                                sender.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                                break;
                        }
                    }));

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
        
        /// <summary>
        /// The private setters of this property and the vertical one below are used only by the
        /// Orientation callback, so bindings can read these values but not set them.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register(
                nameof(HorizontalScrollBarVisibility),
                typeof(ScrollBarVisibility),
                typeof(PredictionResultRegionsViewer),
                new PropertyMetadata(ScrollBarVisibility.Auto));
        
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            private set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register(
                nameof(VerticalScrollBarVisibility),
                typeof(ScrollBarVisibility),
                typeof(PredictionResultRegionsViewer),
                new PropertyMetadata(ScrollBarVisibility.Auto));
        
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            private set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        /// <summary>
        /// Registered read-only, so only code in this class that holds the key can replace the
        /// collection. Each rebuild replaces the whole collection rather than editing it.
        /// </summary>
        private static readonly DependencyPropertyKey predictionResultRegionsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(PredictionResultRegions),
                typeof(SortableObservableCollection<PredictionResultRegion>),
                typeof(PredictionResultRegionsViewer),
                new PropertyMetadata(null));

        public static readonly DependencyProperty PredictionResultRegionsProperty = predictionResultRegionsPropertyKey.DependencyProperty;

        public SortableObservableCollection<PredictionResultRegion> PredictionResultRegions
        {
            get => (SortableObservableCollection<PredictionResultRegion>)GetValue(PredictionResultRegionsProperty);
            private set => SetValue(predictionResultRegionsPropertyKey, value);
        }

        /// <summary>
        /// Holds the collection the last rebuild was started for. Setting it to null is how
        /// callbacks force a rebuild of the same results.
        /// </summary>
        private IReadOnlyCollection<IPredictionTaskResult> predictionTaskResults;
        /// <summary>
        /// Belongs to the rebuild that is running now. ReloadImplAsync resets it to null when it
        /// reaches its end.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Kept so a new reload can wait for the previous one to finish before starting.
        /// </summary>
        private Task reloadingTask;

        /// <summary>
        /// Being async void, callers cannot await this method, and every call starts its own chain.
        /// The Equals check skips the work when the current results were already loaded, unless a
        /// callback cleared the cache first.
        /// </summary>
        private async void ReloadAsync()
        {
            if (!Equals(PredictionTaskResults, predictionTaskResults))
            {
                predictionTaskResults = PredictionTaskResults;

                // Cancelling first lets the running rebuild stop at its next token check. Awaiting
                // it means two rebuilds never write PredictionResultRegions at the same time.
                tokenSource?.Cancel();
                if (reloadingTask != null && !reloadingTask.IsCompleted)
                {
                    // ConfigureAwait(true) resumes on the dispatcher thread, which the following
                    // dependency property reads and writes need.
                    await reloadingTask.ConfigureAwait(true);
                }

                // The using block disposes this source only after this run's task has completed,
                // cancelled or not.
                using (CancellationTokenSource newSource = new CancellationTokenSource())
                {
                    CancellationToken token = newSource.Token;

                    // A run that returned early on cancellation does not reset tokenSource, so its
                    // source can still be here and is disposed before being replaced.
                    tokenSource?.Dispose();
                    tokenSource = newSource;
                    reloadingTask = ReloadImplAsync(token);

                    await reloadingTask.ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread between awaits. It reads Orientation, ActualWidth, ActualHeight
        /// and the other properties directly, and the token is checked between steps.
        /// </summary>
        private async Task ReloadImplAsync(CancellationToken token)
        {
            var newCollection = new List<PredictionResultRegion>();

            // Clearing the selection first runs the SelectedRegion callback. That callback removes
            // the highlight and raises PredictionResultRegionSelected with null if a region had
            // been selected.
            SelectedRegion = null;

            // In horizontal layout the bar that takes space is the horizontal one, so its height
            // is used. Otherwise the vertical bar's width is used.
            double scrollBarWidth = Orientation == Orientation.Horizontal
                ? SystemParameters.HorizontalScrollBarHeight
                : SystemParameters.VerticalScrollBarWidth;
            // With a null RegionImageSize, the lifted comparison with 1 is false and the null test
            // takes over. Either way, sizes below 1 fall back to the control's smaller side minus
            // two scroll bar widths. For example, a 300 x 200 control with a 17 px bar gives 200 -
            // 34 = 166. Before layout the control's size is 0, so a size that is not positive
            // keeps the one in use (50 at first).
            double regionImageSize = RegionImageSize < 1 || RegionImageSize == null
                ? Math.Min(ActualHeight, ActualWidth) - scrollBarWidth * 2
                : (double)RegionImageSize;
            // A size that is not positive leaves ActualRegionImageSize unchanged.
            if (regionImageSize > 0)
            {
                ActualRegionImageSize = regionImageSize;
            }

            // With no image or no results, the loop is skipped and an empty collection is still
            // published below. This clears any regions left from earlier.
            if (OriginalImage != null && PredictionTaskResults?.Any() == true)
            {
                // The image is converted once and shared by every region. Each region's image is
                // awaited inside this block, before the conversion is disposed.
                using (IImage image = BitmapSourceConverter.ToIImage(OriginalImage))
                {
                    // Read once, so every region in this rebuild uses the same crop size even if
                    // the property changes while awaits are pending.
                    Size? regionCropSize = RegionCropSize;

                    foreach (IPredictionTaskResult taskResult in PredictionTaskResults)
                    {
                        // Returning here skips the publish step and the tokenSource reset at the
                        // end. The earlier collection stays visible until the newer rebuild
                        // publishes.
                        if (token.IsCancellationRequested) return;

                        newCollection.AddRange(
                            await CreateRegionsAsync(
                                taskResult, image, regionCropSize, token).ConfigureAwait(true));
                    }
                }
            }

            // A rebuild cancelled after its last check still completes its loop, but its regions
            // are dropped here and the newer run publishes instead.
            if (!token.IsCancellationRequested)
            {
                PredictionResultRegions = new SortableObservableCollection<PredictionResultRegion>(newCollection);
                // Handlers receive the same collection instance that was just set on the property.
                PredictionResultRegionsUpdated?.Invoke(this, new PredictionResultRegionsUpdatedEventArgs(PredictionResultRegions));
            }

            // Marks that no rebuild is running. ReloadAsync then has nothing to cancel on its next
            // call.
            tokenSource = null;
        }

        /// <summary>
        /// Returns the regions for one result by pattern-matching its type. A result of any other
        /// type yields an empty list. Each region's image is prepared before the region is added,
        /// and on cancellation the segmentation, classification and text loops stop early and
        /// return what they built.
        /// </summary>
        private async Task<List<PredictionResultRegion>> CreateRegionsAsync(
            IPredictionTaskResult taskResult, IImage image, Size? regionCropSize, CancellationToken token)
        {
            var regions = new List<PredictionResultRegion>();

            switch (taskResult)
            {
                case ISegmentationTaskResult segmentationTaskResult:
                // The whole task is skipped when its name is hidden or it has no blobs. A null
                // HiddenTargetNames hides nothing.
                if (!(HiddenTargetNames?.Contains(segmentationTaskResult.TaskName) ?? false) &&
                    segmentationTaskResult.Blobs?.Any() == true)
                {
                    List<Color> boundingBoxColorsList =
                        BoundingBoxColors?.Values.ToList() ??
                        new List<Color>();
                    // A null BoundingBoxColors makes the whole chain null, so ?? picks a default
                    // color. A dictionary without the key makes FirstOrDefault return an empty
                    // pair, so Value is default(Color) with all channels zero and ?? does not
                    // apply. For example, with colors for "A" only and a task named "B", the check
                    // below replaces that zero color.
                    Color bbColor =
                        BoundingBoxColors?.FirstOrDefault(data => data.Key == segmentationTaskResult.TaskName).Value ??
                        DefaultColors.GetDefaultColor(boundingBoxColorsList);
                    // This also replaces a color configured as all-zero, so such a color is never
                    // used for a box.
                    if (bbColor == default)
                    {
                        bbColor = DefaultColors.GetDefaultColor(boundingBoxColorsList);
                    }

                    foreach (IBlob blob in segmentationTaskResult.Blobs)
                    {
                        // Breaking leaves a partial list. The caller's token check drops it.
                        if (token.IsCancellationRequested) break;

                        SegmentationPredictionResultRegion item =
                            new SegmentationPredictionResultRegion(segmentationTaskResult, blob, image, regionCropSize, bbColor);
                        await item.PrepareRegionImageAsync().ConfigureAwait(true);
                        regions.Add(item);
                    }
                }
                break;

                case IClassificationTaskResult classificationTaskResult:
                // Unlike the other types, the task name is not checked here. Hiding works per
                // class name inside the loop below.
                if (classificationTaskResult.Regions?.Any() == true)
                {
                    // Collects distinct class names in first-seen order. For example, regions with
                    // classes [OK, NG, OK] give [OK, NG], so colors are assigned in that order.
                    List<string> classNames = new List<string>();
                    foreach (IClassificationRegionResult region in classificationTaskResult.Regions)
                    {
                        if (!classNames.Contains(region.ClassName))
                        {
                            classNames.Add(region.ClassName);
                        }
                    }

                    var boundingBoxColorsDic = new Dictionary<string, Color>();
                    List<Color> boundingBoxColors =
                        BoundingBoxColors?.Values.ToList() ??
                        new List<Color>();
                    // Each chosen color is appended to boundingBoxColors, so the next call to
                    // DefaultColors.GetDefaultColor receives the colors already picked for earlier
                    // classes. Colors are assigned to hidden classes too, so a class keeps the
                    // same color whichever classes are hidden.
                    foreach (string className in classNames)
                    {
                        Color boundingBoxColor =
                            BoundingBoxColors?.FirstOrDefault(data => data.Key == className).Value ??
                            DefaultColors.GetDefaultColor(boundingBoxColors);
                        if (boundingBoxColor == default)
                        {
                            boundingBoxColor = DefaultColors.GetDefaultColor(boundingBoxColors);
                        }
                        // The names are distinct, so Add never meets a duplicate key.
                        boundingBoxColorsDic.Add(className, boundingBoxColor);
                        boundingBoxColors.Add(boundingBoxColor);
                    }

                    foreach (IClassificationRegionResult region in classificationTaskResult.Regions)
                    {
                        if (token.IsCancellationRequested) break;
                        // Hidden classes are skipped one region at a time, while other classes of
                        // the same task are still shown.
                        if (HiddenTargetNames?.Contains(region.ClassName) ?? false) continue;

                        // Every region's class was added to the dictionary above, so this lookup
                        // always finds an entry.
                        Color bbColor = boundingBoxColorsDic.FirstOrDefault(
                            data => data.Key == region.ClassName).Value;
                        ClassificationPredictionResultRegion item =
                            new ClassificationPredictionResultRegion(
                                classificationTaskResult, region, image, regionCropSize, bbColor);
                        await item.PrepareRegionImageAsync().ConfigureAwait(true);
                        regions.Add(item);
                    }
                }
                break;

                case ITextDetectionTaskResult textDetectionTaskResult:
                // One color serves the whole text detection task, chosen by task name just as for
                // segmentation.
                if (!(HiddenTargetNames?.Contains(textDetectionTaskResult.TaskName) ?? false) &&
                    textDetectionTaskResult.Regions?.Any() == true)
                {
                    List<Color> boundingBoxColors =
                        BoundingBoxColors?.Values.ToList() ??
                        new List<Color>();
                    Color boundingBoxColor =
                        BoundingBoxColors?.FirstOrDefault(data => data.Key == textDetectionTaskResult.TaskName).Value ??
                        DefaultColors.GetDefaultColor(boundingBoxColors);
                    if (boundingBoxColor == default)
                    {
                        boundingBoxColor = DefaultColors.GetDefaultColor(boundingBoxColors);
                    }

                    foreach (ITextDetectionRegionResult region in textDetectionTaskResult.Regions)
                    {
                        // A region is created for each item within each detected text region, not
                        // for the text region as a whole.
                        foreach (ITextDetectionRegionItemResult characters in region.Items)
                        {
                            // Returning here leaves the partial list, and ReloadImplAsync's token
                            // check drops it.
                            if (token.IsCancellationRequested) return regions;

                            TextDetectionPredictionResultRegion item =
                                new TextDetectionPredictionResultRegion(
                                    textDetectionTaskResult, characters, image, regionCropSize, boundingBoxColor);
                            await item.PrepareRegionImageAsync().ConfigureAwait(true);
                            regions.Add(item);
                        }
                    }
                }
                break;

                case IShapeExtractionTaskResult shapeExtractionTaskResult:
                if (!(HiddenTargetNames?.Contains(shapeExtractionTaskResult.TaskName) ?? false) &&
                    shapeExtractionTaskResult.Blobs?.Any() == true)
                {
                    List<Color> boundingBoxColors =
                        BoundingBoxColors?.Values.ToList() ??
                        new List<Color>();
                    Color boundingBoxColor =
                        BoundingBoxColors?.FirstOrDefault(data => data.Key == shapeExtractionTaskResult.TaskName).Value ??
                        DefaultColors.GetDefaultColor(boundingBoxColors);
                    if (boundingBoxColor == default)
                    {
                        boundingBoxColor = DefaultColors.GetDefaultColor(boundingBoxColors);
                    }

                    // This loop has no token check, so every blob of the task is prepared even
                    // after a cancel. The caller then discards the result.
                    foreach (IBlob blob in shapeExtractionTaskResult.Blobs)
                    {
                        ShapeExtractionPredictionResultRegion item =
                            new ShapeExtractionPredictionResultRegion(
                                shapeExtractionTaskResult, blob, image, regionCropSize, boundingBoxColor);
                        await item.PrepareRegionImageAsync().ConfigureAwait(true);
                        regions.Add(item);
                    }
                }
                break;

                case IScriptTaskResult scriptTaskResult:
                // Script results are filtered by task name first, then each dictionary entry is
                // filtered by key against ScriptHiddenNames.
                if (!(HiddenTargetNames?.Contains(scriptTaskResult.TaskName) ?? false))
                {
                    // One list is shared by the blob, point pair and line pair dictionaries. A
                    // key's color is appended after it is chosen, so later keys in all three see
                    // earlier picks.
                    List<Color> boundingBoxColors =
                        BoundingBoxColors?.Values.ToList() ??
                        new List<Color>();

                    if (scriptTaskResult.BlobsDictionary?.Any() == true)
                    {
                        foreach (var item in scriptTaskResult.BlobsDictionary)
                        {
                            // A null ScriptHiddenNames hides nothing. The same test guards the
                            // point pair and line pair entries below.
                            if (ScriptHiddenNames?.Contains(item.Key) == true) continue;

                            Color boundingBoxColor =
                                BoundingBoxColors?.FirstOrDefault(data => data.Key == item.Key).Value ??
                                DefaultColors.GetDefaultColor(boundingBoxColors);
                            if (boundingBoxColor == default)
                            {
                                boundingBoxColor = DefaultColors.GetDefaultColor(boundingBoxColors);
                            }
                            boundingBoxColors.Add(boundingBoxColor);

                            foreach (IBlob blob in item.Value)
                            {
                                ScriptPredictionResultRegion result =
                                    new ScriptPredictionResultRegion(
                                        scriptTaskResult, blob, image, regionCropSize, boundingBoxColor, item.Key);
                                // Only results whose IsContain() returns true are prepared and
                                // kept. Others are dropped without preparing their image.
                                if (result.IsContain())
                                {
                                    await result.PrepareRegionImageAsync().ConfigureAwait(true);
                                    regions.Add(result);
                                }
                            }
                        }
                    }

                    // Point pairs follow the same per-key color and filtering steps as blobs, with
                    // one region per pair.
                    if (scriptTaskResult.PointPairsDictionary?.Any() == true)
                    {
                        foreach (var item in scriptTaskResult.PointPairsDictionary)
                        {
                            if (ScriptHiddenNames?.Contains(item.Key) == true) continue;

                            Color boundingBoxColor =
                                BoundingBoxColors?.FirstOrDefault(data => data.Key == item.Key).Value ??
                                DefaultColors.GetDefaultColor(boundingBoxColors);
                            if (boundingBoxColor == default)
                            {
                                boundingBoxColor = DefaultColors.GetDefaultColor(boundingBoxColors);
                            }
                            boundingBoxColors.Add(boundingBoxColor);

                            foreach (IPointPair pair in item.Value)
                            {
                                ScriptPredictionResultRegion result =
                                    new ScriptPredictionResultRegion(
                                        scriptTaskResult, pair, image, regionCropSize, boundingBoxColor, item.Key);
                                if (result.IsContain())
                                {
                                    await result.PrepareRegionImageAsync().ConfigureAwait(true);
                                    regions.Add(result);
                                }
                            }
                        }
                    }

                    // Line pairs follow the same steps again. A key already colored in an earlier
                    // dictionary is looked up afresh, not reused from there.
                    if (scriptTaskResult.LinePairsDictionary?.Any() == true)
                    {
                        foreach (var item in scriptTaskResult.LinePairsDictionary)
                        {
                            if (ScriptHiddenNames?.Contains(item.Key) == true) continue;

                            Color boundingBoxColor =
                                BoundingBoxColors?.FirstOrDefault(data => data.Key == item.Key).Value ??
                                DefaultColors.GetDefaultColor(boundingBoxColors);
                            if (boundingBoxColor == default)
                            {
                                boundingBoxColor = DefaultColors.GetDefaultColor(boundingBoxColors);
                            }
                            boundingBoxColors.Add(boundingBoxColor);

                            foreach (ILinePair pair in item.Value)
                            {
                                ScriptPredictionResultRegion result =
                                    new ScriptPredictionResultRegion(
                                        scriptTaskResult, pair, image, regionCropSize, boundingBoxColor, item.Key);
                                if (result.IsContain())
                                {
                                    await result.PrepareRegionImageAsync().ConfigureAwait(true);
                                    regions.Add(result);
                                }
                            }
                        }
                    }
                }
                break;
            }

            return regions;
        }

        /// <summary>
        /// Null or values below 1 mean the size is derived from the control, as ReloadImplAsync
        /// computes. A change clears the cache so the current results are rebuilt at the new size.
        /// </summary>
        public static readonly DependencyProperty RegionImageSizeProperty =
            DependencyProperty.Register(
                nameof(RegionImageSize),
                typeof(double?),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (s is PredictionResultRegionsViewer sender)
                        {
                            sender.predictionTaskResults = null;
                            sender.ReloadAsync();
                        }
                    }));

        public double? RegionImageSize
        {
            get => (double?)GetValue(RegionImageSizeProperty);
            set => SetValue(RegionImageSizeProperty, value);
        }

        /// <summary>
        /// Holds the size actually used for region images. It starts at 50 and is set on each
        /// reload, from RegionImageSize or the control's measured size, when that size is positive.
        /// </summary>
        public static readonly DependencyProperty ActualRegionImageSizeProperty =
            DependencyProperty.Register(
                nameof(ActualRegionImageSize),
                typeof(double),
                typeof(PredictionResultRegionsViewer),
                new PropertyMetadata(50.0));

        public double ActualRegionImageSize
        {
            get => (double)GetValue(ActualRegionImageSizeProperty);
            private set => SetValue(ActualRegionImageSizeProperty, value);
        }

        /// <summary>
        /// Binds two-way by default, so a list selection bound to this property updates it without
        /// an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty SelectedRegionProperty =
            DependencyProperty.Register(
                nameof(SelectedRegion),
                typeof(PredictionResultRegion),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (!(s is PredictionResultRegionsViewer sender)) return;

                        // With no highlight color, no item is recolored, though the selection
                        // event below still fires.
                        if (sender.SelectedRegionColor != null)
                        {
                            sender.DeselectAndSelectItemAsync(e.NewValue, e.OldValue);
                        }

                        // Reference comparison of the boxed values. It raises the event with the
                        // property's current value, which is null when ReloadImplAsync clears the
                        // selection.
                        if (e.NewValue != e.OldValue)
                        {
                            sender.PredictionResultRegionSelected?.Invoke(
                                sender, new PredictionResultRegionSelectedEventArgs(sender.SelectedRegion));
                        }
                    }));

        public PredictionResultRegion SelectedRegion
        {
            get => (PredictionResultRegion)GetValue(SelectedRegionProperty);
            set => SetValue(SelectedRegionProperty, value);
        }

        /// <summary>
        /// Null turns off item highlighting. Changing it does not recolor the current selection;
        /// the new color applies at the next selection change.
        /// </summary>
        public static readonly DependencyProperty SelectedRegionColorProperty =
            DependencyProperty.Register(
                nameof(SelectedRegionColor),
                typeof(Color?),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                    }));

        public Color? SelectedRegionColor
        {
            get => (Color?)GetValue(SelectedRegionColorProperty);
            set => SetValue(SelectedRegionColorProperty, value);
        }

        /// <summary>
        /// Fraction of the name area given to the upper part. The callback converts it into the two
        /// star lengths.
        /// </summary>
        public static readonly DependencyProperty NameHeightRateProperty =
            DependencyProperty.Register(
                nameof(NameHeightRate),
                typeof(double),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    0.3,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                        if (!(s is PredictionResultRegionsViewer sender)) return;

                        double rate = sender.NameHeightRate;
                        // Clamped to 0..1 so neither star length is negative. For example, 0.3
                        // gives 0.3* and 0.7*, and 1.5 is clamped to 1, giving 1* and 0*.
                        if (rate < 0) rate = 0;
                        else if (rate > 1) rate = 1;

                        sender.NameUpperPartGridLength = new GridLength(rate, GridUnitType.Star);
                        sender.NameUnderPartGridLength = new GridLength(1 - rate, GridUnitType.Star);
                    }));

        public double NameHeightRate
        {
            get => (double)GetValue(NameHeightRateProperty);
            set => SetValue(NameHeightRateProperty, value);
        }

        /// <summary>
        /// Defaults of 0.3* and 0.7* match NameHeightRate's default of 0.3, because the rate
        /// callback runs only after a change.
        /// </summary>
        public static readonly DependencyProperty NameUpperPartGridLengthProperty =
            DependencyProperty.Register(
                nameof(NameUpperPartGridLength),
                typeof(GridLength),
                typeof(PredictionResultRegionsViewer),
                new PropertyMetadata(new GridLength(0.3, GridUnitType.Star)));

        public GridLength NameUpperPartGridLength
        {
            get => (GridLength)GetValue(NameUpperPartGridLengthProperty);
            private set => SetValue(NameUpperPartGridLengthProperty, value);
        }

        public static readonly DependencyProperty NameUnderPartGridLengthProperty =
            DependencyProperty.Register(
                nameof(NameUnderPartGridLength),
                typeof(GridLength),
                typeof(PredictionResultRegionsViewer),
                new PropertyMetadata(new GridLength(0.7, GridUnitType.Star)));

        public GridLength NameUnderPartGridLength
        {
            get => (GridLength)GetValue(NameUnderPartGridLengthProperty);
            private set => SetValue(NameUnderPartGridLengthProperty, value);
        }

        /// <summary>
        /// Work is queued with Task.Run so the pause below does not block the UI thread, and every
        /// visual change is marshalled back through Dispatcher.Invoke. As async void it is not
        /// awaited, so a quick second selection can run alongside this one.
        /// </summary>
        private async void DeselectAndSelectItemAsync(object newValue, object oldValue)
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    // Scrolling first lets a virtualized list create a container for the new item,
                    // so ContainerFromItem can find it afterwards.
                    RegionListView.ScrollIntoView(newValue);
                }));
                // The pause runs off the UI thread and gives the dispatcher time to lay out the
                // scrolled item. A container not yet created comes back as null, and no highlight
                // is drawn.
                System.Threading.Thread.Sleep(50);
                Dispatcher.Invoke((Action)(() =>
                {
                    // An old item without a container, such as null or an item scrolled out and
                    // not realized, is skipped. Only the first Border found in its tree is
                    // cleared.
                    DependencyObject oldD = RegionListView.ItemContainerGenerator.ContainerFromItem(oldValue);
                    if (oldD != null)
                    {
                        Border old = FindVisualChild<Border>(oldD);
                        if (old != null)
                        {
                            old.Background = null;
                            old.BorderBrush = null;
                        }
                    }
                    
                    DependencyObject newD = RegionListView.ItemContainerGenerator.ContainerFromItem(newValue);
                    // A null new value, or an item without a container, leaves nothing
                    // highlighted.
                    if (newD == null) return;

                    Border border = FindVisualChild<Border>(newD);
                    if (border == null) return;

                    // Read again on the UI thread, because the color may have been cleared since
                    // the callback checked it.
                    Color? value = SelectedRegionColor;
                    Color color;
                    if (value == null)
                    {
                        return;
                    }
                    else
                    {
                        color = value.Value;
                    }

                    // Every channel, alpha included, is halved and truncated. For example, (A 255,
                    // R 200, G 100, B 0) becomes (127, 100, 50, 0), a dimmer half-transparent fill
                    // behind a full-color border.
                    border.Background = new SolidColorBrush(
                        Color.FromArgb((byte)(color.A * 0.5), (byte)(color.R * 0.5), (byte)(color.G * 0.5), (byte)(color.B * 0.5)));
                    border.BorderBrush = new SolidColorBrush(color);
                }));
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Depth-first search in child order, returning the first descendant of type T1 and never
        /// depObj itself. It returns null for a null depObj or when no match exists.
        /// </summary>
        private static T1 FindVisualChild<T1>(DependencyObject depObj) where T1 : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // A child is tested itself before its subtree, so the first match in preorder
                    // wins over deeper ones.
                    var result = (child as T1) ?? FindVisualChild<T1>(child);
                    if (result != null) return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Keys of the script result dictionaries to leave out. Like HiddenTargetNames, a change is
        /// applied only on the next rebuild.
        /// </summary>
        public static readonly DependencyProperty ScriptHiddenNamesProperty =
            DependencyProperty.Register(
                nameof(ScriptHiddenNames),
                typeof(IReadOnlyCollection<string>),
                typeof(PredictionResultRegionsViewer),
                new FrameworkPropertyMetadata(
                    null,
                    (DependencyObject s, DependencyPropertyChangedEventArgs e) =>
                    {
                    }));

        public IReadOnlyCollection<string> ScriptHiddenNames
        {
            get => (IReadOnlyCollection<string>)GetValue(ScriptHiddenNamesProperty);
            set => SetValue(ScriptHiddenNamesProperty, value);
        }

        public PredictionResultRegionsViewer()
        {
            // Builds the tree defined in markup, including RegionListView, which the selection
            // highlighting looks up.
            InitializeComponent();
        }
        
        /// <summary>
        /// Raised after each rebuild that is not cancelled, including ones that publish an empty
        /// collection. PredictionResultRegionSelected is raised from the SelectedRegion callback.
        /// </summary>
        public event EventHandler<PredictionResultRegionsUpdatedEventArgs> PredictionResultRegionsUpdated;
        public event EventHandler<PredictionResultRegionSelectedEventArgs> PredictionResultRegionSelected;
    }
}
