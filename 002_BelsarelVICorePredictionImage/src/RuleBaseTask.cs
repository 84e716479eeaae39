/*
 * Runs one rule-based prediction step on an image and turns the rule results into task outputs.
 * Process first preprocesses the input buffers with the task's mask and crop processors, then
 * builds rule input data from each buffer and runs the rule base data list over it. It then sorts
 * each result by its concrete type: image processing, score map, shape extraction or luminance
 * classification. Each result either replaces or annotates the buffer it came from and adds a
 * region to the single task output kept under this task's Name in the shared taskOutputs list.
 * When a step fails, the rule outputs and buffers are disposed and the exception is thrown again.
 */
namespace Belsarel.VI.Core.Prediction.Image
{
    using Belsarel.VI.Core.Data;
    using Belsarel.VI.Core.Engine;
    using Belsarel.VI.Core.Logging;
    using Belsarel.VI.Core.Prediction.Image.Inspection;
    using Belsarel.VI.Core.Prediction.Image.Output;
    using Belsarel.VI.Core.Prediction.Image.Preprocessing;
    using Belsarel.VI.Core.Prediction.Image.RuleBase;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// 하나의 태스크의 정의와 수행 파이프라인입니다.
    /// 룰베이스 기반의 예측을 수행하는 태스크입니다.
    /// </summary>
    [KnownType(typeof(MaskSegmentedProcessor))]
    [KnownType(typeof(MaskFixedProcessor))]
    [KnownType(typeof(CropSegmentedRectProcessor))]
    [KnownType(typeof(CropSegmentedAutoRectProcessor))]
    [KnownType(typeof(CropClassifiedRectProcessor))]
    [KnownType(typeof(CropFixedRectProcessor))]
    [KnownType(typeof(CropNoneProcessor))]
    [KnownType(typeof(CropContourFixedRectProcessor))]
    [KnownType(typeof(TaskInspector))]
    [KnownType(typeof(RuleBaseDataList))]
    [KnownType(typeof(RuleBase.ImageProcessing.ImageProcessingDataList))]
    [KnownType(typeof(RuleBase.ScoreMapProcessing.ScoreMapProcessingDataList))]
    [KnownType(typeof(RuleBase.ShapeExtraction.ShapeExtractionDataList))]
    [KnownType(typeof(RuleBase.Alignment.AlignmentDataList))]
    [KnownType(typeof(RuleBase.LuminanceClassification.LuminanceClassificationDataList))]
    [Serializable]
    [DataContract]
    public class RuleBaseTask : ImageProcessingTask
    {
        #region Private Fields

        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private bool _DisposedValue;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// 룰 베이스 데이터 목록을 나타냅니다.
        /// </summary>
        [DataMember(Name = "ruleBaseDataList")]
        public IRuleBaseDataList RuleBaseDataList { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="ruleBaseDataList">룰 베이스 데이터 목록을 나타내는 <see cref="IRuleBaseDataList" />의 인스턴스입니다.</param>
        /// <param name="maskProcessor">마스크 처리기를 나타내는 <see cref="IMaskProcessor" />의 인스턴스입니다.</param>
        /// <param name="cropProcessor">크롭 처리기를 나타내는 <see cref="ICropProcessor" />의 인스턴스입니다.</param>
        /// <param name="fixedMaskImageFilePath">고정 마스크 이미지 파일 경로를 나타내는 <see langword="String" />의 인스턴스입니다.</param>
        /// <param name="name">태스크 이름을 나타내는 <see langword="String" />의 인스턴스입니다.</param>
        /// <param name="taskInspector">예측 결과 검사자 객체입니다.</param>
        public RuleBaseTask(IRuleBaseDataList ruleBaseDataList, IMaskProcessor maskProcessor, ICropProcessor cropProcessor, string fixedMaskImageFilePath, string name, ITaskInspector taskInspector)
            : base(maskProcessor, cropProcessor, fixedMaskImageFilePath, name)
        {
            RuleBaseDataList = ruleBaseDataList;
            // Process reads Inspector through a null-conditional call, so a null inspector just
            // leaves InspectionOutput null.
            Inspector = taskInspector;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// 이미지 프로세싱 태스크의 전처리부터 룰 베이스 후처리 수행까지의 과정을 실행합니다.
        /// 이 메소드는 원본 이미지로부터 생성된 처리 이미지 버퍼를 입력 받은 다음 태스크 내부에 정의된 작업 순서에 따라 처리 이미지 버퍼를 순차적으로 처리합니다.
        /// 이미지 예측이 성공적으로 수행되면 그 결과를 반환하고 실패하는 경우 <see langword="null"/>입니다.
        /// </summary>
        /// <param name="originalImage">예측 작업을 수행할 <see cref="IImage"/>의 인스턴스입니다.</param>
        /// <param name="imageBuffers">태스크 처리 대상 원본 처리 이미지 버퍼 목록입니다.</param>
        /// <param name="taskOutputs">예측 수행에 대한 결과를 생성할 이미지 예측 결과 목록입니다.</param>
        /// <param name="preprocessingImageBuffers">전처리 결과가 포함된 처리 이미지 버퍼 목록입니다.</param>
        /// <returns>예측 수행 성공 시 결과가 포함된 처리 이미지 버퍼 목록, 실패하는 경우에는 <see langword="null"/>입니다.</returns>
        public override IList<ProcessingImageBuffer> Process(IImage originalImage, IReadOnlyList<ProcessingImageBuffer> imageBuffers, IList<ITaskOutput> taskOutputs, List<ProcessingImageBuffer> preprocessingImageBuffers = default)
        {
            // 파라미터 체크
            if (originalImage == null)
            {
                // Null arguments are rejected before any logging or preprocessing, so nothing has
                // been created yet that would need disposing.
                throw new ArgumentNullException();
            }

            if (imageBuffers == null)
            {
                throw new ArgumentNullException();
            }

            if (taskOutputs == null)
            {
                throw new ArgumentNullException();
            }

            // Captured before preprocessing, so the StartTime to EndTime span written at the end
            // covers preprocessing, rule processing and inspection.
            var startTime = DateTime.Now;
            // Declared outside the try so that the outer catch can dispose whatever buffers
            // preprocessing already produced.
            List<ProcessingImageBuffer> outProcessingImageBuffers = default;
            try
            {
                LogManager.Logger.Debug("태스크 실행");
                // Covers the whole original image; it is used only to test whether an unrotated
                // ROI lies entirely inside the image.
                var rect = new System.Drawing.Rectangle(0, 0, originalImage.Width, originalImage.Height);

                // 전처리
                var preprocessor = new Preprocessor(MaskProcessor, CropProcessor);
                // Every later step works on these buffers and never on imageBuffers directly.
                outProcessingImageBuffers = preprocessor.PreprocessImage(originalImage, imageBuffers);

                // 전처리 결과를 받을 목록이 전달되었고 전처리 된 처리 이미지 버퍼 목록이 있으면,
                // 전처리 된 처리 이미지 버퍼 목록을 파라미터에 전달된 인스턴스에 추가합니다.
                if (preprocessingImageBuffers != default && outProcessingImageBuffers != default)
                {
                    // The caller receives cloned images with copied bounding boxes. Output and
                    // MaskImage are not copied, and null buffers are skipped. Later replacement or
                    // disposal of the working buffers therefore leaves the caller's list intact,
                    // and the outer catch does not dispose these clones.
                    preprocessingImageBuffers.AddRange(outProcessingImageBuffers
                        .Where(processingImageBuffer => processingImageBuffer != default)
                        .Select(processingImageBuffer =>
                            new ProcessingImageBuffer(processingImageBuffer.Image.Clone())
                            {
                                BoundingBox = new BoundingBox
                                {
                                    Angle = processingImageBuffer.BoundingBox.Angle,
                                    Rect = processingImageBuffer.BoundingBox.Rect,
                                },
                            }));
                }

                LogManager.Logger.Debug("전처리 완료");

                // 룰 베이스
                LogManager.Logger.Debug("룰 베이스 프로세스 실행");
                // A null result from preprocessing ends the method with null before any rule
                // processing. This matches the documented return value for failure.
                if (outProcessingImageBuffers == null)
                {
                    return default;
                }

                // Keyed by image instance, so each rule output's InputImage leads back to the
                // buffer it was built from. Two buffers holding the same image instance would make
                // ToDictionary throw.
                var roiImageDictionary = outProcessingImageBuffers.ToDictionary(imageBuffer => imageBuffer.Image);
                if (!roiImageDictionary.Keys.Any())
                {
                    // An empty buffer list also returns null, and no task output is added.
                    return default;
                }

                // Declared outside the inner try so that the inner catch can dispose the outputs.
                // If Process throws partway through the second Select, the list is still null and
                // nothing is disposed there.
                List<IRuleBaseOutputData> ruleBaseOutputDataList = default;
                try
                {
                    LogManager.Logger.Debug("룰 베이스 추론 수행 시작");
                    // The first ToList creates input data for every buffer before any rule
                    // processing runs. Outputs keep the same order as the buffers.
                    ruleBaseOutputDataList = outProcessingImageBuffers
                                                            .Select(processingImageBuffer => RuleBaseDataList.CreateInputData(processingImageBuffer)).ToList()
                                                            .Select(ruleBaseInputData => RuleBaseDataList.Process(ruleBaseInputData)).ToList();
                    LogManager.Logger.Debug("룰 베이스 추론 수행 종료");

                    // Each case writes into the one task output found under Name and creates it on
                    // first use. The type of output created therefore depends on which kind of
                    // result is handled first.
                    foreach (var ruleBaseOutputData in ruleBaseOutputDataList)
                    {
                        switch (ruleBaseOutputData)
                        {
                            // 이미지 프로세싱 출력물
                            case RuleBase.ImageProcessing.ImageProcessingOutputData imageProcessingOutputData:
                                // The buffer is looked up before it is replaced below, because the
                                // refresh copies its output, box, mask state and mask.
                                var roiImage = roiImageDictionary[imageProcessingOutputData.InputImage];
                                // Both reverts run before masking and cloning, so the fill and the
                                // refreshed buffer both use the reverted image.
                                imageProcessingOutputData.RevertSize();
                                imageProcessingOutputData.RevertChannels();

                                // 이미지 프로세싱 이후 마스킹 수행
                                if (MaskProcessor != default && MaskProcessor.MaskColor != default && roiImage.MaskImage != default)
                                {
                                    // Masking runs only when a mask processor, a mask color and a
                                    // buffer mask all exist. The fill uses the inverted mask, so
                                    // the mask color goes to the region the buffer's mask leaves
                                    // out.
                                    var color = Masker.GetColor(MaskProcessor.MaskColor);
                                    // The inverted mask is a temporary image and is disposed as
                                    // soon as the fill is done.
                                    using (var invertedMaskImage = roiImage.MaskImage.CreateBitwiseNotImage())
                                    {
                                        imageProcessingOutputData.Image.FillMaskImage(invertedMaskImage, color);
                                    }
                                }

                                // 이미지 프로세싱 이후 리프레시
                                var roiImageRefresh = new ProcessingImageBuffer(imageProcessingOutputData.Image.Clone())
                                {
                                    Output = roiImage.Output?.Clone(),
                                    BoundingBox = new BoundingBox
                                    {
                                        Angle = roiImage.BoundingBox.Angle,
                                        Rect = roiImage.BoundingBox.Rect,
                                    },
                                    IsMasked = roiImage.IsMasked,
                                    MaskImage = roiImage.MaskImage?.Clone(),
                                };
                                // The refreshed buffer is appended at the end and the old one is
                                // removed, so the list order changes. All values are read from
                                // roiImage before it is disposed on the next lines.
                                outProcessingImageBuffers.Add(roiImageRefresh);
                                outProcessingImageBuffers.Remove(roiImage);
                                roiImage.Dispose();

                                // An existing entry with this Name that is not a TaskOutput yields
                                // null here, so a second entry is added. An image processing
                                // result contributes no region, only the entry itself.
                                var imageProcessingTaskOutput = taskOutputs.FirstOrDefault(item => item.Name == Name) as TaskOutput;
                                if (imageProcessingTaskOutput == default)
                                {
                                    imageProcessingTaskOutput = new TaskOutput
                                    {
                                        Name = Name,
                                        ChildTaskNames = Children?.Select(child => child.Name),
                                    };
                                    taskOutputs.Add(imageProcessingTaskOutput);
                                }

                                // Safe to dispose here because its image was cloned into the
                                // refreshed buffer.
                                imageProcessingOutputData.Dispose();
                                break;

                            // 스코어 맵 프로세싱 출력물
                            case RuleBase.ScoreMapProcessing.ScoreMapProcessingOutputData scoreMapProcessingOutputData:
                                // Score maps are brought back to ROI size before the pasting math
                                // below, which uses ROI width and height.
                                scoreMapProcessingOutputData.RevertSize();

                                // A new entry is sized to the original image, since every score
                                // map region is placed in original-image coordinates.
                                var segmentationTaskOutput = taskOutputs.FirstOrDefault(item => item.Name == Name) as SegmentationTaskOutput;
                                if (segmentationTaskOutput == default)
                                {
                                    segmentationTaskOutput = new SegmentationTaskOutput
                                    {
                                        Name = Name,
                                        ChildTaskNames = Children?.Select(child => child.Name),
                                        Width = originalImage.Width,
                                        Height = originalImage.Height,
                                    };
                                    taskOutputs.Add(segmentationTaskOutput);
                                }

                                // The region's ROI copies the source buffer's bounding box. Its X,
                                // Y, Width, Height and Angle drive the clipping below.
                                var region = new SegmentationRegionOutput
                                {
                                    ROI = new BoundingBox
                                    {
                                        Angle = roiImageDictionary[scoreMapProcessingOutputData.InputImage].BoundingBox.Angle,
                                        Rect = roiImageDictionary[scoreMapProcessingOutputData.InputImage].BoundingBox.Rect,
                                    },
                                };
                                // Holds clones of the final score maps for the buffer's
                                // ImageSegmenterOutput, kept apart from the images disposed in
                                // this loop.
                                var dictionaryScoreMap = new Dictionary<string, IImage>();
                                foreach (var name2ScoreMapKVP in scoreMapProcessingOutputData.ScoreMaps)
                                {
                                    var scoreMap = name2ScoreMapKVP.Value;

                                    // 점수 맵 원본 이미지 로테이션상의 위치 기반으로 패스팅
                                    if (region.ROI.Angle == 0)
                                    {
                                        // An unrotated ROI that reaches past the image is clipped
                                        // by zeroing the outside part. Example: original width
                                        // 100, ROI X=90, Y=0, W=20, H=10. Then pasteX=0 and
                                        // pasteY=0, cropWidth=100-90=10 and cropHeight=10. Columns
                                        // 0–9 are copied into a zeroed map, and columns 10–19 stay
                                        // zero.
                                        if (!rect.Contains(region.ROI.Rect))
                                        {
                                            // A negative ROI origin shifts the copied area inward.
                                            // For example, X=-5 gives pasteX=5, which skips the
                                            // five columns left of the image.
                                            var pasteX = region.ROI.X < 0 ? -region.ROI.X : 0;
                                            var pasteY = region.ROI.Y < 0 ? -region.ROI.Y : 0;
                                            var cropWidth = Math.Min((region.ROI.Width + region.ROI.X) > originalImage.Width ? originalImage.Width - region.ROI.X : region.ROI.Width, originalImage.Width);
                                            var cropHeight = Math.Min((region.ROI.Height + region.ROI.Y) > originalImage.Height ? originalImage.Height - region.ROI.Y : region.ROI.Height, originalImage.Height);

                                            IImage pastedImage = default;
                                            try
                                            {
                                                pastedImage = scoreMap.CreateZeroedImage();
                                                using (var croppedImage = scoreMap.Crop(pasteX, pasteY, cropWidth, cropHeight))
                                                {
                                                    pastedImage.PasteImage(croppedImage, pasteX, pasteY, default);
                                                    // scoreMap now refers to the new pasted image. The
                                                    // loop disposes it later through the ReferenceEquals
                                                    // check, so the catch below disposes it only on
                                                    // failure.
                                                    scoreMap = pastedImage;
                                                }
                                            }
                                            catch
                                            {
                                                pastedImage?.Dispose();

                                                throw;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A rotated ROI is always pasted at its position and
                                        // angle onto a zeroed image of the original image's size,
                                        // then cropped back to the rotated rectangle, so only the
                                        // part inside the original image is kept.
                                        IImage pastedImage = default;
                                        try
                                        {
                                            pastedImage = originalImage.CreateZeroedImage(scoreMap.ChannelNum);
                                            pastedImage.PasteRotatedImage(scoreMap, region.ROI.X, region.ROI.Y, region.ROI.Angle);
                                            scoreMap = pastedImage.CropRotatedRect(region.ROI);
                                        }
                                        finally
                                        {
                                            // The full-size intermediate is disposed whether or
                                            // not the paste succeeds. Only the result of
                                            // CropRotatedRect is kept in scoreMap.
                                            pastedImage?.Dispose();
                                        }
                                    }

                                    // 점수 맵 마스킹
                                    var mask = roiImageDictionary[scoreMapProcessingOutputData.InputImage].MaskImage;
                                    // When the ROI lies fully inside an unrotated image, scoreMap
                                    // is still the output data's own map, and the mask is combined
                                    // into that image itself.
                                    if (mask != default)
                                    {
                                        scoreMap.BitwiseAnd(mask);
                                    }

                                    // The class score map is stored as BMP-encoded bytes, so it
                                    // does not depend on the image disposed below.
                                    var classOutput = new SegmentationClassOutput
                                    {
                                        ClassName = name2ScoreMapKVP.Key,
                                        ScoreMap = new ScoreMap(scoreMap.ToBytes(".bmp")),
                                    };

                                    region.Classes.Add(classOutput);
                                    // A clone is stored because scoreMap may be disposed on the
                                    // next lines, and the output data's maps are disposed after
                                    // the loop.
                                    dictionaryScoreMap.Add(name2ScoreMapKVP.Key, scoreMap.Clone());
                                    // Only images created in this loop are disposed here. The
                                    // original maps belong to the output data and are released
                                    // with it below.
                                    if (!ReferenceEquals(scoreMap, name2ScoreMapKVP.Value))
                                    {
                                        scoreMap.Dispose();
                                    }
                                }

                                segmentationTaskOutput.Regions.Add(region);
                                // The buffer's output is replaced by the collected score map
                                // clones.
                                roiImageDictionary[scoreMapProcessingOutputData.InputImage].Output = new ImageSegmenterOutput
                                {
                                    ScoreMaps = dictionaryScoreMap,
                                };

                                scoreMapProcessingOutputData.Dispose();
                                break;

                            // 형상 추출 출력물
                            case RuleBase.ShapeExtraction.ShapeExtractionOutputData shapeExtractionOutputData:
                                // Shape extraction output data is not disposed, because the buffer
                                // keeps it as its Output below.
                                var shapeExtractionTaskOutput = taskOutputs.FirstOrDefault(item => item.Name == Name) as ShapeExtractionTaskOutput;
                                if (shapeExtractionTaskOutput == default)
                                {
                                    shapeExtractionTaskOutput = new ShapeExtractionTaskOutput
                                    {
                                        Name = Name,
                                        ChildTaskNames = Children?.Select(child => child.Name),
                                        Width = originalImage.Width,
                                        Height = originalImage.Height
                                    };
                                    taskOutputs.Add(shapeExtractionTaskOutput);
                                }

                                var shapeRegion = new ShapeExtractionRegionOutput
                                {
                                    ROI = new BoundingBox
                                    {
                                        Angle = roiImageDictionary[shapeExtractionOutputData.InputImage].BoundingBox.Angle,
                                        Rect = roiImageDictionary[shapeExtractionOutputData.InputImage].BoundingBox.Rect
                                    },
                                    Blobs = shapeExtractionOutputData.ContourList.ToBlobList(),
                                    ContourOutputs = shapeExtractionOutputData.ContourList.Contours.Select(contour => new ContourOutput(contour)).ToList()
                                };
                                shapeExtractionTaskOutput.Regions.Add(shapeRegion);
                                // The buffer now holds the output data itself, and with it the
                                // contour list used to build the region.
                                roiImageDictionary[shapeExtractionOutputData.InputImage].Output = shapeExtractionOutputData;
                                break;

                            // 휘도 분류 출력물
                            case RuleBase.LuminanceClassification.LuminanceClassificationOutputData luminanceClassificationOutputData:
                                // A new dictionary is built for the scores, so the buffer's
                                // classifier output does not hold the histogram's own dictionary.
                                var processingImageBuffer = roiImageDictionary[luminanceClassificationOutputData.InputImage];
                                var imageClassifierOutput = new ImageClassifierOutput
                                {
                                    Scores = luminanceClassificationOutputData.ClassifierHistogram.ClassNameScoreDictionary.ToDictionary(score => score.Key, score => score.Value)
                                };
                                processingImageBuffer.Output = imageClassifierOutput;
                                var classificationTaskOutput = taskOutputs.FirstOrDefault(item => item.Name == Name) as ClassificationTaskOutput;
                                if (classificationTaskOutput == default)
                                {
                                    classificationTaskOutput = new ClassificationTaskOutput
                                    {
                                        Name = Name,
                                        ChildTaskNames = Children?.Select(child => child.Name),
                                    };
                                    taskOutputs.Add(classificationTaskOutput);
                                }

                                var regionOutput = new ClassificationRegionOutput
                                {
                                    ROI = new BoundingBox
                                    {
                                        Angle = roiImageDictionary[luminanceClassificationOutputData.InputImage].BoundingBox.Angle,
                                        Rect = roiImageDictionary[luminanceClassificationOutputData.InputImage].BoundingBox.Rect
                                    }
                                };
                                // Each class score also becomes a class entry of this region in
                                // the task output.
                                var classificationClassOutputList = luminanceClassificationOutputData.ClassifierHistogram.ClassNameScoreDictionary.Select(classNameScore => new ClassificationClassOutput { ClassName = classNameScore.Key, Score = classNameScore.Value }).ToList();
                                foreach (var classificationClassOutput in classificationClassOutputList)
                                {
                                    regionOutput.Classes.Add(classificationClassOutput);
                                }

                                classificationTaskOutput.Regions.Add(regionOutput);
                                // Safe to dispose because the scores were copied into new
                                // dictionaries and class entries.
                                luminanceClassificationOutputData.Dispose();
                                break;

                            // 지원하지 않는 타입
                            default:
                                // Any other output type stops processing. The inner catch then
                                // disposes every rule output and throws again.
                                throw new NotSupportedException();
                        }
                    }

                    // Inspection and timing run only when an entry under Name can be read as a
                    // TaskOutput. The inspector evaluates all regions gathered from every buffer
                    // together.
                    var imageProcessingTaskOutput2 = taskOutputs.FirstOrDefault(item => item.Name == Name) as TaskOutput;
                    if (imageProcessingTaskOutput2 != default)
                    {
                        LogManager.Logger.Information($"결과 판정 시작: {Name}");

                        // 검사자 평가
                        imageProcessingTaskOutput2.InspectionOutput = Inspector?.Evaluate(imageProcessingTaskOutput2);

                        LogManager.Logger.Information($"결과 판정 종료: {Name}");

                        // Times are set only after inspection has finished, so the span includes
                        // evaluation.
                        imageProcessingTaskOutput2.StartTime = startTime;
                        imageProcessingTaskOutput2.EndTime = DateTime.Now;
                    }
                }
                catch (Exception e)
                {
                    // Every rule output in the list is disposed before the exception is thrown
                    // again, including outputs a case may already have released.
                    LogManager.Logger.Error(e.Message, e);

                    if (ruleBaseOutputDataList != default)
                    {
                        foreach (var ruleBaseOutputData in ruleBaseOutputDataList)
                        {
                            ruleBaseOutputData.Dispose();
                        }
                    }

                    // Throwing again passes control to the outer catch, which logs the same error
                    // a second time and disposes the buffers.
                    throw;
                }

                LogManager.Logger.Debug("룰 베이스 프로세스 실행 성공");

                // Holds the refreshed or annotated buffers, and the caller is responsible for
                // disposing them.
                return outProcessingImageBuffers;
            }
            catch (Exception e)
            {
                // Reached for failures in preprocessing and for exceptions thrown again by the
                // inner catch. The buffers are disposed because the exception means they are never
                // returned.
                LogManager.Logger.Error(e.Message, e);
                if (outProcessingImageBuffers != default)
                {
                    foreach (var outProcessingImageBuffer in outProcessingImageBuffers)
                    {
                        outProcessingImageBuffer.Dispose();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// 이 태스크의 워밍업을 수행합니다.
        /// </summary>
        /// <param name="imageChannelNum">입력되는 이미지의 채널 수를 나타내는 <see langword="int"/>의 값입니다.</param>
        public override void Warmup(int imageChannelNum)
        {
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// 이 태스크에서 참조하는 엔진 외부의 리소스 해제를 수행합니다.
        /// </summary>
        /// <param name="disposing">관리 상태 리소스 해제 여부를 나타내는 <see langword="Boolean"/>의 값입니다.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (_DisposedValue)
            {
                return;
            }

            // Setting the flag is the only state this method changes, and the disposing argument
            // is not read.
            _DisposedValue = true;
        }

        #endregion Protected Methods
    }
}
