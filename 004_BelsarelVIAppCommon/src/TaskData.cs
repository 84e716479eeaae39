/*
 * Holds one annotation task's definition, which is saved and loaded with DataContract
 * serialization under the names given in the DataMember attributes. Several members are built
 * lazily from TaskType on first read: the inspector, the processing parameters and the default
 * classification condition. This means TaskType should be set before they are first read. Class
 * edits go through AppendClass, RemoveClass, RenameClass and UpdateClassColor, which keep the
 * classification conditions and the cached colour dictionary in step and then raise ClassUpdated.
 * Changes to the name, training state, annotation colour and processing parameters are reported
 * through the EventHandler properties. The deserialization hooks set a default annotation colour
 * and give palette colours to loaded classes that have none.
 */
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// アノテーションタスクを定義する。
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(CropSegmentedRectProcessor))]
    [KnownType(typeof(CropSegmentedAutoRectProcessor))]
    [KnownType(typeof(CropClassifiedRectProcessor))]
    [KnownType(typeof(CropFixedRectProcessor))]
    [KnownType(typeof(CropNoneProcessor))]
    [KnownType(typeof(CropContourFixedRectProcessor))]
    [KnownType(typeof(MaskSegmentedProcessor))]
    [KnownType(typeof(MaskFixedProcessor))]
    [KnownType(typeof(SegmentationProcessingParameters))]
    [KnownType(typeof(ClassificationProcessingParameters))]
    [KnownType(typeof(TextDetectionProcessingParameters))]
    [KnownType(typeof(ShapeExtractionProcessingParameters))]
    [KnownType(typeof(TaskInspector))]
    [KnownType(typeof(RuleBaseDataList))]
    [KnownType(typeof(ImageProcessingDataList))]
    [KnownType(typeof(ScoreMapProcessingDataList))]
    [KnownType(typeof(ShapeExtractionDataList))]
    [KnownType(typeof(AlignmentDataList))]
    [KnownType(typeof(LuminanceClassificationDataList))]
    public class TaskData
    {
        /// <summary>
        /// γの既定値。
        /// </summary>
        [IgnoreDataMember]
        public const double DefaultGammaValue = 2.0;
        /// <summary>
        /// 差分画像テンプレートのファイル名。
        /// </summary>
        [IgnoreDataMember]
        public const string DifferenceTemplateImageFileName = "DifferenceTemplate.png";
        /// <summary>
        /// 固定マスク画像テンプレートのファイル名。
        /// </summary>
        [IgnoreDataMember]
        public const string FixedMaskTemplateImageFileName = "FixedMaskTemplate.png";

        /// <summary>
        /// Serialized from the field, so loading writes the name directly and does not raise
        /// TaskNameUpdated.
        /// </summary>
        [DataMember(Name = "name")]
        private string _Name;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public string Name
        {
            get => _Name;
            set
            {
                // Assigning the current value again raises no event.
                if (_Name == value)
                {
                    return;
                }

                var oldName = _Name;
                _Name = value;

                // The event carries the name that was replaced, so handlers can find entries that
                // still use the old name.
                TaskNameUpdated?.Invoke(this, new RenameTaskEventArgs(this, oldName));
            }
        }

        /// <summary>
        /// Because the field is the data member, loading a task does not run the setter below, and
        /// a saved Epoch is not reset.
        /// </summary>
        [DataMember(Name = "type")]
        private TaskType _TaskType;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public TaskType TaskType
        {
            get => _TaskType;
            set
            {
                // Every set, even one to the same type, resets Epoch for the learned types listed
                // below. Other types leave Epoch unchanged.
                _TaskType = value;
                switch (value)
                {
                    case TaskType.Classification:
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                        TrainingParameters.Epoch = TrainingParameters.DefaultEpoch;
                        break;

                    case TaskType.AnomalyDetection:
                        TrainingParameters.Epoch = TrainingParameters.DefaultAnomalyDetectionEpoch;
                        break;
                }
            }
        }
        /// <summary>
        /// 取得する。
        /// </summary>
        [IgnoreDataMember]
        public TaskCategory TaskCategory => TaskType.GetCategory();

        /// <summary>
        /// 取得する。
        /// </summary>
        public int TrainableImageCount
        {            
            get
            {
                // Only the learned types need images. For example, a Detection task reports 2 and
                // an AnomalyDetection task reports 30. Every other type reports 0.
                switch (TaskType)
                {
                    case TaskType.Classification:
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                        return 2;

                    case TaskType.AnomalyDetection:
                        {
                            return 30;
                        }
                }

                return 0;
            }
        }
              
        /// <summary>
        /// DataContractSerializer does not run initializers, so after loading this holds whatever
        /// the data supplied.
        /// </summary>
        [DataMember(Name = "trainingParameters")]
        public TrainingParameters TrainingParameters { get; set; } = new TrainingParameters();

        [DataMember(Name = "parentTaskName")]
        private string _ParentTaskName;
        /// <summary>
        /// 上位タスク名を取得または設定する。
        /// </summary>
        public string ParentTaskName
        {
            get => _ParentTaskName;
            set
            {
                if (_ParentTaskName != value)
                {
                    _ParentTaskName = value;
                }
            }
        }

        [DataMember(Name = "parentTaskUseClassNames")]
        private IList<string> _ParentTaskUseClassNames;
        /// <summary>
        /// 上位タスクが利用する分類クラス名を取得または設定する。
        /// </summary>
        public IReadOnlyList<string> ParentTaskUseClassNames
        {
            // The getter casts the stored list, so the stored list must also be readable as
            // IReadOnlyList<string>.
            get => (IReadOnlyList<string>)_ParentTaskUseClassNames;
            set
            {
                var oldValue = _ParentTaskUseClassNames;
                // The list is replaced only when the reference differs and either one side is
                // null, the counts differ, or some position holds a different string. A new list
                // with the same contents leaves the old instance in place.
                if ((object)oldValue == value)
                {
                    return;
                }

                if (oldValue == null || value == null)
                {
                    // The value is stored by reference after a cast, so it must also implement
                    // IList<string>, as List<string> and string[] do.
                    _ParentTaskUseClassNames = (IList<string>)value;
                    return;
                }

                if (_ParentTaskUseClassNames.Count != value.Count)
                {
                    _ParentTaskUseClassNames = (IList<string>)value;
                    return;
                }

                // Compares position by position. For example, ["A","B"] against a stored ["B","A"]
                // differs at index 0, so the new list is stored.
                if (value.Where((t, i) => _ParentTaskUseClassNames[i] != t).Any())
                {
                    _ParentTaskUseClassNames = (IList<string>)value;
                }
            }
        }

        /// <summary>
        /// クラス名のリストを取得する。
        /// </summary>
        public IList<string> ClassNames
        {
            get
            {
                var classList = ClassList;

                // Returns null, not an empty list, when there are no classes. Callers use
                // ?.First() to handle this.
                if (classList == null || !classList.Any())
                {
                    return null;
                }

                // A new list is built on each read, so changes to it do not reach the class list.
                return ClassList.Select(data => data.ClassName).ToList();
            }
        }

        /// <summary>
        /// The class list is changed only through AppendClass and RemoveClass. The read-only view
        /// below exposes the same list without copying it.
        /// </summary>
        [DataMember(Name = "classes")]
        private List<ClassData> _ClassList = new List<ClassData>();
        /// <summary>
        /// 分類クラスのデータのリストを取得する。
        /// </summary>
        public IReadOnlyList<ClassData> ClassList => _ClassList;

        [DataMember(Name = "taskInspector")]
        private ITaskInspector _TaskInspector;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public ITaskInspector TaskInspector
        {
            get
            {
                // Once created or assigned, the inspector is kept. Later changes to TaskType do
                // not rebuild it.
                if (_TaskInspector != null)
                {
                    return _TaskInspector;
                }

                _TaskInspector = new TaskInspector();
                {
                    // Every new inspector gets exactly one item. Types without a case below, such
                    // as Detection, get an item with no condition.
                    var item = new TaskInspectionItem();
                    switch (TaskType)
                    {
                        case TaskType.Segmentation:
                        case TaskType.AnomalyDetection:
                        case TaskType.ScoreMapProcessing:
                            item.AppendCondition(new SegmentationInspectionItemCondition());
                            break;

                        case TaskType.Classification:
                        case TaskType.LuminanceClassification:
                            {
                                // With no classes (ClassNames is null) the condition names no class (empty).
                                var c = new ClassificationInspectionItemCondition
                                {
                                    ClassName = ClassNames?.First() ?? string.Empty,
                                };

                                item.AppendCondition(c);
                            }
                            break;

                        case TaskType.ShapeExtraction:
                            item.AppendCondition(new ShapeExtractionInspectionItemCondition());
                            break;

                        case TaskType.TextDetection:
                            item.AppendCondition(new TextDetectionInspectionItemCondition());
                            break;
                    }
                    // The default item is added inside the getter, so the first read of
                    // TaskInspector both creates and fills it.
                    _TaskInspector.AppendItem(item);
                }

                return _TaskInspector;
            }

            set
            {
                _TaskInspector = value;
            }
        }

        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public EventHandler<RenameTaskEventArgs> TaskNameUpdated { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public EventHandler<UpdateClassEventArgs> ClassUpdated { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public EventHandler<UpdateTaskEventArgs> TrainingStatusUpdated { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public EventHandler<UpdateTaskEventArgs> AnnotationColorUpdated { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public EventHandler<UpdateTaskEventArgs> ProcessingParametersValueUpdated { get; set; }

        /// <summary>
        /// Not a data member, so a loaded task always starts with training off.
        /// </summary>
        private bool _IsTraining;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public bool IsTraining
        {
            get => _IsTraining;
            set
            {
                // The TrainingStatusUpdated event fires only on an actual change. The affectResult
                // argument is false.
                if (value == _IsTraining)
                {
                    return;
                }
                
                _IsTraining = value;
                TrainingStatusUpdated?.Invoke(this, new UpdateTaskEventArgs(UpdateTaskEventArgs.UpdateTypes.TrainingStatus, this, false));
            }
        }

        /// <summary>
        /// Not serialized directly. ConvertColorFromString carries it in and out of the saved data.
        /// </summary>
        private Color _AnnotationColor = Color.Red;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [IgnoreDataMember]
        public Color AnnotationColor
        {
            get => _AnnotationColor;
            set
            {
                // Unlike Name and IsTraining, this raises AnnotationColorUpdated on every set,
                // even when the colour is unchanged.
                _AnnotationColor = value;
                AnnotationColorUpdated?.Invoke(this, new UpdateTaskEventArgs(UpdateTaskEventArgs.UpdateTypes.AnnotationColor, this, false));
            }
        }

        /// <summary>
        /// xml出力用に使うhtml形式のカラーコードを取得または設定する。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DataMember(Name = "annotationColor")]
        public string ConvertColorFromString
        {
            // ColorTranslator writes known colours by name and other colours as a hex code. For
            // example, Red is saved as "Red".
            get => ColorTranslator.ToHtml(_AnnotationColor);
            // The setter does not raise AnnotationColorUpdated. Loading therefore restores the
            // colour silently.
            set => _AnnotationColor = ColorTranslator.FromHtml(value);
        }

        /// <summary>
        /// 後処理パラメータの値の更新イベントを発行する。
        /// </summary>
        /// <param name="affectResult"></param>
        public void CallProcessingParametersValueUpdatedEvent(bool affectResult)
        {
            // Handlers learn from affectResult whether the parameter change alters results or only
            // how they are shown.
            ProcessingParametersValueUpdated?.Invoke(this, new UpdateTaskEventArgs(UpdateTaskEventArgs.UpdateTypes.ProcessingParameters, this, affectResult));
        }

        [DataMember(Name = "cropProcessor")]
        public ICropProcessor CropProcessor
        {
            get;
            set;
        }

        [DataMember(Name = "maskProcessor")]
        public IMaskProcessor MaskProcessor
        {
            get;
            set;
        }

        [DataMember(Name = "processingParameters")]
        private IProcessingParameters _ProcessingParameters;
        /// <summary>
        /// Created lazily for the types below. For any other type, null is returned and the switch
        /// runs again on the next read.
        /// </summary>
        public IProcessingParameters ProcessingParameters
        {
            get
            {
                if (_ProcessingParameters != null)
                {
                    return _ProcessingParameters;
                }

                // LuminanceClassification shares the classification parameters. AnomalyDetection
                // and ScoreMapProcessing share the segmentation parameters, which matches how the
                // inspector chooses its conditions.
                switch (TaskType)
                {
                    case TaskType.Classification:
                    case TaskType.LuminanceClassification:
                        _ProcessingParameters = new ClassificationProcessingParameters();
                        break;

                    case TaskType.Segmentation:
                    case TaskType.AnomalyDetection:
                    case TaskType.ScoreMapProcessing:
                        _ProcessingParameters = new SegmentationProcessingParameters();
                        break;

                    case TaskType.TextDetection:
                        _ProcessingParameters = new TextDetectionProcessingParameters();
                        break;

                    case TaskType.ShapeExtraction:
                        _ProcessingParameters = new ShapeExtractionProcessingParameters();
                        break;
                }

                return _ProcessingParameters;
            }
            set
            {
                _ProcessingParameters = value;
            }
        }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "isGrayscale")]
        public bool IsGrayscale { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "resizeSize")]
        public int? ResizeSize { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "applyHistTileSize")]
        public int? ApplyHistTileSize { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "gammaValue")]
        public double? GammaValue { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "useDifference")]
        public bool UseDifference { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "constituteDifferenceImages")]
        public List<string> ConstituteDifferenceImages { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [IgnoreDataMember]
        public string DifferenceTemplateImageFilePath { get; set; }
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [IgnoreDataMember]
        public string FixedMaskTemplateImageFilePath { get; set; }

        /// <summary>
        /// Stored through the property below, so loading sets this field through the property
        /// setter.
        /// </summary>
        private IRuleBaseDataList _RuleBaseDataList;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        [DataMember(Name = "ruleBaseDataList")]
        public IRuleBaseDataList RuleBaseDataList
        {
            get => _RuleBaseDataList;
            set => _RuleBaseDataList = value;
        }

        /// <summary>
        /// 指定した文字列をクラス名として未判定分類クラスを生成して返す。
        /// </summary>
        /// <param name="unknownClassName"></param>
        /// <returns></returns>
        public static ClassData GetUnknownClass(string unknownClassName)
        {
            // The class is given Gray, the same colour GetClassColor returns for any unknown
            // class.
            var classData = new ClassData(
                unknownClassName,
                TaskColor.UnknownColor);

            // Marks the class as unknown, so GetClassColor returns UnknownColor for it whatever
            // colours are stored.
            classData.SetUnknownClass();

            return classData;
        }

        /// <summary>
        /// 新しいクラスを返す。
        /// </summary>
        /// <returns></returns>
        public ClassData GetNewClass()
        {
            // Tries TaskType_0, TaskType_1 and so on, and returns the first name no class uses.
            // For example, with Segmentation_0 and Segmentation_2 present, it returns
            // Segmentation_1.
            string CreateNewClassName()
            {
                var number = 0;
                var className = TaskType.ToString() + "_" + number.ToString(System.Globalization.CultureInfo.CurrentCulture);
                var currentClassNames = ClassList.Select(c => c.ClassName).ToList();

                while (currentClassNames.Contains(className))
                {
                    number++;
                    className = TaskType.ToString() + "_" + number.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }

                return className;
            }

            // The colour comes from the current class count: with two classes the new one gets
            // index 2, which is Blue. The class is not added to the list here. AppendClass must be
            // called for that.
            return new ClassData(
                CreateNewClassName(),
                TaskColor.GetClassColorByIndex(ClassList.Count));
        }

        /// <summary>
        /// 分類クラスの色辞書を取得する。
        /// </summary>
        /// <returns></returns>
        public Dictionary<ClassData, Color> GetClassColors()
        {
            if (_ClassColors != null)
            {
                // The cache is reused whenever the class count matches. RemoveClass clears it, so
                // replacing a class does not keep the old dictionary. UpdateClassColor keeps the
                // colours in step.
                if (ClassList.Count == _ClassColors.Count)
                {
                    return _ClassColors;
                }
            }

            // Rebuilds the cache from each class's own ClassColor. Entries equal to one already
            // added are skipped, and this leaves the dictionary smaller than the class list.
            _ClassColors = new Dictionary<ClassData, Color>();
            foreach (var classData in ClassList)
            {
                if (_ClassColors.ContainsKey(classData))
                {
                    continue;
                }
                _ClassColors.Add(classData, classData.ClassColor);
            }

            return _ClassColors;
        }

        /// <summary>
        /// DataContractSerializer does not run field initializers. Setting Red before members are
        /// read means a task saved without annotationColor still loads as Red. No handlers are
        /// attached at this point, so no event reaches anyone.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            AnnotationColor = Color.Red;
        }

        /// <summary>
        /// デシリアライズ後に実行される。主に後方互換で不正な値になったものを変更する目的。
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            //色の指定が無いClassに色を提案して反映
            for (var i = 0; i < _ClassList.Count; i++)
            {
                // Classes that already have a colour keep it. Only the others are given one.
                if (ClassList[i].IsFoundColor)
                {
                    continue;
                }
                // Each missing colour is chosen by the class's position, so the class at index 2
                // gets Blue. This matches GetNewClass, which would have given index 2 to that
                // class too.
                ClassList[i].UpdateClassColor(TaskColor.GetClassColorByIndex(i));
            }
        }

        /// <summary>
        /// 負荷軽減のために登録で一度だけ取得した色を保持しておく。
        /// </summary>
        [NonSerialized]
        private Dictionary<ClassData, Color> _ClassColors;

        /// <summary>
        /// 指定したタスクに親が設定されているかを判定し、結果を返す。
        /// </summary>
        /// <returns></returns>
        public bool HasParent()
        {
            // The answer depends only on TaskType. ParentTaskName is not looked at, and every type
            // except Alignment and ImageProcessing counts as having a parent.
            switch (TaskType)
            {
                case TaskType.Alignment:
                case TaskType.ImageProcessing:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 分類クラスを追加する。
        /// </summary>
        /// <param name="classData"></param>
        public void AppendClass(ClassData classData)
        {
            if (classData == null)
            {
                throw new ArgumentNullException(nameof(classData));
            }

            // Duplicates are not rejected. The colour cache is not touched, so GetClassColors sees
            // the count change and rebuilds it.
            _ClassList.Add(classData);

            ClassUpdated?.Invoke(this, new UpdateClassEventArgs(UpdateTaskEventArgs.UpdateTypes.AppendClass, this, classData));
        }

        /// <summary>
        /// 分類クラスを削除する。
        /// </summary>
        /// <param name="classData"></param>
        public void RemoveClass(ClassData classData)
        {
            if (classData == null)
            {
                throw new ArgumentNullException(nameof(classData));
            }

            // Removing a class that is not in the list does nothing and raises no event.
            if (!_ClassList.Contains(classData))
            {
                return;
            }

            _ClassList.Remove(classData);
            // Dropped so that the next GetClassColors call rebuilds it from the remaining classes.
            _ClassColors = null;

            //クラスリストから削除されたクラスと紐づいている検査SSの更新を行う
            foreach (var item in TaskInspector.Items)
            {
                foreach (var condition in item.Conditions)
                {
                    {
                        if (condition is ClassificationInspectionItemCondition c)
                        {
                            // Every classification condition is moved to the first remaining
                            // class, not only those that named the removed one. With no class
                            // left (ClassNames is null) it names no class (empty).
                            c.ClassName = ClassNames?.First() ?? string.Empty;
                            continue;
                        }
                    }
                }
            }

            // Raised only after the list and the conditions are updated, so handlers see the final
            // state.
            ClassUpdated?.Invoke(this, new UpdateClassEventArgs(UpdateTaskEventArgs.UpdateTypes.RemoveClass, this, classData));
        }

        /// <summary>
        /// 指定したデータ(クラス)や古いクラス名が登録された種別を再帰的に探し、指定された名前に変更する。
        /// </summary>
        /// <param name="classData"></param>
        /// <param name="className"></param>
        public void RenameClass(ClassData classData, string className)
        {
            if (classData == null)
            {
                throw new ArgumentNullException(nameof(classData));
            }

            // The old name is captured before UpdateClassName runs, because it is needed
            // afterwards to find matching conditions and to fill the event.
            var oldClassName = classData != null ? classData.ClassName : default;

            classData.UpdateClassName(className);
  
            //クラス名の変更で不整合が発生した分類結果検査を更新
            foreach (var item in TaskInspector.Items)
            {
                foreach (var condition in item.Conditions)
                {
                    {
                        // Only conditions that named the old class are renamed. Others keep their
                        // class names.
                        if (condition is ClassificationInspectionItemCondition c)
                        {
                            if (c.ClassName == oldClassName)
                            {
                                c.ClassName = className;
                            }
                            continue;
                        }
                    }
                }
            }

            // Uses RenameClassEventArgs, so handlers receive both the class and its previous name.
            ClassUpdated?.Invoke(this, new RenameClassEventArgs(this, classData, oldClassName));
        }

        /// <summary>
        /// 分類クラスの色を設定する。
        /// </summary>
        /// <param name="classData"></param>
        /// <param name="color"></param>
        public void UpdateClassColor(ClassData classData, Color color)
        {
            if (classData == null)
            {
                throw new ArgumentNullException(nameof(classData));
            }

            // The class and the cache are both updated, so GetClassColors returns the new colour
            // without a rebuild. The indexer also adds the class to the cache if it is missing.
            classData.UpdateClassColor(color);
            if (_ClassColors != null)
            {
                _ClassColors[classData] = color;
            }

            ClassUpdated?.Invoke(this, new UpdateClassEventArgs(UpdateTaskEventArgs.UpdateTypes.ClassColors, this, classData));
        }
    }
}
