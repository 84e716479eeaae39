/*
 * Builds a display region for one script task result tied to a blob, and fills Description with a
 * multi-line text giving its name, inspection result and geometry. The three constructors take a
 * bare blob, a point pair or a line pair. The pair forms take their blob from the pair and add
 * angles and endpoint coordinates to the text. The inspection value is read lazily from the task
 * result and then cached. Each constructor triggers that first read while it builds Description.
 */
using System;
using System.Windows.Media;
using System.Globalization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.App.Common;

using Size = System.Drawing.Size;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class ScriptPredictionResultRegion : PredictionResultRegion
    {
        /// <summary>
        /// Stays null until InspectionValue finds a non-null value on a script task result. A null
        /// value is not cached, so the lookup repeats on every read.
        /// </summary>
        private string _cachedInspectionValue = null;

        public IBlob Blob { get; private set; }

        public sealed override string InspectionValue
        {
            get
            {
                if (_cachedInspectionValue == null)
                {
                    // If PredictionTaskResult is not an IScriptTaskResult, the getter returns null
                    // and the cache stays empty.
                    if (PredictionTaskResult is IScriptTaskResult taskResult)
                        _cachedInspectionValue = taskResult.InspectionValue;
                }

                return _cachedInspectionValue;
            }

            protected set
            {
                base.InspectionValue = value;
            }
        }

        internal ScriptPredictionResultRegion(IScriptTaskResult scriptTaskResult, IBlob blob, IImage originalImage, Size? regionCropSize, Color color, string name)
            : base(scriptTaskResult, blob, name, originalImage, regionCropSize, color)
        {
            // A null blob throws before anything else. A null task result is allowed and only
            // skips building the Description text below.
            Blob = blob ?? throw new ArgumentNullException(nameof(blob));

            if (scriptTaskResult is null)
            {
                return;
            }

            // Reading InspectionValue here fills the cache during construction. Unlike the pair
            // variants, this text has no line break after the Area line.
            Description = name + Environment.NewLine
                + "Result : " + InspectionValue + Environment.NewLine
                + "X :" + Blob.X + Environment.NewLine
                + "Y :" + Blob.Y + Environment.NewLine
                + "W :" + Blob.Width + Environment.NewLine
                + "H :" + Blob.Height + Environment.NewLine
                + "Area :" + Blob.Area;
        }

        internal ScriptPredictionResultRegion(IScriptTaskResult scriptTaskResult, IPointPair pointPair, IImage originalImage, Size? regionCropSize, Color color, string name)
            : base(scriptTaskResult, pointPair.Blob, name, originalImage, regionCropSize, color)
        {
            if (pointPair is null)
            {
                throw new ArgumentNullException(nameof(pointPair));
            }

            // The region's X, Y, W, H and Area lines describe the pair's own blob.
            Blob = pointPair.Blob;

            if (scriptTaskResult is null)
            {
                return;
            }

            // Fixed-point F1 in the current culture gives one decimal. For example, a distance of
            // 12.345 shows as 12.3 under an English culture and as 12,3 under a German one.
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            Description = name + Environment.NewLine
                + "Result : " + InspectionValue + Environment.NewLine
                + "X :" + Blob.X + Environment.NewLine
                + "Y :" + Blob.Y + Environment.NewLine
                + "W :" + Blob.Width + Environment.NewLine
                + "H :" + Blob.Height + Environment.NewLine
                + "Area :" + Blob.Area.ToString() + Environment.NewLine
                + "Distance : " + pointPair.Distance.ToString("F1", cultureInfo) + Environment.NewLine
                + "Angle : " + pointPair.Angle.ToString("F1", cultureInfo) + Environment.NewLine
                + "Point0 : (" + pointPair.Point0.X.ToString("F1", cultureInfo)
                + ", " + pointPair.Point0.Y.ToString("F1", cultureInfo) + ")" + Environment.NewLine
                + "Point1 : (" + pointPair.Point1.X.ToString("F1", cultureInfo)
                + ", " + pointPair.Point1.Y.ToString("F1", cultureInfo) + ")" + Environment.NewLine;
        }

        internal ScriptPredictionResultRegion(IScriptTaskResult scriptTaskResult, ILinePair linePair, IImage originalImage, Size? regionCropSize, Color color, string name)
            : base(scriptTaskResult, linePair.Blob, name, originalImage, regionCropSize, color)
        {
            if (linePair is null)
            {
                throw new ArgumentNullException(nameof(linePair));
            }

            // As with the point pair, the geometry lines describe the blob carried by the line
            // pair.
            Blob = linePair.Blob;

            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            if (scriptTaskResult is null)
            {
                return;
            }

            // Lists the angle and both endpoints of each of the line pair's two point pairs, with
            // each coordinate to one decimal. Unlike the point-pair text, there is no Distance
            // line.
            Description = name + Environment.NewLine
                + "Result : " + InspectionValue + Environment.NewLine
                + "X :" + Blob.X + Environment.NewLine
                + "Y :" + Blob.Y + Environment.NewLine
                + "W :" + Blob.Width + Environment.NewLine
                + "H :" + Blob.Height + Environment.NewLine
                + "Area :" + Blob.Area.ToString() + Environment.NewLine
                + "Angle : " + linePair.Angle.ToString("F1", cultureInfo) + Environment.NewLine
                + "Pair0Point0 : (" + linePair.PointPair0.Point0.X.ToString("F1", cultureInfo)
                + ", " + linePair.PointPair0.Point0.Y.ToString("F1", cultureInfo) + ")" + Environment.NewLine
                + "Pair0Point1 : (" + linePair.PointPair0.Point1.X.ToString("F1", cultureInfo)
                + ", " + linePair.PointPair0.Point1.Y.ToString("F1", cultureInfo) + ")" + Environment.NewLine
                + "Pair1Point0 : (" + linePair.PointPair1.Point0.X.ToString("F1", cultureInfo)
                + ", " + linePair.PointPair1.Point0.Y.ToString("F1", cultureInfo) + ")" + Environment.NewLine
                + "Pair1Point1 : (" + linePair.PointPair1.Point1.X.ToString("F1", cultureInfo)
                + ", " + linePair.PointPair1.Point1.Y.ToString("F1", cultureInfo) + ")" + Environment.NewLine;
        }
    }
}
