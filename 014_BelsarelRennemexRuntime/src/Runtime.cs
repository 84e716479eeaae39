#pragma warning disable CA1822

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Belsarel.VI.Core.Data;

namespace Belsarel.Rennemex.Runtime
{
    /// <summary>
    /// Provides information about a comparison operator.
    /// </summary>
    public enum ComparisonOperator
    {
        /// <summary>
        /// Indicates that two specified values must be compared for equality. 
        /// An object that specifies this comparison operator can be used in 
        /// functions that perform a comparison test between two values.
        /// </summary>
        Equal,
        /// <summary>
        /// Indicates that two specified values must be compared for inequality. 
        /// An object that specifies this comparison operator can be used in 
        /// functions that perform a comparison test between two values.
        /// </summary>
        NotEqual,
        /// <summary>
        /// Indicates that the first specified value must be compared in terms 
        /// of being less than the second specified value. An object that 
        /// specifies this comparison operator can be used in functions that 
        /// perform a comparison test between two values.
        /// </summary>
        LessThan,
        /// <summary>
        /// Indicates that the first specified value must be compared in terms 
        /// of being less than or equal to the second specified value. An 
        /// object that specifies this comparison operator can be used in 
        /// functions that perform a comparison test between two values.
        /// </summary>
        LessThanOrEqual,
        /// <summary>
        /// Indicates that the first specified value must be compared in terms 
        /// of being greater than the second specified value. An object that 
        /// specifies this comparison operator can be used in functions that 
        /// perform a comparison test between two values.
        /// </summary>
        GreaterThan,
        /// <summary>
        /// Indicates that the first specified value must be compared in terms 
        /// of being greater than or equal to the second specified value. An 
        /// object that specifies this comparison operator can be used in 
        /// functions that perform a comparison test between two values.
        /// </summary>
        GreaterThanOrEqual,
    }

    /// <summary>
    /// Provides information about the Blob.
    /// </summary>
    public interface IBlob : IBoundingBox
    {
        /// <summary>
        /// Gets the point on the centroid of the segmentation result.
        /// </summary>
        System.Drawing.Point Centroid { get; }

        /// <summary>
        /// Gets the point at the center of the region.
        /// </summary>
        /// <remarks>
        /// The information about the center of the region can only be provided 
        /// in the results of task types Shape Extraction and Classification.
        /// In other task types, the center information is set to the same as 
        /// the centroid information.
        /// </remarks>
        System.Drawing.Point Center { get; }

        /// <summary>
        /// Gets the rectangle that bounds the region.
        /// </summary>
        System.Drawing.Rectangle Rect { get; }

        /// <summary>
        /// Gets the area of the region.
        /// The unit is the length of the upstream image pixel or the number of pixels of the upstream image.
        /// </summary>
        /// <remarks>
        /// The information about the area of the region can only be provided in the results of task types
        /// Segmentation, Shape Extraction, and Text Detection.
        /// In other task types, the area information is set to the area of the bounding rectangle.
        /// </remarks>
        int Area { get; }

        /// <summary>
        /// Determines whether the specified blob contained in this object.
        /// </summary>
        /// <param name="blob">The blob to contains.</param>
        /// <returns><see langword="true"/> if blob is contained in this object; otherwise, <see langword="false"/>.</returns>
        bool Contains(IBlob blob);

        /// <summary>
        /// Determines whether the specified object is equal to this blob.
        /// </summary>
        /// <param name="blob">The object to compare with this blob.</param>
        /// <returns><see langword="true"/> if the specified object is equal to this blob; otherwise, <see langword="false"/>.</returns>
        bool Equals(IBlob blob);
    }

    /// <summary>
    /// Provides information about a bounding box.
    /// </summary>
    public interface IBoundingBox
    {
        /// <summary>
        /// Gets the x-coordinate of the upper left corner of the bounding box.
        /// The unit is the length of the upstream image pixel or the number of pixels of the upstream image.
        /// </summary>
        /// <remarks>
        /// For the bounding box returned from the <see cref="ITextDetectionRegionResult.BoundingBox"/> information, the following apply.
        /// - If the upstream task is Script or Shape Extraction, it is passd via Blobs.
        /// - In other cases, the values obtained from only the blob are set.
        /// </remarks>
        int X { get; }

