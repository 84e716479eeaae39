/*
 * Wraps one inspection-item condition entity so a view can bind to and edit it, with the
 * condition's concrete kind (segmentation, classification, shape extraction or text detection)
 * choosing which properties take effect. Each editable setter writes its value into the wrapped
 * entity first, then updates its own backing field, then calls the notification callback given to
 * the constructor. Operators are shown as display strings, such as "≥" or a resource text, and are
 * mapped back to their enum values through three lookup tables. The constructor fills the
 * text-operator table and then calls Initialize, which copies the entity's current values in
 * through the same setters.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    /// <summary>
    /// Holds the shared condition entity by reference, so every edit made through a setter is
    /// already in the entity the caller passed in; there is no separate save step.
    /// </summary>
    public class EditTaskInspectionItemConditionViewModel : BindableBase
    {
        public int Id => Entity.Id;
        /// <summary>
        /// Each of these four strings joins a fixed prefix to the entity Id, so an entity with Id 3
        /// yields "Segmentation3", "Classification3", "ShapeExtraction3" and "TextDetection3".
        /// </summary>
        public string SegmentationConditionId => "Segmentation" + Id.ToString();
        public string ClassificationConditionId => "Classification" + Id.ToString();
        public string ShapeExtractionConditionId => "ShapeExtraction" + Id.ToString();
        public string TextDetectionConditionId => "TextDetection" + Id.ToString();

        public ITaskInspectionItemCondition Entity => condition;

        #region セグメンテーション
        bool isSegmentation;
        public bool IsSegmentation
        {
            get => isSegmentation;
            set => SetProperty(ref isSegmentation, value);
        }

        /// <summary>
        /// The field keeps the last accepted threshold even while no operator is chosen; the getter
        /// hides it instead of clearing it.
        /// </summary>
        double? segmentationLowerThreshold;
        public double? SegmentationLowerThreshold
        {
            // Returns null whenever the operator is null or empty. For example, a stored 0.5 reads
            // as null until ">" is chosen, and then reads as 0.5 again because the operator setter
            // raises a change for this property.
            get => string.IsNullOrEmpty(segmentationLowerThresholdOperator) ? default : segmentationLowerThreshold;
            set
            {
                // A null value, such as from a cleared input box, is ignored: the entity and the
                // field keep their old threshold and no notification is sent.
                if (value != null)
                {
                    if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                    {
                        segmentationInspectionItemCondition.LowerThreshold = (double)value;
                        // Stores the value read back from the entity rather than the incoming
                        // value, so the field matches whatever the entity actually holds.
                        SetProperty(ref segmentationLowerThreshold, segmentationInspectionItemCondition.LowerThreshold);
                    }
                    // This call sits outside the type check, so it also runs when the condition is
                    // not a segmentation condition.
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string segmentationLowerThresholdOperator;
        /// <summary>
        /// Takes one of the display symbols from LowerThresholdOperators, where the empty string
        /// means no lower bound.
        /// </summary>
        public string SegmentationLowerThresholdOperator
        {
            get => segmentationLowerThresholdOperator;
            set
            {
                if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                {
                    // Null and empty both clear the entity's operator, and the field is normalised
                    // to null. Any other string is matched back to its enum through
                    // comparisonSizeLimitedOperators; a string that is not one of the four symbols
                    // makes First throw InvalidOperationException.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        segmentationInspectionItemCondition.LowerThresholdOperator = null;
                    }
                    else
                        segmentationInspectionItemCondition.LowerThresholdOperator = comparisonSizeLimitedOperators.First(item => item.Value == value).Key;
                }
                // Runs even when the condition is of another type, so the field can hold an
                // operator that never reached any entity.
                SetProperty(ref segmentationLowerThresholdOperator, value);
                // The threshold getter depends on this operator, so the binding must be told to
                // re-read it, or the threshold field would stay blank or stale after an operator
                // is picked or cleared.
                RaisePropertyChanged(nameof(SegmentationLowerThreshold));
                notifyUpdateParameters?.Invoke();
            }
        }

        double? segmentationUpperThreshold;
        /// <summary>
        /// Works the same way as SegmentationLowerThreshold: hidden while its operator is empty,
        /// with null input ignored.
        /// </summary>
        public double? SegmentationUpperThreshold
        {
            get => string.IsNullOrEmpty(segmentationUpperThresholdOperator) ? default : segmentationUpperThreshold;
            set
            {
                if (value != null)
                {
                    if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                    {
                        segmentationInspectionItemCondition.UpperThreshold = (double)value;
                        SetProperty(ref segmentationUpperThreshold, segmentationInspectionItemCondition.UpperThreshold);
                    }
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string segmentationUpperThresholdOperator;
        /// <summary>
        /// Same mapping as the lower operator; the list offered to the view is
        /// UpperThresholdOperators.
        /// </summary>
        public string SegmentationUpperThresholdOperator
        {
            get => segmentationUpperThresholdOperator;
            set
            {
                if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        segmentationInspectionItemCondition.UpperThresholdOperator = null;
                    }
                    else
                        segmentationInspectionItemCondition.UpperThresholdOperator = comparisonSizeLimitedOperators.First(item => item.Value == value).Key;
                }
                SetProperty(ref segmentationUpperThresholdOperator, value);
                RaisePropertyChanged(nameof(SegmentationUpperThreshold));
                notifyUpdateParameters?.Invoke();
            }
        }

        int? segmentationArea;
        /// <summary>
        /// Integer counterpart of the threshold properties; the (int) cast runs only after the null
        /// check.
        /// </summary>
        public int? SegmentationArea
        {
            get => string.IsNullOrEmpty(segmentationAreaOperator) ? default : segmentationArea;
            set
            {
                if (value != null)
                {
                    if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                    {
                        segmentationInspectionItemCondition.Area = (int)value;
                        SetProperty(ref segmentationArea, segmentationInspectionItemCondition.Area);
                    }
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string segmentationAreaOperator;
        /// <summary>
        /// Unlike the threshold operators, the list offered for this one is AreaOperators, which
        /// holds all four symbols plus the empty entry.
        /// </summary>
        public string SegmentationAreaOperator
        {
            get => segmentationAreaOperator;
            set
            {
                if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        segmentationInspectionItemCondition.AreaOperator = null;
                    }
                    else
                        segmentationInspectionItemCondition.AreaOperator = comparisonSizeLimitedOperators.First(item => item.Value == value).Key;
                }
                SetProperty(ref segmentationAreaOperator, value);
                RaisePropertyChanged(nameof(SegmentationArea));
                notifyUpdateParameters?.Invoke();
            }
        }
        #endregion

        #region テキスト検出
        /// <summary>
        /// Mirrors the segmentation region but writes to a text detection condition, and adds the
        /// text, its comparison operator and the case-insensitivity flag.
        /// </summary>
        bool isTextDetection;
        public bool IsTextDetection
        {
            get => isTextDetection;
            set => SetProperty(ref isTextDetection, value);
        }

        string textDetectionTextOperator;
        /// <summary>
        /// The view shows a text operator and a separate ignore-case flag, while the entity holds a
        /// single enum that combines both, such as PartialMatchOrdinalIgnoreCase.
        /// </summary>
        public string TextDetectionTextOperator
        {
            get => textDetectionTextOperator;
            set
            {
                // If the condition is not a text detection condition, this setter does nothing at
                // all, not even store the field.
                if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    // Reverse lookup by resource text; a value matching none of the five texts
                    // makes First throw InvalidOperationException.
                    var stringComparisonOperator = stringComparisonOperators.First(item => item.Value == value).Key;
                    // The ignore-case option is hidden only for Regex, since the switch below has
                    // no ignore-case variant for it.
                    IsShowTextDetectionOrdinalIgnoreCase = !(stringComparisonOperator == StringComparisonOperator.Regex);
                    // Reads the current flag, so the order matters. If the flag is already true,
                    // choosing the StartsWith text stores StartsWithOrdinalIgnoreCase; if it is
                    // false, plain StartsWith is stored.
                    if (TextDetectionOrdinalIgnoreCase)
                    {
                        // 大文字/小文字を区別しない場合は区別しない演算子にする。
                        switch (stringComparisonOperator)
                        {
                            case StringComparisonOperator.Exact:
                                stringComparisonOperator = StringComparisonOperator.ExactOrdinalIgnoreCase;
                                break;
                            case StringComparisonOperator.PartialMatch:
                                stringComparisonOperator = StringComparisonOperator.PartialMatchOrdinalIgnoreCase;
                                break;
                            case StringComparisonOperator.StartsWith:
                                stringComparisonOperator = StringComparisonOperator.StartsWithOrdinalIgnoreCase;
                                break;
                            case StringComparisonOperator.EndsWith:
                                stringComparisonOperator = StringComparisonOperator.EndsWithOrdinalIgnoreCase;
                                break;
                        }
                    }
                    textDetectionInspectionItemCondition.TextOperator = stringComparisonOperator;
                    // The field keeps the display text, while the entity holds the combined
                    // operator worked out above.
                    SetProperty(ref textDetectionTextOperator, value);
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string textDetectionTargetText;
        public string TextDetectionTargetText
        {
            get => textDetectionTargetText;
            set
            {
                if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    // The text is passed to the entity unchanged, with null and empty strings
                    // included.
                    textDetectionInspectionItemCondition.Text = value;
                    SetProperty(ref textDetectionTargetText, value);
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        bool textDetectionOrdinalIgnoreCase;
        /// <summary>
        /// Setting this flag rewrites the entity's current operator into the matching
        /// case-sensitive or case-insensitive variant; the stored display text is left alone.
        /// </summary>
        public bool TextDetectionOrdinalIgnoreCase
        {
            get => textDetectionOrdinalIgnoreCase;
            set
            {
                if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    // Turning the flag on maps Exact, PartialMatch, StartsWith and EndsWith to
                    // their ignore-case variants. Any other operator, such as Regex or one that is
                    // already an ignore-case variant, is written back unchanged.
                    if (value)
                    {
                        var stringComparisonOperator = textDetectionInspectionItemCondition.TextOperator;
                        switch (stringComparisonOperator)
                        {
                            case StringComparisonOperator.Exact:
                                stringComparisonOperator = StringComparisonOperator.ExactOrdinalIgnoreCase;
                                break;
                            case StringComparisonOperator.PartialMatch:
                                stringComparisonOperator = StringComparisonOperator.PartialMatchOrdinalIgnoreCase;
                                break;
                            case StringComparisonOperator.StartsWith:
                                stringComparisonOperator = StringComparisonOperator.StartsWithOrdinalIgnoreCase;
                                break;
                            case StringComparisonOperator.EndsWith:
                                stringComparisonOperator = StringComparisonOperator.EndsWithOrdinalIgnoreCase;
                                break;
                        }
                        textDetectionInspectionItemCondition.TextOperator = stringComparisonOperator;
                    }
                    else
                    {
                        // Turning the flag off performs the reverse mapping; plain operators and
                        // Regex are left unchanged.
                        var stringComparisonOperator = textDetectionInspectionItemCondition.TextOperator;
                        switch (textDetectionInspectionItemCondition.TextOperator)
                        {
                            case StringComparisonOperator.ExactOrdinalIgnoreCase:
                                stringComparisonOperator = StringComparisonOperator.Exact;
                                break;
                            case StringComparisonOperator.PartialMatchOrdinalIgnoreCase:
                                stringComparisonOperator = StringComparisonOperator.PartialMatch;
                                break;
                            case StringComparisonOperator.StartsWithOrdinalIgnoreCase:
                                stringComparisonOperator = StringComparisonOperator.StartsWith;
                                break;
                            case StringComparisonOperator.EndsWithOrdinalIgnoreCase:
                                stringComparisonOperator = StringComparisonOperator.EndsWith;
                                break;
                        }
                        textDetectionInspectionItemCondition.TextOperator = stringComparisonOperator;
                    }
                    SetProperty(ref textDetectionOrdinalIgnoreCase, value);
                    notifyUpdateParameters?.Invoke();
                }
            }
        }
        /// <summary>
        /// Read by the view to decide whether to offer the ignore-case option; only
        /// TextDetectionTextOperator changes it.
        /// </summary>
        bool isShowTextDetectionOrdinalIgnoreCase;
        public bool IsShowTextDetectionOrdinalIgnoreCase
        {
            get => isShowTextDetectionOrdinalIgnoreCase;
            set => SetProperty(ref isShowTextDetectionOrdinalIgnoreCase, value);
        }

        double? textDetectionLowerThreshold;
        public double? TextDetectionLowerThreshold
        {
            // Works like the segmentation thresholds, but on a text detection condition.
            get => string.IsNullOrEmpty(textDetectionLowerThresholdOperator) ? default : textDetectionLowerThreshold;
            set
            {
                if (value != null)
                {
                    if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                    {
                        textDetectionInspectionItemCondition.LowerThreshold = (double)value;
                        SetProperty(ref textDetectionLowerThreshold, textDetectionInspectionItemCondition.LowerThreshold);
                    }
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string textDetectionLowerThresholdOperator;
        /// <summary>
        /// Same mapping as SegmentationLowerThresholdOperator, applied to a text detection
        /// condition.
        /// </summary>
        public string TextDetectionLowerThresholdOperator
        {
            get => textDetectionLowerThresholdOperator;
            set
            {
                if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        textDetectionInspectionItemCondition.LowerThresholdOperator = null;
                    }
                    else
                        textDetectionInspectionItemCondition.LowerThresholdOperator = comparisonSizeLimitedOperators.First(item => item.Value == value).Key;
                }
                SetProperty(ref textDetectionLowerThresholdOperator, value);
                RaisePropertyChanged(nameof(TextDetectionLowerThreshold));
                notifyUpdateParameters?.Invoke();
            }
        }

        double? textDetectionUpperThreshold;
        public double? TextDetectionUpperThreshold
        {
            get => string.IsNullOrEmpty(textDetectionUpperThresholdOperator) ? default : textDetectionUpperThreshold;
            set
            {
                if (value != null)
                {
                    if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                    {
                        textDetectionInspectionItemCondition.UpperThreshold = (double)value;
                        SetProperty(ref textDetectionUpperThreshold, textDetectionInspectionItemCondition.UpperThreshold);
                    }
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string textDetectionUpperThresholdOperator;
        public string TextDetectionUpperThresholdOperator
        {
            get => textDetectionUpperThresholdOperator;
            set
            {
                if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        textDetectionInspectionItemCondition.UpperThresholdOperator = null;
                    }
                    else
                        textDetectionInspectionItemCondition.UpperThresholdOperator = comparisonSizeLimitedOperators.First(item => item.Value == value).Key;
                }
                SetProperty(ref textDetectionUpperThresholdOperator, value);
                RaisePropertyChanged(nameof(TextDetectionUpperThreshold));
                notifyUpdateParameters?.Invoke();
            }
        }

        int? textDetectionArea;
        /// <summary>
        /// Same rules as SegmentationArea, applied to a text detection condition.
        /// </summary>
        public int? TextDetectionArea
        {
            get => string.IsNullOrEmpty(textDetectionAreaOperator) ? default : textDetectionArea;
            set
            {
                if (value != null)
                {
                    if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                    {
                        textDetectionInspectionItemCondition.Area = (int)value;
                        SetProperty(ref textDetectionArea, textDetectionInspectionItemCondition.Area);
                    }
                    notifyUpdateParameters?.Invoke();
                }
            }
        }

        string textDetectionAreaOperator;
        public string TextDetectionAreaOperator
        {
            get => textDetectionAreaOperator;
            set
            {
                if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = null;
                        textDetectionInspectionItemCondition.AreaOperator = null;
                    }
                    else
                        textDetectionInspectionItemCondition.AreaOperator = comparisonSizeLimitedOperators.First(item => item.Value == value).Key;
                }
                SetProperty(ref textDetectionAreaOperator, value);
                RaisePropertyChanged(nameof(TextDetectionArea));
                notifyUpdateParameters?.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// Applies to all four condition kinds, each of which has its own Count and CountOperator.
        /// </summary>
        int count;
        public int Count
        {
            get => count;
            set
            {
                // Checks the four kinds in order. For a condition of none of these kinds, the
                // field is left unchanged but the callback still runs.
                if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                {
                    segmentationInspectionItemCondition.Count = value;
                    // As with the thresholds, the field takes the value read back from the entity.
                    SetProperty(ref count, segmentationInspectionItemCondition.Count);
                }
                else if (condition is ClassificationInspectionItemCondition classificationInspectionItemCondition)
                {
                    classificationInspectionItemCondition.Count = value;
                    SetProperty(ref count, classificationInspectionItemCondition.Count);
                }
                else if (condition is ShapeExtractionInspectionItemCondition shapeExtractionInspectionItemCondition)
                {
                    shapeExtractionInspectionItemCondition.Count = value;
                    SetProperty(ref count, shapeExtractionInspectionItemCondition.Count);
                }
                else if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    textDetectionInspectionItemCondition.Count = value;
                    SetProperty(ref count, textDetectionInspectionItemCondition.Count);
                }
                notifyUpdateParameters?.Invoke();
            }
        }

        string countOperator;
        /// <summary>
        /// Uses comparisonOperators, which includes equality and inequality, not the size-limited
        /// table; there is no empty entry, so null or an unknown symbol makes First throw.
        /// </summary>
        public string CountOperator
        {
            get => countOperator;
            set
            {
                if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
                {
                    segmentationInspectionItemCondition.CountOperator = comparisonOperators.First(item => item.Value == value).Key;
                }
                else if (condition is ClassificationInspectionItemCondition classificationInspectionItemCondition)
                {
                    classificationInspectionItemCondition.CountOperator = comparisonOperators.First(item => item.Value == value).Key;
                }
                else if (condition is ShapeExtractionInspectionItemCondition shapeExtractionInspectionItemCondition)
                {
                    shapeExtractionInspectionItemCondition.CountOperator = comparisonOperators.First(item => item.Value == value).Key;
                }
                else if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
                {
                    textDetectionInspectionItemCondition.CountOperator = comparisonOperators.First(item => item.Value == value).Key;
                }
                // Stored even when the condition matched none of the four kinds.
                SetProperty(ref countOperator, value);
                notifyUpdateParameters?.Invoke();
            }
        }

        bool isSelectedAndOperator;
        /// <summary>
        /// Only a true value writes to the entity, and setting false changes nothing on it. This
        /// flag and IsSelectedOrOperator are not linked here, so whoever sets one true is
        /// responsible for the other; Initialize sets both.
        /// </summary>
        public bool IsSelectedAndOperator
        {
            get => isSelectedAndOperator;
            set
            {
                if (value)
                    condition.LogicalOperator = LogicalOperator.And;
                SetProperty(ref isSelectedAndOperator, value);
                notifyUpdateParameters?.Invoke();
            }
        }

        bool isSelectedOrOperator;
        public bool IsSelectedOrOperator
        {
            get => isSelectedOrOperator;
            set
            {
                if (value)
                    condition.LogicalOperator = LogicalOperator.Or;
                SetProperty(ref isSelectedOrOperator, value);
                notifyUpdateParameters?.Invoke();
            }
        }

        #region 分類
        /// <summary>
        /// Set only by Initialize, for a classification condition.
        /// </summary>
        bool isClassification;
        public bool IsClassification
        {
            get => isClassification;
            set => SetProperty(ref isClassification, value);
        }

        /// <summary>
        /// Filled in Initialize with a copy of the task's class names, made once when the view
        /// model is built.
        /// </summary>
        IReadOnlyList<string> classificationClassNames;
        public IReadOnlyList<string> ClassificationClassNames
        {
            get => classificationClassNames;
            set => SetProperty(ref classificationClassNames, value);
        }

        string classificationClassName;
        public string ClassificationClassName
        {
            get => classificationClassName;
            set
            {
                // The field and the notification are updated even for a condition of another kind.
                if (condition is ClassificationInspectionItemCondition classificationInspectionItemCondition)
                    classificationInspectionItemCondition.ClassName = value;
                SetProperty(ref classificationClassName, value);
                notifyUpdateParameters?.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// A shape extraction condition has no editable values here beyond Count, CountOperator and
        /// the logical operator.
        /// </summary>
        bool isShapeExtraction;
        public bool IsShapeExtraction
        {
            get => isShapeExtraction;
            set => SetProperty(ref isShapeExtraction, value);
        }

        /// <summary>
        /// Builds a new list on every read. The empty first entry stands for no bound, and the
        /// operator setters turn it into null. Only "&gt;" and "≥" are offered, since this is a
        /// lower bound.
        /// </summary>
        public IReadOnlyList<string> LowerThresholdOperators => new List<string>() {
            "",
            comparisonSizeLimitedOperators[ComparisonSizeLimitedOperator.GreaterThan],
            comparisonSizeLimitedOperators[ComparisonSizeLimitedOperator.GreaterThanOrEqual]
        };
        /// <summary>
        /// Builds a new list on every read. It offers the empty entry plus "&lt;" and "≤", which
        /// are the operators that form an upper bound.
        /// </summary>
        public IReadOnlyList<string> UpperThresholdOperators => new List<string>() {
            "",
            comparisonSizeLimitedOperators[ComparisonSizeLimitedOperator.LessThan],
            comparisonSizeLimitedOperators[ComparisonSizeLimitedOperator.LessThanOrEqual]
        };
        /// <summary>
        /// Offers the empty entry followed by all four size symbols, in the dictionary's
        /// enumeration order.
        /// </summary>
        public IReadOnlyList<string> AreaOperators
        {
            get
            {
                var values = new List<string>();
                values.Add("");
                values.AddRange(comparisonSizeLimitedOperators.Values.ToList());
                return values;
            }
        }
        /// <summary>
        /// Has no empty entry, which matches CountOperator, since that setter has no empty or null
        /// branch.
        /// </summary>
        public IReadOnlyList<string> ComparisonOperators => comparisonOperators.Values.ToList();
        /// <summary>
        /// Read after the constructor has filled the dictionary, so it holds the five resource
        /// texts.
        /// </summary>
        public IReadOnlyList<string> StringComparisonOperators => stringComparisonOperators.Values.ToList();

        /// <summary>
        /// Each enum value maps to a distinct symbol, which the setters need so that reverse lookup
        /// by symbol with First returns the right key.
        /// </summary>
        readonly IReadOnlyDictionary<ComparisonSizeLimitedOperator, string> comparisonSizeLimitedOperators = new Dictionary<ComparisonSizeLimitedOperator, string>()
        {
            [ComparisonSizeLimitedOperator.LessThan] = "<",
            [ComparisonSizeLimitedOperator.LessThanOrEqual] = "≤",
            [ComparisonSizeLimitedOperator.GreaterThan] = ">",
            [ComparisonSizeLimitedOperator.GreaterThanOrEqual] = "≥",
        };
        /// <summary>
        /// The comparison symbols here ("&lt;", "≤", "&gt;", "≥") are the same as in the
        /// size-limited table but map to a different enum, so the two tables cannot be swapped.
        /// </summary>
        readonly IReadOnlyDictionary<ComparisonOperator, string> comparisonOperators = new Dictionary<ComparisonOperator, string>()
        {
            [ComparisonOperator.Equal] = "＝",
            [ComparisonOperator.NotEqual] = "≠",
            [ComparisonOperator.LessThan] = "<",
            [ComparisonOperator.LessThanOrEqual] = "≤",
            [ComparisonOperator.GreaterThan] = ">",
            [ComparisonOperator.GreaterThanOrEqual] = "≥",
        };
        /// <summary>
        /// Kept as a mutable Dictionary because the constructor adds the resource texts. If two
        /// resource texts were equal, the reverse lookup with First would always return the first
        /// of them.
        /// </summary>
        readonly Dictionary<StringComparisonOperator, string> stringComparisonOperators = new Dictionary<StringComparisonOperator, string>()
        {
        };
        readonly IResourceReader resourceReader = new ResourceDictionaryReader(null);

        readonly TaskData TaskData;
        readonly ITaskInspectionItemCondition condition;
        /// <summary>
        /// Left null while Initialize runs, so the copying of entity values there notifies nobody.
        /// </summary>
        readonly Action notifyUpdateParameters;

        /// <summary>
        /// Plain flags that the view model never sets itself; the code that owns the list of
        /// conditions sets them.
        /// </summary>
        bool isFirstCondition;
        public bool IsFirstCondition
        {
            get => isFirstCondition;
            set => SetProperty(ref isFirstCondition, value);
        }

        bool isLastCondition;
        public bool IsLastCondition
        {
            get => isLastCondition;
            set => SetProperty(ref isLastCondition, value);
        }

        /// <summary>
        /// <see cref="EditTaskInspectionItemConditionViewModel"/> クラスの新しい
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="taskData"></param>
        /// <param name="condition"></param>
        /// <param name="notifyUpdateParameters"></param>
        public EditTaskInspectionItemConditionViewModel(TaskData taskData, ITaskInspectionItemCondition condition, Action notifyUpdateParameters)
        {
            // A null task data or condition is rejected, but a null callback is accepted because
            // every call to it uses ?.Invoke.
            this.TaskData = taskData ?? throw new ArgumentNullException(nameof(taskData));
            this.condition = condition ?? throw new ArgumentNullException(nameof(condition));
            // The text table must be filled before Initialize runs, because the text detection
            // branch looks up these entries by key.
            stringComparisonOperators.Add(StringComparisonOperator.Exact, resourceReader.GetValue<string>(TextResourceKeys.TextEqualsText));
            stringComparisonOperators.Add(StringComparisonOperator.StartsWith, resourceReader.GetValue<string>(TextResourceKeys.TextStartsWith));
            stringComparisonOperators.Add(StringComparisonOperator.EndsWith, resourceReader.GetValue<string>(TextResourceKeys.TextEndsWith));
            stringComparisonOperators.Add(StringComparisonOperator.PartialMatch, resourceReader.GetValue<string>(TextResourceKeys.TextContains));
            stringComparisonOperators.Add(StringComparisonOperator.Regex, resourceReader.GetValue<string>(TextResourceKeys.TextMatches));

            // Initialize sets values through the public setters, which write each value back into
            // the entity. These are the values that were just read from it, apart from the text
            // operator, which is briefly changed and then restored.
            Initialize();

            // Assigned only after Initialize, so loading values does not fire the callback as
            // though the user had edited them.
            this.notifyUpdateParameters = notifyUpdateParameters;
        }

        /// <summary>
        /// Shows the flag for the entity's condition kind and copies its values into the bound
        /// properties. A condition of none of the four kinds gets only the logical operator flags.
        /// </summary>
        void Initialize()
        {
            if (condition is SegmentationInspectionItemCondition segmentationInspectionItemCondition)
            {
                IsSegmentation = true;
                // The threshold is copied before its operator. The getter reads null until the
                // operator setter below runs and raises a change for the threshold.
                SegmentationLowerThreshold = segmentationInspectionItemCondition.LowerThreshold;
                // A null enum stays null, and the operator setter then clears the entity's
                // operator again. Otherwise the enum is turned into its symbol and the setter maps
                // it straight back.
                SegmentationLowerThresholdOperator = segmentationInspectionItemCondition.LowerThresholdOperator == null ? null : comparisonSizeLimitedOperators[(ComparisonSizeLimitedOperator)segmentationInspectionItemCondition.LowerThresholdOperator];
                SegmentationUpperThreshold = segmentationInspectionItemCondition.UpperThreshold;
                SegmentationUpperThresholdOperator = segmentationInspectionItemCondition.UpperThresholdOperator == null ? null : comparisonSizeLimitedOperators[(ComparisonSizeLimitedOperator)segmentationInspectionItemCondition.UpperThresholdOperator];
                SegmentationArea = segmentationInspectionItemCondition.Area;
                SegmentationAreaOperator = segmentationInspectionItemCondition.AreaOperator == null ? null : comparisonSizeLimitedOperators[(ComparisonSizeLimitedOperator)segmentationInspectionItemCondition.AreaOperator];
                // Count and CountOperator have no null handling, and the dictionary indexer throws
                // KeyNotFoundException for an operator with no symbol.
                Count = segmentationInspectionItemCondition.Count;
                CountOperator = comparisonOperators[segmentationInspectionItemCondition.CountOperator];
            }
            else if (condition is ClassificationInspectionItemCondition classificationInspectionItemCondition)
            {
                IsClassification = true;
                ClassificationClassName = classificationInspectionItemCondition.ClassName;
                // Copies the task's class names into a new list, so later changes to the task's
                // collection are not seen by this view model.
                ClassificationClassNames = TaskData.ClassNames.ToList();
                Count = classificationInspectionItemCondition.Count;
                CountOperator = comparisonOperators[classificationInspectionItemCondition.CountOperator];
            }
            else if (condition is ShapeExtractionInspectionItemCondition shapeExtractionInspectionItemCondition)
            {
                IsShapeExtraction = true;
                Count = shapeExtractionInspectionItemCondition.Count;
                CountOperator = comparisonOperators[shapeExtractionInspectionItemCondition.CountOperator];
            }
            else if (condition is TextDetectionInspectionItemCondition textDetectionInspectionItemCondition)
            {
                IsTextDetection = true;
                // Splits the combined enum into the displayed base operator and the flag. The
                // operator must be set before the flag. With PartialMatchOrdinalIgnoreCase, the
                // operator setter first writes plain PartialMatch because the flag is still false,
                // and setting the flag to true then turns it back into
                // PartialMatchOrdinalIgnoreCase.
                switch (textDetectionInspectionItemCondition.TextOperator)
                {
                    case StringComparisonOperator.ExactOrdinalIgnoreCase:
                        TextDetectionTextOperator = stringComparisonOperators[StringComparisonOperator.Exact];
                        TextDetectionOrdinalIgnoreCase = true;
                        break;
                    case StringComparisonOperator.PartialMatchOrdinalIgnoreCase:
                        TextDetectionTextOperator = stringComparisonOperators[StringComparisonOperator.PartialMatch];
                        TextDetectionOrdinalIgnoreCase = true;
                        break;
                    case StringComparisonOperator.StartsWithOrdinalIgnoreCase:
                        TextDetectionTextOperator = stringComparisonOperators[StringComparisonOperator.StartsWith];
                        TextDetectionOrdinalIgnoreCase = true;
                        break;
                    case StringComparisonOperator.EndsWithOrdinalIgnoreCase:
                        TextDetectionTextOperator = stringComparisonOperators[StringComparisonOperator.EndsWith];
                        TextDetectionOrdinalIgnoreCase = true;
                        break;
                    // Covers Exact, PartialMatch, StartsWith, EndsWith and Regex. The operator is
                    // shown as it is, and the flag is set false, which leaves these operators
                    // unchanged in the entity.
                    default:
                        TextDetectionTextOperator = stringComparisonOperators[textDetectionInspectionItemCondition.TextOperator];
                        TextDetectionOrdinalIgnoreCase = false;
                        break;
                }
                // The remaining text detection values follow the same threshold-then-operator
                // order as the segmentation branch.
                TextDetectionTargetText = textDetectionInspectionItemCondition.Text;
                TextDetectionLowerThreshold = textDetectionInspectionItemCondition.LowerThreshold;
                TextDetectionLowerThresholdOperator = textDetectionInspectionItemCondition.LowerThresholdOperator == null ? null : comparisonSizeLimitedOperators[(ComparisonSizeLimitedOperator)textDetectionInspectionItemCondition.LowerThresholdOperator];
                TextDetectionUpperThreshold = textDetectionInspectionItemCondition.UpperThreshold;
                TextDetectionUpperThresholdOperator = textDetectionInspectionItemCondition.UpperThresholdOperator == null ? null : comparisonSizeLimitedOperators[(ComparisonSizeLimitedOperator)textDetectionInspectionItemCondition.UpperThresholdOperator];
                TextDetectionArea = textDetectionInspectionItemCondition.Area;
                TextDetectionAreaOperator = textDetectionInspectionItemCondition.AreaOperator == null ? null : comparisonSizeLimitedOperators[(ComparisonSizeLimitedOperator)textDetectionInspectionItemCondition.AreaOperator];
                Count = textDetectionInspectionItemCondition.Count;
                CountOperator = comparisonOperators[textDetectionInspectionItemCondition.CountOperator];
            }

            // Any value other than And is shown as Or. Both flags are set here because the setters
            // are not linked to each other.
            if (condition.LogicalOperator == LogicalOperator.And)
            {
                IsSelectedAndOperator = true;
                IsSelectedOrOperator = false;
            }
            else
            {
                IsSelectedAndOperator = false;
                IsSelectedOrOperator = true;
            }
        }
    }
}
