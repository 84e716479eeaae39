/*
 * Applies an ordered chain of score map processing steps to every score map of one image.
 * CreateInputData takes the score maps from a segmenter output. For a shape extraction output, it
 * instead rasterizes the shapes into a single map named "Default" and replaces the buffer's output
 * with a segmenter output holding that map. Process clones each input map, runs every eligible
 * step on the clone in list order, and returns the processed clones under their original names,
 * leaving the input maps untouched.
 */
using System;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(RuleBaseData))]
    [KnownType(typeof(ScoreMapProcessingData))]
    [KnownType(typeof(GaussianScoreMapProcessing))]
    [KnownType(typeof(MedianScoreMapProcessing))]
    [KnownType(typeof(MeanScoreMapProcessing))]
    [KnownType(typeof(BilateralScoreMapProcessing))]
    [KnownType(typeof(SobelScoreMapProcessing))]
    [KnownType(typeof(LaplacianScoreMapProcessing))]
    [KnownType(typeof(PrewittScoreMapProcessing))]
    [KnownType(typeof(DilateScoreMapProcessing))]
    [KnownType(typeof(ErodeScoreMapProcessing))]
    [KnownType(typeof(OpeningScoreMapProcessing))]
    [KnownType(typeof(ClosingScoreMapProcessing))]
    [KnownType(typeof(BinarizationScoreMapProcessing))]
    [KnownType(typeof(BinarizationAdaptiveScoreMapProcessing))]
    [KnownType(typeof(WaterShedScoreMapProcessing))]
    [KnownType(typeof(BlobScoreMapProcessing))]
    [KnownType(typeof(FillScoreMapProcessing))]
    [KnownType(typeof(ResizeScoreMapProcessing))]
    public class ScoreMapProcessingDataList : RuleBaseDataList
    {
        /// <summary>
        /// Key for the single score map built from a shape extraction output.
        /// </summary>
        private const string DefaultClassName = "Default";

        public override IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = Int32.MinValue, int endNumber = Int32.MaxValue)
        {
            // Any other input type yields null rather than an exception.
            if (!(ruleBaseInputData is ScoreMapProcessingInputData scoreMapProcessingInputData))
            {
                return null;
            }

            IImage inputImage = scoreMapProcessingInputData.Image;

            // The maps in here belong to this method until they are returned; on failure every one
            // of them is disposed.
            Dictionary<string, IImage> outputScoreMaps = new Dictionary<string, IImage>();
            try
            {
                foreach (var scoreMap in scoreMapProcessingInputData.ScoreMaps)
                {
                    string key = scoreMap.Key;
                    // Working on a clone keeps the input maps, which the processing buffer also
                    // holds, unchanged.
                    IImage value = scoreMap.Value.Clone();

                    foreach (var ruleBaseData in RuleBaseDatas)
                    {
                        if (!(ruleBaseData is ScoreMapProcessingData scoreMapProcessingData))
                        {
                            continue;
                        }

                        // Inclusive bounds, as in the luminance rule list.
                        if (scoreMapProcessingData.Number < startNumber || scoreMapProcessingData.Number > endNumber)
                        {
                            continue;
                        }

                        if (scoreMapProcessingData.ScoreMapProcessingMethod == ScoreMapProcessingMethod.None)
                        {
                            continue;
                        }

                        // Steps modify the map in place, so each step sees the result of the steps
                        // before it.
                        scoreMapProcessingData.ScoreMapProcessing.Process(value, inputImage);
                    }

                    // Only a fully processed map is added. A duplicate key cannot occur because
                    // the input is itself a dictionary.
                    outputScoreMaps.Add(key, value);
                }

                return new ScoreMapProcessingOutputData(inputImage, outputScoreMaps);
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error("Process Error.", ex);

                // Releases the clones finished so far before rethrowing.
                if(outputScoreMaps != null)
                {
                    foreach(var outputScoreMap in outputScoreMaps.Values)
                    {
                        outputScoreMap?.Dispose();
                    }
                }

                throw;
            }
        }

        public override IRuleBaseInputData CreateInputData(ProcessingImageBuffer processingImageBuffer)
        {
            if (processingImageBuffer == null)
            {
                throw new ArgumentNullException(nameof(processingImageBuffer));
            }

            IImageProcessingOutput imageProcessingOutput = processingImageBuffer.Output;
            if (imageProcessingOutput is ImageSegmenterOutput imageSegmenterOutput)
            {
                return new ScoreMapProcessingInputData(processingImageBuffer.Image, imageSegmenterOutput.ScoreMaps);
            }
            else if (imageProcessingOutput is ShapeExtractionOutputData shapeExtractionOutputData)
            {
                // The shape map is built at the full size of the source image.
                Size size = new Size(processingImageBuffer.Image.Width, processingImageBuffer.Image.Height);
                IImage scoreMap = shapeExtractionOutputData.ToScoreMap(size);
                Dictionary<string, IImage> scoreMaps = new Dictionary<string, IImage>()
                {
                    { DefaultClassName, scoreMap }
                };
                // The old output is disposed and replaced. Later stages then read the buffer's
                // output as a segmenter output that shares these same score maps.
                processingImageBuffer.Output.Dispose();
                processingImageBuffer.Output = new ImageSegmenterOutput()
                {
                    ScoreMaps = scoreMaps
                };
                return new ScoreMapProcessingInputData(processingImageBuffer.Image, scoreMaps);
            }

            // Any other output kind, including a null output, yields null.
            return null;
        }
    }
}
