/*
 * Segmentation task result that holds one output per region and merges their per-class score maps
 * into whole-image maps of Width by Height. MergedOutputs runs MergeRegionOutputs on first access
 * and caches the list, so regions added afterwards are not reflected. The merge builds one zeroed
 * canvas per class from the first region and pastes each region's score map into it in parallel
 * under a lock. It then smooths the areas where pasted regions overlapped and encodes every canvas
 * to PNG bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(SegmentationRegionOutput))]
    public class SegmentationTaskOutput : TaskOutput, ISegmentationTaskOutput
    {
        [DataMember(Name = "regions")]
        private List<ISegmentationRegionOutput> _Regions = new List<ISegmentationRegionOutput>();
        [DataMember(Name = "width")]
        public int Width { get; set; }
        [DataMember(Name = "height")]
        public int Height { get; set; }

        public IList<ISegmentationRegionOutput> Regions { get => _Regions; }
        
        private IReadOnlyList<ISegmentationClassOutput> InnerMergedOutputs;
        /// <summary>
        /// The cache is a plain field with no data member, so it is not serialized and is rebuilt
        /// on first access after deserialization.
        /// </summary>
        public IReadOnlyList<ISegmentationClassOutput> MergedOutputs => this.InnerMergedOutputs ?? (this.InnerMergedOutputs = this.MergeRegionOutputs());

        public SegmentationTaskOutput()
        {
            this.TaskType = TaskType.Segmentation;
        }
        /// <summary>
        /// ROI를 사용하여 Region Output을 합성한다.
        /// </summary>
        /// <returns>클래스별 합성된 ROI 목록</returns>
        public List<ISegmentationClassOutput> MergeRegionOutputs()
        {
            LogManager.Logger.Debug("ROI Output 합성 시작", null);

            // The canvases are declared outside the try so the finally block can dispose every
            // one, including on failure.
            var mergedScoreMaps = new Dictionary<string, IImage>();

            try
            {
                var overlappingRects = new Dictionary<string, List<Rectangle>>();

                // Only the first region decides which classes get a canvas. Every other region
                // must use the same class names, or the dictionary lookup below throws.
                var sampleRegion = this.Regions.FirstOrDefault();

                // With no regions the result is an empty list.
                if (null == sampleRegion)
                    return new List<ISegmentationClassOutput>();

                foreach (var @class in sampleRegion.Classes)
                {
                    if (mergedScoreMaps.ContainsKey(@class.ClassName) == false)
                        mergedScoreMaps.Add(@class.ClassName, OpenCvImage.CreateZeroedImage(new Size(this.Width, this.Height), 1));

                    if (overlappingRects.ContainsKey(@class.ClassName) == false)
                        overlappingRects.Add(@class.ClassName, new List<Rectangle>());
                }
                
                // Each region's score map is decoded in parallel. Only the paste is locked,
                // because all regions write into the same shared canvases and overlap lists.
                Parallel.ForEach(this.Regions, region =>
                {
                    foreach (var @class in region.Classes)
                    {
                        using (var scoreMap = new OpenCvImage(@class.ScoreMap.ImageBytes.ToArray()))
                        {
                            lock (mergedScoreMaps)
                            {
                                List<Rectangle> intersectionRects;

                                // An unrotated ROI is pasted straight at its rectangle. A rotated
                                // one is first rotated, then pasted at the rectangle
                                // GetRotatedRectangle returns.
                                if (region.ROI.Angle == 0d)
                                {
                                    intersectionRects = ImagePredictor.MergeSplitScoremaps(
                                        mergedScoreMaps[@class.ClassName], scoreMap, region.ROI.Rect);
                                }
                                else
                                {
                                    using (var rotatedSplitScoremap = scoreMap.CreateRotatedImage(region.ROI))
                                    {
                                        var rect = region.ROI.GetRotatedRectangle();

                                        intersectionRects = ImagePredictor.MergeSplitScoremaps(
                                            mergedScoreMaps[@class.ClassName], rotatedSplitScoremap, rect);
                                    }
                                }

                                // The rectangles returned by the merge are kept per class as the
                                // overlap areas to smooth later.
                                if (intersectionRects.Any())
                                    overlappingRects[@class.ClassName].AddRange(intersectionRects);
                            }
                        }
                    }
                });
                
                var mergedClassOutputs = new List<ISegmentationClassOutput>();

                foreach (var scoreMapPair in mergedScoreMaps)
                {
                    // A class with no overlaps skips both smoothing and blurring, so a
                    // single-region result keeps its pasted values unchanged.
                    if (overlappingRects.ContainsKey(scoreMapPair.Key) && overlappingRects[scoreMapPair.Key].Any())
                    {
                        ImagePredictor.SmoothScoremap(scoreMapPair.Value, overlappingRects[scoreMapPair.Key]);

                        // The whole-map blur follows SmoothScoremap, so it acts on the already
                        // smoothed seams.
                        scoreMapPair.Value.GaussianFilter(5, 1d);
                    }

                    // The canvas is encoded to PNG here, before the finally block disposes it, so
                    // the output holds its own bytes.
                    mergedClassOutputs.Add(new SegmentationClassOutput()
                    {
                        ClassName = scoreMapPair.Key,
                        ScoreMap = new ScoreMap(scoreMapPair.Value.ToBytes(".png"))
                    });
                }

                return mergedClassOutputs;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("ROI Output을 합성하는 도중 예기치 못한 오류가 발생했습니다.", ex);

                // The bare throw keeps the original stack trace after the error is logged.
                throw;
            }
            finally
            {
                foreach (var scoreMap in mergedScoreMaps.Values)
                    scoreMap.Dispose();

                LogManager.Logger.Debug("ROI Output 합성 종료", null);
            }
        }
    }
}