        /// <summary>
        /// Gets the y-coordinate of the upper left corner of the bounding box.
        /// The unit is the length of the upstream image pixel or the number of pixels of the upstream image.
        /// </summary>
        int Y { get; }

        /// <summary>
        /// Gets the width of the bounding box.
        /// The unit is the length of the upstream image pixel or the number of pixels of the upstream image.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the bounding box.
        /// The unit is the length of the upstream image pixel or the number of pixels of the upstream image.
        /// </summary>
        int Height { get; }
    }

    /// <summary>
    /// Provides information about the class and the score used for image classification.
    /// </summary>
    public interface IClassScore
    {
        /// <summary>
        /// Gets the class name associated with the region.
        /// </summary>
        string ClassName { get; }

        /// <summary>
        /// Gets the score associated with the region.
        /// </summary>
        double Score { get; }
    }

    /// <summary>
    /// The interface of inspection item condition about Image Classification.
    /// </summary>
    public interface IClassificationInspectionItemCondition
        : ITaskInspectionItemCondition
    {
        /// <summary>
        /// Gets class name.
        /// </summary>
        string ClassName { get; }

        /// <summary>
        /// Gets or sets the number of Blob.
        /// The value range that can be set is 0 or more and Int32.MaxValue or less.
        /// </summary>
        int Count { get; set; }

        /// <summary>
        /// Gets the operator used for count judge.
        /// </summary>
        ComparisonOperator CountOperator { get; }
    }

