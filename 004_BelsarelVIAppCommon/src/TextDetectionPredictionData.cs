using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// A class managing settings and results for text detection.
    /// </summary>
    public class TextDetectionPredictionData : PredictionData
    {
        private IEnumerable<BoundingBox> _TargetROIs;

        /// <summary>
        /// Gets the prediction results of text detection.
        /// </summary>
        public IReadOnlyList<TextDetectionRegionPredictionData> Regions { get; private set; }

        /// <summary>
        /// Hash of the preprocessed image at the time of saving.
        /// </summary>
        public string PreprocessedImageHash { get; private set; }

        /// <summary>
        /// Hash of masked image at the time of saving.
        /// </summary>
        public string MaskImageHash { get; private set; }

        /// <summary>
        /// JSON of TaskData at the time of saving.
        /// </summary>
        public string TaskSettingsJson { get; private set; }

        /// <summary>
        /// JSON of Task results at the time of saving.
        /// </summary>
        public string ResultJson { get; private set; }

        /// <summary>
        /// JSON of region of interest at the time of saving.
        /// </summary>
        public string TargetROIsJson { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextDetectionPredictionData" /> class.
        /// </summary>
        public TextDetectionPredictionData()
        {
            // The other constructors chain here, so every instance has the TextDetection type.
            this.PredictionType = TaskType.TextDetection;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextDetectionPredictionData" /> class.
        /// </summary>
        public TextDetectionPredictionData(string imageHash, string maskImageHash, string taskSettingsJson, string resultJson, string targetROIsJson)
            : this()
        {
            // An empty string is rejected as well as null.
            if (string.IsNullOrEmpty(resultJson))
            {
                throw new ArgumentNullException(nameof(resultJson));
            }

            this.PreprocessedImageHash = imageHash;
            this.MaskImageHash = maskImageHash;
            this.TaskSettingsJson = taskSettingsJson;
            this.ResultJson = resultJson;
            this.TargetROIsJson = targetROIsJson;

            // If parsing yields null, UpdatePredictionResults throws ArgumentNullException.
            var taskOutput = JsonSerializer.FromJsonString<Core.Prediction.Image.Output.TextDetectionTaskOutput>(resultJson);

            this.UpdatePredictionResults(taskOutput);

            // Without ROI JSON, _TargetROIs stays null and NeedsReprediction always returns true.
            if (!string.IsNullOrEmpty(this.TargetROIsJson))
            {
                this._TargetROIs = JsonSerializer.FromJsonString<IEnumerable<BoundingBox>>(this.TargetROIsJson);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextDetectionPredictionData" /> class with prediction results and task data.
        /// </summary>
        public TextDetectionPredictionData(ITextDetectionTaskOutput taskOutput, TaskData taskData, IEnumerable<IBoundingBox> targetROIs)
            : this()
        {
            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            if (targetROIs == null)
            {
                throw new ArgumentNullException(nameof(targetROIs));
            }

            this.UpdatePredictionResults(taskOutput);

            // Compared as a plain string in NeedsReprediction, so any change in the serialized
            // form of TaskData counts as a settings change.
            this.TaskSettingsJson = JsonSerializer.ToJsonString(taskData);
            this.ResultJson = JsonSerializer.ToJsonString(taskOutput, new List<Type>() { typeof(TextDetectionTaskOutput) });

            // Copied into a list: the serializer cannot write a deferred Select, and later changes
            // to the caller's sequence do not reach _TargetROIs.
            var targetROIs2 = targetROIs.Select(targetROI => new BoundingBox
            {
                Angle = targetROI.Angle,
                Rect = new System.Drawing.Rectangle(targetROI.X, targetROI.Y, targetROI.Width, targetROI.Height)
            }).ToList();

            this._TargetROIs = targetROIs2;
            this.TargetROIsJson = JsonSerializer.ToJsonString(targetROIs2);
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public void UpdatePreprocessedImageHash(IImage image, IImage maskImage)
        {
            // A null image leaves a null hash, which makes NeedsReprediction return true.
            this.PreprocessedImageHash = image?.GetSha256();
            this.MaskImageHash = maskImage?.GetSha256();
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public bool NeedsReprediction(IImage preprocessedImage, IImage maskImage, TaskData taskData, IReadOnlyList<IBoundingBox> targetROIs)
        {
            if (preprocessedImage == null)
            {
                throw new ArgumentNullException(nameof(preprocessedImage));
            }

            if (taskData == null)
            {
                throw new ArgumentNullException(nameof(taskData));
            }

            if (targetROIs == null)
            {
                throw new ArgumentNullException(nameof(targetROIs));
            }

            // With no stored hash, the result cannot be matched to an image and is always
            // recomputed.
            if (string.IsNullOrEmpty(this.PreprocessedImageHash))
            {
                return true;
            }

            if (this.PreprocessedImageHash != preprocessedImage.GetSha256())
            {
                return true;
            }

            // Null on both sides counts as equal. Adding or removing a mask forces reprediction.
            if (this.MaskImageHash != maskImage?.GetSha256())
            {
                return true;
            }

            if (string.IsNullOrEmpty(this.TaskSettingsJson))
            {
                return true;
            }

            var newTaskSettingsJson = JsonSerializer.ToJsonString(taskData);
            if (this.TaskSettingsJson != newTaskSettingsJson)
            {
                return true;
            }

            if (this._TargetROIs == null)
            {
                return true;
            }

            if (this._TargetROIs.Count() != targetROIs.Count)
            {
                return true;
            }

            // 同じ ROI だったら再計算しない
            foreach (var targetROI in targetROIs)
            {
                if (!this._TargetROIs.Any(currentROI => currentROI.Equal(targetROI)))
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdatePredictionResults(ITextDetectionTaskOutput taskOutput)
        {
            if (taskOutput == null)
            {
                throw new ArgumentNullException(nameof(taskOutput));
            }

            var items = new List<TextDetectionRegionPredictionData>();

            foreach (var result in taskOutput.Regions)
            {
                items.Add(new TextDetectionRegionPredictionData()
                {
                    ROI = result.ROI,
                    Items = result.Items.ToList(),
                });
            }

            this.Regions = items;
        }
    }
}
