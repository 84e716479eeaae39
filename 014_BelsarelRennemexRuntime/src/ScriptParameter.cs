/*
 * Wraps a set of inspection task outputs for script code. The constructor indexes blob and contour
 * results by task name, and getter methods look those up along with named string parameters.
 * Prediction task results are built lazily on first request and cached per task name. The Add
 * methods convert blobs, point pairs and line pairs into VI.Core.Data types and append them under
 * a name to a shared ScriptParameterOutput. Static helpers let scripts build blobs, points, point
 * pairs and line pairs, and compute distances, nearest points and blob unions, by converting
 * between the runtime's interface types and the VI.Core.Data types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.Rennemex.Runtime.Core;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Output;
using Blob = Belsarel.Rennemex.Runtime.Core.Blob;
using ContourOutput = Belsarel.Rennemex.Runtime.Core.ContourOutput;
using PointD = Belsarel.VI.Core.Data.PointD;
using PointPair = Belsarel.VI.Core.Data.PointPair;
using LinePair = Belsarel.VI.Core.Data.LinePair;

namespace Belsarel.Rennemex.Runtime
{
    public class ScriptParameter : IScriptParameter
    {
        /// <summary>
        /// Kept for GetPredictionTaskResult, which searches it by Name on each request; the
        /// parameterless constructor leaves it empty, so every lookup then returns null.
        /// </summary>
        private readonly IEnumerable<ITaskOutput> _taskOutputs;

        /// <summary>
        /// Cache of results already built by GetPredictionTaskResult, keyed by task name, so each
        /// name is wrapped at most once.
        /// </summary>
        private readonly Dictionary<string, IPredictionTaskResult> _resultDictionary;
        /// <summary>
        /// These three indexes are filled only in the constructor; a task name missing from one
        /// makes the matching getter return null.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyCollection<IBlob>> _blobDictionary;
        private readonly Dictionary<string, IReadOnlyCollection<IBlob>> _inspectedBlobDictionary;
        private readonly Dictionary<string, IReadOnlyCollection<IContourOutput>> _contourOutputDictionary;

        /// <summary>
        /// Receives everything the Add methods write; with the second constructor it is the
        /// caller's instance, so the caller reads the script's additions from it afterwards.
        /// </summary>
        private ScriptParameterOutput _scriptParameterOutput;

        /// <summary>
        /// Null when no parameters were given, and always null with the parameterless constructor;
        /// the parameter getters treat that as no entry.
        /// </summary>
        private readonly Dictionary<string, string> _parameters;

        public ScriptParameter()
        {
            _taskOutputs = new List<ITaskOutput>();
            _resultDictionary = new Dictionary<string, IPredictionTaskResult>();
            _blobDictionary = new Dictionary<string, IReadOnlyCollection<IBlob>>();
            _inspectedBlobDictionary = new Dictionary<string, IReadOnlyCollection<IBlob>>();
            _contourOutputDictionary = new Dictionary<string, IReadOnlyCollection<IContourOutput>>();
            _scriptParameterOutput = new ScriptParameterOutput();
        }

        public ScriptParameter(IEnumerable<ITaskOutput> taskOutputs, ScriptParameterOutput scriptParameterOutput,
            Dictionary<string, string> parameters = null)
        {
            _taskOutputs = taskOutputs ?? throw new ArgumentNullException(nameof(taskOutputs));
            _scriptParameterOutput = scriptParameterOutput ?? throw new ArgumentNullException(nameof(scriptParameterOutput));

            _resultDictionary = new Dictionary<string, IPredictionTaskResult>();
            _blobDictionary = new Dictionary<string, IReadOnlyCollection<IBlob>>();
            _inspectedBlobDictionary = new Dictionary<string, IReadOnlyCollection<IBlob>>();
            _contourOutputDictionary = new Dictionary<string, IReadOnlyCollection<IContourOutput>>();

            _parameters = parameters;

            // Only the first condition output of the first item output of each task decides what
            // is indexed; condition outputs of any other type are skipped.
            foreach (var taskOutput in taskOutputs)
            {
                // Tasks without inspection output, items or conditions are skipped, so their names
                // return null from GetBlobs, GetInspectedBlobs and GetContourOutputs.
                if (taskOutput.InspectionOutput?.ItemOutputs == null ||
                    taskOutput.InspectionOutput.ItemOutputs.Count == 0 ||
                    taskOutput.InspectionOutput.ItemOutputs[0].ConditionOutputs == null ||
                    taskOutput.InspectionOutput.ItemOutputs[0].ConditionOutputs.Count == 0)
                {
                    continue;
                }

                switch (taskOutput.InspectionOutput.ItemOutputs[0].ConditionOutputs[0])
                {
                    // AllBlobs goes to the all-blob index and Blobs to the inspected-blob index,
                    // each source blob wrapped in a runtime Blob.
                    case SegmentationInspectionItemConditionOutput segmentationInspectionItemConditionOutput:
                    {
                        var allBlobs = segmentationInspectionItemConditionOutput.AllBlobs.Select(blob => new Blob(blob))
                            .Cast<IBlob>().ToList();
                        // Dictionary.Add throws ArgumentException if two task outputs share a
                        // Name, so indexed task names must be unique.
                        _blobDictionary.Add(taskOutput.Name, allBlobs);

                        var inspectedBlobs = segmentationInspectionItemConditionOutput.Blobs
                            .Select(blob => new Blob(blob)).Cast<IBlob>().ToList();
                        _inspectedBlobDictionary.Add(taskOutput.Name, inspectedBlobs);

                        break;
                    }

                    case ShapeExtractionInspectionItemConditionOutput shapeExtractionInspectionItemConditionOutput:
                    {
                        var allBlobs = shapeExtractionInspectionItemConditionOutput.Blobs.Select(blob => new Blob(blob))
                            .Cast<IBlob>().ToList();
                        _blobDictionary.Add(taskOutput.Name, allBlobs);

                        var inspectedBlobs = shapeExtractionInspectionItemConditionOutput.Blobs
                            .Select(blob => new Blob(blob)).Cast<IBlob>().ToList();
                        _inspectedBlobDictionary.Add(taskOutput.Name, inspectedBlobs);

                        // Only shape extraction tasks get an entry in the contour index.
                        var contourOutputs = shapeExtractionInspectionItemConditionOutput.ContourOutputs
                            .Select(contourOutput => new ContourOutput(contourOutput)).Cast<IContourOutput>().ToList();
                        _contourOutputDictionary.Add(taskOutput.Name, contourOutputs);

                        break;
                    }
                }
            }
        }

        #region 読み取り系

        public IPredictionTaskResult GetPredictionTaskResult(string name)
        {
            // The first task output with an equal Name is used.
            var taskOutput = _taskOutputs.FirstOrDefault(output => output.Name == name);

            if (taskOutput == null)
            {
                return null;
            }

            // Returns the cached result, so repeated calls for one name give the same instance.
            if (_resultDictionary.ContainsKey(taskOutput.Name))
            {
                return _resultDictionary[taskOutput.Name];
            }

            // The first matching interface wins; unsupported types return null and are not cached,
            // so each later call repeats the search.
            switch (taskOutput)
            {
                case ISegmentationTaskOutput segmentationTaskOutput:
                {
                    var result = new SegmentationTaskResult(segmentationTaskOutput);
                    _resultDictionary.Add(taskOutput.Name, result);

                    return result;
                }
                case IClassificationTaskOutput classificationTaskOutput:
                {
                    var result = new ClassificationTaskResult(classificationTaskOutput);
                    _resultDictionary.Add(taskOutput.Name, result);

                    return result;
                }
                case IShapeExtractionTaskOutput shapeExtractionTaskOutput:
                {
                    var result = new ShapeExtractionTaskResult(shapeExtractionTaskOutput);
                    _resultDictionary.Add(taskOutput.Name, result);

                    return result;
                }
                case ITextDetectionTaskOutput textDetectionTaskOutput:
                {
                    var result = new TextDetectionTaskResult(textDetectionTaskOutput);
                    _resultDictionary.Add(taskOutput.Name, result);

                    return result;
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty collection when the name was never indexed.
        /// </summary>
        public IReadOnlyCollection<IBlob> GetBlobs(string name)
        {
            return _blobDictionary.ContainsKey(name) ? _blobDictionary[name] : null;
        }

        public IReadOnlyCollection<IBlob> GetInspectedBlobs(string name)
        {
            return _inspectedBlobDictionary.ContainsKey(name) ? _inspectedBlobDictionary[name] : null;
        }

        public IReadOnlyCollection<IContourOutput> GetContourOutputs(string name)
        {
            return _contourOutputDictionary.ContainsKey(name) ? _contourOutputDictionary[name] : null;
        }

        public string GetParameter(string name)
        {
            return _parameters?.ContainsKey(name) == true ? _parameters[name] : null;
        }
        
        public double? GetParameterAsNumeric(string name)
        {
            if (_parameters?.ContainsKey(name) != true)
            {
                return null;
            }

            // double.TryParse uses the current culture's number format; text that does not parse
            // yields null instead of throwing, the same as a missing name.
            return double.TryParse(_parameters[name], out var result) ? (double?) result : null;
        }

        #endregion

        #region 書き出し系

        /// <summary>
        /// Copies a runtime blob into a VI.Core.Data.Blob with the same rectangle, centroid and
        /// area, the form stored in the output dictionaries.
        /// </summary>
        private static VI.Core.Data.IBlob BlobConverter(IBlob blob)
        {
            return new VI.Core.Data.Blob
            {
                Rect = blob.Rect,
                Centroid = new PointD(blob.Centroid.X, blob.Centroid.Y),
                Area = blob.Area
            };
        }

        private static PointD PointDConverter(IPointD point)
        {
            return new PointD(point.X, point.Y);
        }

        private static PointPair PointPairConverter(IPointPair pointPair)
        {
            return new PointPair(PointDConverter(pointPair.Point0), PointDConverter(pointPair.Point1));
        }
        
        private static LinePair LinePairConverter(ILinePair pointPair)
        {
            return new LinePair(PointPairConverter(pointPair.PointPair0), PointPairConverter(pointPair.PointPair1));
        }

        /// <summary>
        /// Blobs accumulate: the first call for a name creates its list and later calls append to
        /// it in call order.
        /// </summary>
        public void AddBlob(string name, IBlob blob)
        {
            if (blob == null)
                throw new ArgumentNullException(nameof(blob));
            var value = BlobConverter(blob);
            if (_scriptParameterOutput.BlobsDictionary.ContainsKey(name))
            {
                _scriptParameterOutput.BlobsDictionary[name].Add(value);
            }
            else
            {
                _scriptParameterOutput.BlobsDictionary.Add(name, new List<VI.Core.Data.IBlob> {value});
            }
        }

        public void AddPointPair(string name, IPointPair pointPair)
        {
            if (pointPair == null)
                throw new ArgumentNullException(nameof(pointPair));
            var value = PointPairConverter(pointPair);
            if (_scriptParameterOutput.PointPairsDictionary.ContainsKey(name))
            {
                _scriptParameterOutput.PointPairsDictionary[name].Add(value);
            }
            else
            {
                _scriptParameterOutput.PointPairsDictionary.Add(name, new List<VI.Core.Data.PointPair> {value});
            }
        }

        /// <summary>
        /// Unlike the other overloads, a null point makes this return without adding anything or
        /// throwing.
        /// </summary>
        public void AddPointPair(string name, IPointD point0, IPointD point1)
        {
            if (point0 == null || point1 == null)
                return;
            var pointPair = new PointPair(PointDConverter(point0), PointDConverter(point1));
            // Wraps the pair in a runtime PointPair so the IPointPair overload does the storing.
            AddPointPair(name, new Core.PointPair(pointPair));
        }

        /// <summary>
        /// Funnels through the IPointD overload; both points are built here, so a pair is always
        /// added.
        /// </summary>
        public void AddPointPair(string name, double point0X, double point0Y, double point1X, double point1Y)
        {
            var point0 = new PointD(point0X, point0Y);
            var point1 = new PointD(point1X, point1Y);
            AddPointPair(name, new Core.PointD(point0), new Core.PointD(point1));
        }

        /// <summary>
        /// Stores into LinePairsDictionary with the same create-or-append rule as AddBlob.
        /// </summary>
        public void AddLinePair(string name, ILinePair linePair)
        {
            if (linePair == null)
                throw new ArgumentNullException(nameof(linePair));
            var value = LinePairConverter(linePair);
            if (_scriptParameterOutput.LinePairsDictionary.ContainsKey(name))
            {
                _scriptParameterOutput.LinePairsDictionary[name].Add(value);
            }
            else
            {
                _scriptParameterOutput.LinePairsDictionary.Add(name, new List<VI.Core.Data.LinePair> {value});
            }
        }

        public void AddLinePair(string name, IPointPair pointPair0, IPointPair pointPair1)
        {
            if (pointPair0 == null)
                throw new ArgumentNullException(nameof(pointPair0));
            if (pointPair1 == null)
                throw new ArgumentNullException(nameof(pointPair1));
            var pointPair = new LinePair(PointPairConverter(pointPair0), PointPairConverter(pointPair1));
            AddLinePair(name, new Core.LinePair(pointPair));
        }

        /// <summary>
        /// Each line-pair overload converts its inputs one level up and calls the next: doubles to
        /// points, points to point pairs, point pairs to a line pair, and the ILinePair overload
        /// stores it.
        /// </summary>
        public void AddLinePair(string name, IPointD pair0Point0, IPointD pair0Point1, IPointD pair1Point0,
            IPointD pair1Point1)
        {
            if (pair0Point0 == null)
                throw new ArgumentNullException(nameof(pair0Point0));
            if (pair0Point1 == null)
                throw new ArgumentNullException(nameof(pair0Point1));
            if (pair1Point0 == null)
                throw new ArgumentNullException(nameof(pair1Point0));
            if (pair1Point1 == null)
                throw new ArgumentNullException(nameof(pair1Point1));

            var po0 = PointDConverter(pair0Point0);
            var po1 = PointDConverter(pair0Point1);
            var point0 = new PointPair(po0, po1);

            var po2 = PointDConverter(pair1Point0);
            var po3 = PointDConverter(pair1Point1);
            var point1 = new PointPair(po2, po3);

            AddLinePair(name, new Core.PointPair(point0), new Core.PointPair(point1));
        }

        public void AddLinePair(string name, double pair0Point0X, double pair0Point0Y, double pair0Point1X,
            double pair0Point1Y, double pair1Point0X, double pair1Point0Y, double pair1Point1X, double pair1Point1Y)
        {
            var po0 = new Core.PointD(new PointD(pair0Point0X, pair0Point0Y));
            var po1 = new Core.PointD(new PointD(pair0Point1X, pair0Point1Y));
            var po2 = new Core.PointD(new PointD(pair1Point0X, pair1Point0Y));
            var po3 = new Core.PointD(new PointD(pair1Point1X, pair1Point1Y));

            AddLinePair(name, po0, po1, po2, po3);
        }

        #endregion

        #region スクリプトの記述に使用するメソッド群

        /// <summary>
        /// A missing centroid defaults to the rectangle centre and a missing area to width times
        /// height; Rectangle(10, 20, 30, 40) gives centroid (25, 40) and area 1200.
        /// </summary>
        public static IBlob CreateBlob(Rectangle rectangle, IPointD centroid = null, int? area = null)
        {
            var blob = new VI.Core.Data.Blob
            {
                Rect = rectangle,
                Centroid = centroid != null
                    ? PointDConverter(centroid)
                    : new PointD((rectangle.Left + rectangle.Right) * 0.5, (rectangle.Top + rectangle.Bottom) * 0.5),
                Area = area ?? rectangle.Width * rectangle.Height
            };

            return new Blob(blob);
        }

        public static IBlob CreateBlob(IPointD centerPoint, int width, int height, IPointD centroid = null, int? area = null)
        {
            if (centerPoint == null)
                throw new ArgumentNullException(nameof(centerPoint));

            // The int cast truncates toward zero: centre X 10.7 with width 5 gives left 8 (8.2
            // truncated), and centre X -1 with width 1 gives left -1 (-1.5 truncated).
            var left = (int)(centerPoint.X - (width * 0.5));
            var top = (int)(centerPoint.Y - (height * 0.5));
            var rectangle = new Rectangle(left, top, width, height);

            var blob = new VI.Core.Data.Blob
            {
                Rect = rectangle,
                Centroid = centroid != null ? PointDConverter(centroid) : new PointD(centerPoint.X, centerPoint.Y),
                Area = area ?? width * height
            };
            return new Blob(blob);
        }

        public static IPointD CreatePointD(double x, double y)
        {
            var point = new PointD(x, y);

            return new Core.PointD(point);
        }

        public static IPointPair CreatePointPair(IPointD point0, IPointD point1)
        {
            if (point0 == null)
                throw new ArgumentNullException(nameof(point0));
            if (point1 == null)
                throw new ArgumentNullException(nameof(point1));

            return new Core.PointPair(new PointPair(PointDConverter(point0), PointDConverter(point1)));
        }
        
        public static ILinePair CreateLinePair(IPointPair pointPair0, IPointPair pointPair1)
        {
            if (pointPair0 == null)
                throw new ArgumentNullException(nameof(pointPair0));
            if (pointPair1 == null)
                throw new ArgumentNullException(nameof(pointPair1));

            return new Core.LinePair(new LinePair(PointPairConverter(pointPair0), PointPairConverter(pointPair1)));
        }

        public static double CalculateDistance(IPointD startPoint, IPointD endPoint)
        {
            if (startPoint == null)
                throw new ArgumentNullException(nameof(startPoint));
            if (endPoint == null)
                throw new ArgumentNullException(nameof(endPoint));

            // Both points are converted to VI.Core.Data.PointD so that library's CalculateDistance
            // does the work.
            var po0 = PointDConverter(startPoint);
            var po1 = PointDConverter(endPoint);

            return po0.CalculateDistance(po1);
        }

        public static IPointD CalculateNearestPointOnLine(IPointD point, IPointD startPoint, IPointD endPoint)
        {
            if (point == null)
                throw new ArgumentNullException(nameof(point));
            if (startPoint == null)
                throw new ArgumentNullException(nameof(startPoint));
            if (endPoint == null)
                throw new ArgumentNullException(nameof(endPoint));

            var po0 = PointDConverter(point);
            var po1 = PointDConverter(startPoint);
            var po2 = PointDConverter(endPoint);

            // The library result is wrapped back into a runtime PointD for script use.
            return new Core.PointD(po0.CalculateNearestPointOnLine(po1, po2));
        }

        public static IBlob UnionBlobs(IReadOnlyList<IBlob> blobs)
        {
            if (blobs == null)
                throw new ArgumentNullException(nameof(blobs));

            // Enumerable.Min and Max throw InvalidOperationException on an empty list, so at least
            // one blob is required.
            var left = blobs.Min(blob => blob.Rect.Left);
            var right = blobs.Max(blob => blob.Rect.Right);
            var top = blobs.Min(blob => blob.Rect.Top);
            var bottom = blobs.Max(blob => blob.Rect.Bottom);
            // Area is the sum of member areas, not the bounding rectangle's area: (0,0,10,10) with
            // area 50 and (20,5,10,10) with area 30 give left 0, top 0, right 30, bottom 15, area
            // 80, and CreateBlob sets the centroid to (15, 7.5).
            var area = blobs.Sum(blob => blob.Area);

            var result = CreateBlob(Rectangle.FromLTRB(left, top, right, bottom), null, area);

            return result;
        }

        #endregion
    }
}