    /// <summary>
    /// The interface of inspection item result about Image Classification.
    /// </summary>
    internal interface IClassificationInspectionItemConditionResult 
        : ITaskInspectionItemConditionResult
    {
        /// <summary>
        /// Gets the count.
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// Provides information about the regions of Image Classification. 
    /// </summary>
    public interface IClassificationRegionResult
    {
        /// <summary>
        /// Gets the region of the classification result.
        /// </summary>
        IBoundingBox BoundingBox { get; }

        /// <summary>
        /// Gets the class name associated with the region.
        /// </summary>
        string ClassName { get; }

        /// <summary>
        /// Gets the score associated with the region.
        /// </summary>
        double Score { get; }

        /// <summary>
        /// Gets a read-only list of the class names and the scores associated with the region.
        /// </summary>
        IReadOnlyCollection<IClassScore> Scores { get; }
    }

    /// <summary>
    /// Provides information regarding image classification.
    /// </summary>
    public interface IClassificationTaskResult : IPredictionTaskResult
    {
        /// <summary>
        /// Gets a read-only list of classification results.
        /// </summary>
        IReadOnlyCollection<IClassificationRegionResult> Regions { get; }

        /// <summary>
        /// Gets the figure determined as inspection value.
        /// </summary>
        string InspectionValue { get; }
    }

    /// <summary>
    /// Provides result information about the contour that converted from segmentation result.
    /// </summary>
    public interface IContourOutput
    {
        /// <summary>
        /// Gets a read-only list of points that make up the contour line.
        /// </summary>
        List<IPointD> Points {
            get;
        }

        /// <summary>
        /// Gets the information of line length score.
        /// </summary>
        ILineLength LineLength { get; }

        /// <summary>
        /// Gets the information of polygon.
        /// </summary>
        IPolygon Polygon { get; }

        /// <summary>
        /// Gets the information of farthest distance point pair.
        /// </summary>
        IPointPair FarthestDistancePointPair { get; }

        /// <summary>
        /// Gets the information of line slope.
        /// </summary>
        ILineSlope LineSlope { get; }

        /// <summary>
        /// Gets the information of blob.
        /// </summary>
        IBlob Blob { get; }

        /// <summary>
        /// Gets a value indicating whether the result of the inspection item that output the instance of this interface is enabled.
        /// </summary>
        /// <returns><see langword="true"/>, If the output result of this interface is enabled; otherwise, <see langword="false"/>.</returns>
        bool IsEnabled { get; }
    }

    /// <summary>
    /// Provides result information about the line length.
    /// </summary>
    public interface ILineLength
    {
        /// <summary>
        /// Gets the line length. Indicates the distance between the endpoints of line segments.
        /// </summary>
        double Length { get; }

        /// <summary>
        /// Gets the information of terminal point 0.
        /// </summary>
        IPointD Point0 { get; }

        /// <summary>
        /// Gets the information of terminal point 1.
        /// </summary>
        IPointD Point1 { get; }
    }

    /// <summary>
    /// Provides result information about the line pair.
    /// </summary>
    public interface ILinePair
    {
        /// <summary>
        /// Gets the information of point pair 0.
        /// </summary>
        IPointPair PointPair0 { get; }

        /// <summary>
        /// Gets the information of point pair 1.
        /// </summary>
        IPointPair PointPair1 { get; }

        /// <summary>
        /// Gets the angle of line pair. Indicates the angle between two points of each point pair.
        /// </summary>
        double Angle { get; }

        /// <summary>
        /// Gets the information of blob.
        /// </summary>
        IBlob Blob { get; }
    }

    /// <summary>
    /// Provides result information about the slope of the line.
    /// </summary>
    public interface ILineSlope
    {
        /// <summary>
        /// Gets the slope of the line.
        /// </summary>
        double Slope { get; }

        /// <summary>
        /// Gets the information of terminal point 0.
        /// </summary>
        IPointD Point0 { get; }

        /// <summary>
        /// Gets the information of terminal point 1.
        /// </summary>
        IPointD Point1 { get; }
    }

    /// <summary>
    /// Represents the image that is processed by the predictor before prediction.
    /// </summary>
    public interface IBelsarelImage : IDisposable
    {
        /// <summary>
        /// Gets the width of the images.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the images.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the channel number of the image.
        /// </summary>
        int ChannelNum { get; }

        /// <summary>
        /// Gets a value indicating whether it is a color image.
        /// </summary>
        bool IsColor { get; }
        
        /// <summary>
        /// Gets the image data pointer.
        /// </summary>
        /// <remarks>
        /// The representation is one channel (gray only) or three channels (color only).
        /// </remarks>
        nint DataPtr { get; }

        /// <summary>
        /// Gets the red data pointer.
        /// </summary>
        nint RedPtr { get; }

        /// <summary>
        /// Gets the green data pointer.
        /// </summary>
        nint GreenPtr { get; }

        /// <summary>
        /// Gets the blue data pointer.
        /// </summary>
        nint BluePtr { get; }

        /// <summary>
        /// Saves the sequence to the specified file path.
        /// </summary>
        /// <param name="filePath">The file to save the sequence to.</param>
        void SaveImage(string filePath);
    }

    /// <summary>
    /// Because this interface is internal, code outside this assembly cannot reach InternalImage.
    /// </summary>
    interface IBelsarelImageInternal
    {
        IImage InternalImage { get; }
    }

    /// <summary>
    /// Provides information about the point on the coordinates.
    /// </summary>
    public interface IPointD
    {
        /// <summary>
        /// Gets the x-coordinate value.
        /// </summary>
        double X { get; }

        /// <summary>
        /// Gets the y-coordinate value.
        /// </summary>
        double Y { get; }
    }

    /// <summary>
    /// Provides information about the pair of points.
    /// </summary>
    public interface IPointPair
    {
        /// <summary>
        /// Gets the information of point 0.
        /// </summary>
        IPointD Point0 { get; }

        /// <summary>
        /// Gets the information of point 1.
        /// </summary>
        IPointD Point1 { get; }

        /// <summary>
        /// Gets the distance of point pair. Indicates the distance between two points of each point pair.
        /// </summary>
        double Distance { get; }

        /// <summary>
        /// Gets the angle of point pair. Indicates the angle between two points of each point pair.
        /// </summary>
        double Angle { get; }

        /// <summary>
        /// Gets the information of blob.
        /// </summary>
        IBlob Blob { get; }
    }

    /// <summary>
    /// Provides information about the polygon.
    /// </summary>
    public interface IPolygon
    {
        /// <summary>
        /// Gets the number of lines of this polygon.
        /// </summary>
        int LineCount { get; }

        /// <summary>
        /// Gets a read-only list of points that make up the polygon.
        /// </summary>
        List<IPointD> Points { get; }

        /// <summary>
        /// Gets a read-only list of distance between this point and adjacent points.
        /// </summary>
        List<double> Distances { get; }
    }

    /// <summary>
    /// Provides information regarding results of image prediction.
    /// </summary>
    public interface IPredictionResult
    {
        /// <summary>
        /// Gets the datetime on start of predict.
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// Gets the datetime of prediction result.
        /// </summary>
        DateTime EndTime { get; }

        /// <summary>
        /// Gets a read-only list of the prediction result per task.
        /// </summary>
        IReadOnlyCollection<IPredictionTaskResult> Tasks { get; }
    }

    /// <summary>
    /// Provides information regarding results of image processing by each task.
    /// </summary>
    public interface IPredictionTaskResult
    {
        /// <summary>
        /// Occurs when the evaluation of the predicted result is completed.
        /// </summary>
        event EventHandler Revaluated;

        /// <summary>
        /// Gets the task name.
        /// </summary>
        string TaskName { get; }

        /// <summary>
        /// Gets the parent task name.
        /// </summary>
        string? ParentTaskName { get; }

        /// <summary>
        /// Gets the child task name collection.
        /// </summary>
        IEnumerable<string> ChildTaskNames { get; }

        /// <summary>
        /// Gets the task type.
        /// </summary>
        TaskType TaskType { get; }

        /// <summary>
        /// Re-evaluates predictions.
        /// </summary>
        void Revaluate();
    }

    /// <summary>
    /// Provides information regarding the predictor.
    /// </summary>
    public interface IPredictor : IDisposable
    {
        /// <summary>
        /// Gets all task names of predictor components.
        /// </summary>
        IReadOnlyCollection<string> TaskNames { get; }

        /// <summary>
        /// Gets the inspector for each task.
        /// </summary>
        IReadOnlyCollection<ITaskInspector> TaskInspectors { get; }

        /// <summary>
        /// Predict the specified prediction target and obtain the prediction result.
        /// </summary>
        /// <param name="imageFilePath">Prediction target image file path.</param>
        /// <returns>Prediction result with information of input image.</returns>
        IPredictionResult Predict(string imageFilePath);

        /// <summary>
        /// Predict the specified prediction target and obtain the prediction result.
        /// </summary>
        /// <param name="image">Prediction target image encode as PNG.</param>
        /// <returns>Prediction result with information of input image.</returns>
        IPredictionResult Predict(byte[] image);

        /// <summary>
        /// Predict the specified prediction target and obtain the prediction result.
        /// </summary>
        /// <param name="image">Prediction target image as <see cref="Belsarel.Rennemex.Runtime.IBelsarelImage"/>.</param>
        /// <returns>Prediction result with information of input image.</returns>
        IPredictionResult Predict(IBelsarelImage image);
    }

    /// <summary>
    /// The interface of inspection item condition about Script.
    /// </summary>
    public interface IScriptInspectionItemCondition : ITaskInspectionItemCondition
    {
    }

    /// <summary>
    /// Provides information regarding results of image processing by script.
    /// </summary>
    public interface IScriptTaskResult : IPredictionTaskResult
    {
        /// <summary>
        /// Gets a read-only dictionary of blob.
        /// </summary>
        Dictionary<string, IReadOnlyCollection<IBlob>>? BlobsDictionary { get; }

        /// <summary>
        /// Gets a read-only dictionary of point pair.
        /// </summary>
        Dictionary<string, IReadOnlyCollection<IPointPair>>? PointPairsDictionary { get; }
        
        /// <summary>
        /// Gets a read-only dictionary of line pair.
        /// </summary>
        Dictionary<string, IReadOnlyCollection<ILinePair>>? LinePairsDictionary { get; }

        /// <summary>
        /// Gets the figure determined as inspection value if the inspection items are set. 
        /// Be null when the inspection item is empty.
        /// </summary>
        string? InspectionValue { get; }
    }

    /// <summary>
    /// The interface of inspection item condition about Image Segmentation.
    /// </summary>
    public interface ISegmentationInspectionItemCondition
        : ITaskInspectionItemCondition
    {
        /// <summary>
        /// Gets or sets the lower threshold of score used at the time of denomination.
        /// The value range that can be set is 0.0 or more and 1.0 or less.
        /// </summary>
        double LowerThreshold { get; set; }

        /// <summary>
        /// Gets the operator used for the lower threshold judgment,
        /// if LowerThreshold is not set null.
        /// </summary>
        ComparisonOperator? LowerThresholdOperator { get; }
        /// <summary>
        /// Gets or sets the upper threshold of score used at the time of denomination.
        /// The value range that can be set is 0.0 or more and 1.0 or less.
        /// The numerical value after the decimal point can be input up to 6 digits.
        /// </summary>
        double UpperThreshold { get; set; }

        /// <summary>
        /// Gets the operator used for the upper threshold judgment,
        /// if UpperThreshold is not set null.
        /// </summary>
        ComparisonOperator? UpperThresholdOperator { get; }

        /// <summary>
        /// Gets or sets the area of Blob.
        /// The value range that can be set is 0 or more and Int32.MaxValue or less.
        /// </summary>
        int Area { get; set; }

        /// <summary>
        /// Gets the operator used for area judge.
        /// if Area is not set null.
        /// </summary>
        ComparisonOperator? AreaOperator { get; }

        /// <summary>
        /// Gets or sets the number of Blob.
        /// The value range that can be set is 0 or more and Int32.MaxValue or less.
        /// </summary>
        int Count { get; set; }

        /// <summary>
        /// Gets the operator used for count judge.
        /// </summary>
        ComparisonOperator CountOperator { get; }
    }

    /// <summary>
    /// The interface of inspection item result about Image Segmentation.
    /// </summary>
    internal interface ISegmentationInspectionItemConditionResult 
        : ITaskInspectionItemConditionResult
    {
        /// <summary>
        /// Gets the count.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Gets a read-only list of the Blobs determined as inspection value.
        /// </summary>
        IReadOnlyCollection<IBlob> Blobs { get; }
    }

    /// <summary>
    /// Provides output information of image segmentation.
    /// </summary>
    public interface ISegmentationTaskResult : IPredictionTaskResult
    {
        /// <summary>
        /// Gets a read-only list of score map image.
        /// </summary>
        IReadOnlyCollection<byte> ScoreMapImage { get; }

        /// <summary>
        /// Gets a read-only list of heat map image.
        /// </summary>
        IReadOnlyCollection<byte> HeatMapImage { get; }

        /// <summary>
        /// Gets a read-only collection of blobs detected.
        /// </summary>
        IReadOnlyCollection<IBlob> Blobs { get; }

        /// <summary>
        /// Gets the figure determined as inspection value if the inspection items are set. 
        /// Be null when the inspection item is empty.
        /// </summary>
        string? InspectionValue { get; }
        /// <summary>
        /// Gets the inspection value per blob
        /// if the inspection items are set. 
        /// Be null when the inspection item is empty.
        /// </summary>
        string? GetBlobInspectionValue(IBlob blob);
    }

    /// <summary>
    /// The interface of inspection condition about Shape Extraction.
    /// </summary>
    public interface IShapeExtractionInspectionItemCondition
        : ITaskInspectionItemCondition
    {
        /// <summary>
        /// Gets or sets the number of Blob.
        /// The value range that can be set is 0 or more and Int32.MaxValue or less.
        /// </summary>
        int Count { get; set; }

        /// <summary>
        /// Gets the operator used for count judge.
        /// </summary>
        ComparisonOperator CountOperator { get; }
    }

    /// <summary>
    /// The interface of inspection item result about Shape Extraction.
    /// </summary>
    internal interface IShapeExtractionInspectionItemConditionResult 
        : ITaskInspectionItemConditionResult
    {
        /// <summary>
        /// Gets the count.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a read-only list of the Blobs determined as inspection value.
        /// </summary>
        IReadOnlyCollection<IBlob> Blobs { get; }

    }

    /// <summary>
    /// Provides output information of shape extraction.
    /// </summary>
    public interface IShapeExtractionTaskResult : IPredictionTaskResult
    {
        /// <summary>
        /// Gets a read-only collection of blobs detected.
        /// </summary>
        IReadOnlyCollection<IBlob> Blobs { get; }

        /// <summary>
        /// Gets the figure determined as inspection value if the inspection items are set. 
        /// Be null when the inspection item is empty.
        /// </summary>
        string? InspectionValue { get; }
        /// <summary>
        /// Gets the inspection value per blob
        /// if the inspection items are set. 
        /// Be null when the inspection item is empty.
        /// </summary>
        string? GetBlobInspectionValue(IBlob blob);
    }

    /// <summary>
    /// Represents the inspection item of task.
    /// </summary>
    public interface ITaskInspectionItem
    {
        /// <summary>
        /// Gets or sets the value of the task with the matching condition.
        /// </summary>
        string MatchedValue { get; set; }

        /// <summary>
        /// Gets a read-only list of the condition of the task.
        /// </summary>
        IReadOnlyList<ITaskInspectionItemCondition> Conditions { get; }
    }

    /// <summary>
    /// Represents a condition of task.
    /// </summary>
    public interface ITaskInspectionItemCondition
    {
        /// <summary>
        /// Gets the operator between condition or next condition.
        /// </summary>
        LogicalOperator LogicalOperator { get; }
    }

    /// <summary>
    /// Represents the inspection item result that applied the inspection item to the task result.
    /// </summary>
    internal interface ITaskInspectionItemConditionResult
    {
        /// <summary>
        /// Gets the identification number of task inspection item condition.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets a value whether the condition of task inspection item is matched or not.
        /// </summary>
        bool Result { get; }
    }

    /// <summary>
    /// Represents the inspection item result that applied the inspection item to the task result.
    /// </summary>
    internal interface ITaskInspectionItemResult
    {
        /// <summary>
        /// Gets the identification number of task inspection item.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the value of the task with the matching condition.
        /// </summary>
        string Result { get; }

        /// <summary>
        /// Gets the task inspection item.
        /// </summary>
        ITaskInspectionItem TaskInspectionItem { get; }

        /// <summary>
        /// Gets a read-only collection of task inspection item condition results.
        /// </summary>
        IReadOnlyCollection<ITaskInspectionItemConditionResult> TaskInspectionItemConditionResults { get; }
    }

    /// <summary>
    /// Represent task inspector that has config for inspecting.
    /// </summary>
    public interface ITaskInspector
    {
        /// <summary>
        /// Gets the task name.
        /// </summary>
        string TaskName { get; }

        /// <summary>
        /// Gets or sets the figure determined as inspection value if there is no matched condition item. 
        /// </summary>
        string DefaultResult { get; set; }

        /// <summary>
        /// Gets a value indicating whether the results of the inspection item is possible to adopt.
        /// </summary>
        bool IsEnabld { get; }

        /// <summary>
        /// Gets a read-only list of the inspection item of the task in order of evaluation.
        /// </summary>
        IReadOnlyList<ITaskInspectionItem> Items { get; }
    }

    /// <summary>
    /// The interface of inspection item condition about Text Detection.
    /// </summary>
    public interface ITextDetectionInspectionItemCondition
        : ITaskInspectionItemCondition
    {
        /// <summary>
        /// Gets or sets the string to compare with the detected text.
        /// Note: Only if the character string comparison operator is except for "re", comparison is performed by this character string.
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// Gets the character string operator used for character string judgment.
        /// </summary>
        StringComparisonOperator TextOperator { get; }

        /// <summary>
        /// Gets or sets the lower threshold of score used at the time of OCR.
        /// The value range that can be set is 0.0 or more and 1.0 or less.
        /// The numerical value after the decimal point can be input up to 4 digits.
        /// </summary>
        double LowerThreshold { get; set; }

        /// <summary>
        /// Gets the operator used for the lower threshold judgment,
        /// if LowerThreshold is not set null.
        /// </summary>
        ComparisonOperator? LowerThresholdOperator { get; }
        /// <summary>
        /// Gets or sets the upper threshold of score used at the time of OCR.
        /// The value range that can be set is 0.0 or more and 1.0 or less.
        /// The numerical value after the decimal point can be input up to 4 digits.
        /// </summary>
        double UpperThreshold { get; set; }

        /// <summary>
        /// Gets the operator used for the upper threshold judgment,
        /// if UpperThreshold is not set null.
        /// </summary>
        ComparisonOperator? UpperThresholdOperator { get; }

        /// <summary>
        /// Gets or sets the area of Blob.
        /// The value range that can be set is 0 or more and Int32.MaxValue or less.
        /// </summary>
        int Area { get; set; }

        /// <summary>
        /// Gets the operator used for area judge.
        /// if Area is not set null.
        /// </summary>
        ComparisonOperator? AreaOperator { get; }

        /// <summary>
        /// Gets or sets the number of Blob.
        /// The value range that can be set is 0 or more and Int32.MaxValue or less.
        /// </summary>
        int Count { get; set; }

        /// <summary>
        /// Gets the operator used for count judge.
        /// </summary>
        ComparisonOperator CountOperator { get; }
    }

    /// <summary>
    /// Provides character recognition information of the text detection results.
    /// </summary>
    public interface ITextDetectionRegionItemResult
    {
        /// <summary>
        /// Gets the character rectangle of recognized character area in the image.
        /// charactor rectangle of OCRResult for charaster.
        /// </summary>
        IBoundingBox BoundingBox { get; }

        /// <summary>
        /// Gets the character string extracted here.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Gets a read-only character string extracted here.
        /// </summary>
        /// <remarks>
        /// Compared to <see cref="ITextDetectionRegionItemResult.Text"/>, this string does not include any special true value extraction processing. 
        /// Note that it may not match the characters seen on the external OCR screen.
        /// </remarks>
        string OriginalText { get; }

        /// <summary>
        /// Gets the confidence level in the range from 0.000 to 1.000. The closer the value is to 1.000, the higher the certainty of detection/recognition will be.
        /// detection/recognition certainty of OCRResult .
        /// </summary>
        double Score { get; }
    }

    /// <summary>
    /// Provides information on the regions of text detection.
    /// </summary>
    public interface ITextDetectionRegionResult
    {
        /// <summary>
        /// Gets the text recognized area rectangle of the informs spatial information, detection and recognition.
        /// </summary>
        IBoundingBox BoundingBox { get; }

        /// <summary>
        /// Gets the text detection region item information.
        /// </summary>
        IReadOnlyCollection<ITextDetectionRegionItemResult> Items { get; }
    }

    /// <summary>
    /// Provides information regarding text detection.
    /// </summary>
    public interface ITextDetectionTaskResult : IPredictionTaskResult
    {
        /// <summary>
        /// Gets a read-only list of text detection results.
        /// </summary>
        IReadOnlyCollection<ITextDetectionRegionResult> Regions { get; }

        /// <summary>
        /// Gets the figure determined as inspection value if the inspection items are set. 
        /// Be null when the inspection item is empty.
        /// </summary>
        string? InspectionValue { get; }
    }

    /// <summary>
    /// Provides information about a logical operator.
    /// </summary>
    public enum LogicalOperator
    {
        /// <summary>
        /// An operator to calculate the logical product (and) with another condition.
        /// </summary>
        And,
        /// <summary>
        /// An operator to calculate the logical sum (or) with another condition.
        /// </summary>
        Or,
    }
    
    /// <summary>
    /// Provides information about a string comparison operator.
    /// </summary>
    public enum StringComparisonOperator
    {
        /// <summary>
        /// Indicates that two specified strings must be compared for equality.
        /// </summary>
        Equal,

        /// <summary>
        /// Indicates that the two specified strings must be compared for out of 
        /// case (a-z and A-Z) differences, for equality.
        /// </summary>
        EqualOrdinalIgnoreCase,

        /// <summary>
        /// Indicates that the two specified strings must be compared for inequality.
        /// </summary>
        NotEqual,

        /// <summary>
        /// Indicates that the two specified strings must be compared for 
        /// out of case (a-z and A-Z) differences, for inequality.
        /// </summary>
        NotEqualOrdinalIgnoreCase,

        /// <summary>
        /// Indicates that the specified string must be included in the other specified string.
        /// </summary>
        Include,

        /// <summary>
        /// Indicates that the specified string must be included in 
        /// the other specified string for out of case (a-z and A-Z) differences.
        /// </summary>
        IncludeOrdinalIgnoreCase,

        /// <summary>
        /// Indicates that the specified string must not be included in the other specified string.
        /// </summary>
        NotInclude,

        /// <summary>
        /// Indicates that the specified string must not be included in 
        /// the other specified string for out of case (a-z and A-Z) differences.
        /// </summary>
        NotIncludeOrdinalIgnoreCase,

        /// <summary>
        /// Indicates that a specified .NET regular expression.
        /// </summary>
        RegularExpression,
    }
}
#pragma warning restore CA1822
