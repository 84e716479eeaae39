/*
 * Assigns display colours to annotation tasks and to their classes. GetTaskColor maps a task's
 * type to a fixed colour. GetClassColor first looks for a stored colour whose class has the same
 * name. Otherwise it falls back to GetClassColorByIndex, which picks from a palette: the ten
 * default colours come first, then every other named Color property found by reflection. Indices
 * past the end of the palette wrap around.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// TaskColorクラスを定義する。
    /// </summary>
    public static class TaskColor
    {
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color None = Color.Black;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color InputImage = Color.WhiteSmoke;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color Classification = Color.Green;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color Segmentation = Color.Red;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color Detection = Color.Blue;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color AnomalyDetection = Color.Orange;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color ImageProcessing = Color.Aqua;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color ScoreMapProcessing = Color.Aqua;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color ShapeExtraction = Color.Aqua;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color Alignment = Color.Aqua;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color Script = Color.Yellow;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color LuminanceClassification = Color.Aqua;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color TextDetection = Color.Indigo;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color FixedScript = Color.Yellow;
        /// <summary>
        /// 取得または設定する。
        /// </summary>
        public static readonly Color UnknownColor = Color.Gray;
        /// <summary>
        /// The first part of the class palette, in this order. Index 0 gives Red and index 9 gives
        /// Brown. These entries always come before the scanned colours, so the first ten classes
        /// get these colours.
        /// </summary>
        private static readonly IReadOnlyList<Color> _DefaultColors = new List<Color>
        {
            Color.Red,
            Color.Green,
            Color.Blue,
            Color.Orange,
            Color.Aqua,
            Color.Yellow,
            Color.BlueViolet,
            Color.PaleVioletRed,
            Color.Black,
            Color.Brown
        };

        /// <summary>
        /// 指定したアノテーションタスクの色を返す。
        /// </summary>
        /// <param name="taskData"></param>
        /// <returns></returns>
        public static Color GetTaskColor(TaskData taskData)
        {
            if (taskData != null)
            {
                // ImageProcessing, ScoreMapProcessing, ShapeExtraction, Alignment and
                // LuminanceClassification all map to Aqua, and Script and FixedScript both map to
                // Yellow, so a colour alone does not identify the type.
                switch (taskData.TaskType)
                {
                    case TaskType.InputImage:
                        return InputImage;

                    case TaskType.Classification:
                        return Classification;

                    case TaskType.Segmentation:
                        return Segmentation;

                    case TaskType.Detection:
                        return Detection;

                    case TaskType.AnomalyDetection:
                        return AnomalyDetection;

                    case TaskType.ImageProcessing:
                        return ImageProcessing;

                    case TaskType.ScoreMapProcessing:
                        return ScoreMapProcessing;

                    case TaskType.ShapeExtraction:
                        return ShapeExtraction;

                    case TaskType.Alignment:
                        return Alignment;

                    case TaskType.Script:
                        return Script;

                    case TaskType.LuminanceClassification:
                        return LuminanceClassification;

                    case TaskType.TextDetection:
                        return TextDetection;

                    case TaskType.FixedScript:
                        return FixedScript;
                }
            }

            // Both a null task and a type with no case above return Transparent. Neither the None
            // field nor UnknownColor is used here.
            return Color.Transparent;
        }

        /// <summary>
        /// 指定した分類クラスの色を返す。
        /// </summary>
        /// <param name="classData"></param>
        /// <returns></returns>
        public static Color GetClassColor(ClassData classData, IReadOnlyDictionary<ClassData, Color> classColors)
        {
            // Null and unknown classes both get Gray before the dictionary is consulted, so a
            // stored colour can never override them.
            if (classData == null)
            {
                return UnknownColor;
            }

            if (classData.IsUnknownClass)
            {
                return UnknownColor;
            }

            if (classColors != null)
            {
                if (classColors.Count > 0)
                {
                    foreach (var classColor in classColors)
                    {
                        // Matching is by ClassName, not by dictionary key. A different ClassData
                        // instance with the same name still finds its colour, and the first match
                        // in enumeration order wins.
                        if (classColor.Key.ClassName == classData.ClassName)
                        {
                            return classColor.Value;
                        }
                    }
                }
            }

            // If no name matches, the dictionary's size becomes the palette index. With three
            // stored colours, an unmatched class gets index 3, which is Orange. A null dictionary
            // gives index 0, which is Red.
            return GetClassColorByIndex(classColors?.Count ?? 0);
        }

        /// <summary>
        /// 指定したインデックスに該当する分類クラスの色を返す。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Color GetClassColorByIndex(int index)
        {
            // The palette is rebuilt by reflection on every call and nothing is cached, so each
            // call repeats the scan.
            var colors = new List<Color>();
            {
                // 定義済みの色をスキャン
                var converter = new ColorConverter();
                // Collects every public static Color property of Color and turns each name back
                // into a Color through ColorConverter.
                var scanColors = typeof(Color)
                    .GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                    .Where(c => c.PropertyType.Equals(typeof(Color)))
                    .Select(c => c.Name)
                    .Select(name => (Color)converter.ConvertFromString(name))
                    .ToList();

                // UnknownColorはスキャンした色から除外
                scanColors.Remove(UnknownColor);

                // _DefaultColorsと等価な色をスキャンした色から除外
                scanColors = scanColors.Where(c =>
                {
                    // Compares by ARGB value rather than by Color equality. This also drops
                    // differently named colours with the same value as a default, such as Cyan,
                    // which has the same value as Aqua.
                    return !_DefaultColors.Any(d => d.ToArgb() == c.ToArgb());

                })
                .ToList();

                // 先に_DefaultColorsを格納し、次にスキャンした色を格納
                colors.AddRange(_DefaultColors);
                colors.AddRange(scanColors);
            }

            // The modulo wraps large indices, so an index equal to colors.Count gives Red again.
            // Shown callers pass counts or loop positions, which are zero or more.
            return colors[index % colors.Count];
        }
    }
}
