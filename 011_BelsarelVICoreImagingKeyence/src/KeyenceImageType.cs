/*
 * Describes a camera image type by an id and a display name, and builds the list of types
 * available for a capture mode. GetKeyenceImageTypes picks one nested enum by the capture-mode
 * string, turns each member name into an id and constructs an instance for each, then appends the
 * eight filtered-image ids. The constructor resolves the display name from the Japanese or English
 * table according to the current culture, so every enum member name must be a key in both tables.
 * ImageTypeParam maps the same ids to a group tag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.Keyence
{
    /// <summary>
    /// Only Id and Name are data members, serialized under the keys "id" and "name"; the two name
    /// tables and ImageTypeParam are not part of the serialized form.
    /// </summary>
    [DataContract]
    public class KeyenceImageType : IImageType
    {
        /// <summary>
        /// Id is the enum member name, for example "SprfPhaseXImage". It is also the key into the
        /// name tables and ImageTypeParam.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }
        /// <summary>
        /// Name is not unique: "StdNormalImage", "LtrxNormalImage" and "SprfNormalImage" all
        /// resolve to "NormalImg" in English, so tell types apart by Id.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        // ReSharper disable once InconsistentlyNamedFields
        public readonly Dictionary<string, string> ImageTypeNameJapanese = new Dictionary<string, string>()
        {
            { "StdNormalImage", "標準画像" },
            { "LtrxNormalImage", "標準画像" },
            { "LtrxUpperImage", "上方画像" },
            { "LtrxUpperRightImage", "右上方画像" },
            { "LtrxRightImage", "右方画像" },
            { "LtrxLowerRightImage", "右下方画像" },
            { "LtrxLowerImage", "下方画像" },
            { "LtrxLowerLeftImage", "左下方画像" },
            { "LtrxLeftImage", "左方画像" },
            { "LtrxUpperLeftImage", "左上方画像" },
            { "LtrxShapeImage1", "形状画像1" },
            { "LtrxShapeImage2", "形状画像2" },
            { "LtrxShapeImage3", "形状画像3" },
            { "LtrxTextureImage", "質感画像" },
            { "LtrxGradientXImage", "勾配X画像" },
            { "LtrxGradientYImage", "勾配Y画像" },
            { "MlspUVImage", "UV画像" },
            { "MlspBlueImage", "青画像" },
            { "MlspGreenImage", "緑画像" },
            { "MlspAmberImage", "橙画像" },
            { "MlspRedImage", "赤画像" },
            { "MlspFarRedImage", "遠赤外画像" },
            { "MlspIRImage", "赤外画像" },
            { "MlspWhiteImage", "白画像" },
            { "MlspAverageGrayscaleImage", "平均明暗画像" },
            { "MlspColorImage", "色識別画像" },
            { "MlspColorDifferenceImage", "色差画像" },
            { "SprfX1Image", "X1画像" },
            { "SprfX2Image", "X2画像" },
            { "SprfX3Image", "X3画像" },
            { "SprfX4Image", "X4画像" },
            { "SprfY1Image", "Y1画像" },
            { "SprfY2Image", "Y2画像" },
            { "SprfY3Image", "Y3画像" },
            { "SprfY4Image", "Y4画像" },
            { "SprfSpecularReflectionImage", "鏡面反射画像" },
            { "SprfDiffuseReflectionImage", "拡散反射画像" },
            { "SprfShapeImage1", "形状画像1" },
            { "SprfShapeImage2", "形状画像2" },
            { "SprfPhaseXImage", "位相X画像" },
            { "SprfPhaseYImage", "位相Y画像" },
            { "SprfGlossRatioImage", "光沢比率画像" },
            { "SprfNormalImage", "標準画像" },
            { "Areascan3DImage", "3次元画像" },
            { "Areascan2DImage", "2次画像" },
            { "FilteredImage1", "フィルタ処理画像1" },
            { "FilteredImage2", "フィルタ処理画像2" },
            { "FilteredImage3", "フィルタ処理画像3" },
            { "FilteredImage4", "フィルタ処理画像4" },
            { "FilteredImage5", "フィルタ処理画像5" },
            { "FilteredImage6", "フィルタ処理画像6" },
            { "FilteredImage7", "フィルタ処理画像7" },
            { "FilteredImage8", "フィルタ処理画像8" },
        };

        /// <summary>
        /// Both name tables are instance fields, so each instance builds its own copies. Field
        /// initializers run before the constructor body, which is what lets the constructor index
        /// them. The Japanese and English tables share one key set, and any new id needs an entry
        /// in both.
        /// </summary>
        public readonly Dictionary<string, string> ImageTypeNameEnglish = new Dictionary<string, string>()
        {
            { "StdNormalImage", "NormalImg" },
            { "LtrxNormalImage", "NormalImg" },
            { "LtrxUpperImage", "UpperImg" },
            { "LtrxUpperRightImage", "UpperRightImg" },
            { "LtrxRightImage", "RightImg" },
            { "LtrxLowerRightImage", "LowerRightImg" },
            { "LtrxLowerImage", "LowerImg" },
            { "LtrxLowerLeftImage", "LowerLeftImg" },
            { "LtrxLeftImage", "LeftImg" },
            { "LtrxUpperLeftImage", "UpperLeftImg" },
            { "LtrxShapeImage1", "ShapeImg1" },
            { "LtrxShapeImage2", "ShapeImg2" },
            { "LtrxShapeImage3", "ShapeImg3" },
            { "LtrxTextureImage", "TextureImg" },
            { "LtrxGradientXImage", "GradientXImg" },
            { "LtrxGradientYImage", "GradientYImg" },
            { "MlspUVImage", "UVImg" },
            { "MlspBlueImage", "BlueImg" },
            { "MlspGreenImage", "GreenImg" },
            { "MlspAmberImage", "AmberImg" },
            { "MlspRedImage", "RedImg" },
            { "MlspFarRedImage", "FarRedImg" },
            { "MlspIRImage", "IRImg" },
            { "MlspWhiteImage", "WhiteImg" },
            { "MlspAverageGrayscaleImage", "AverageGrayscaleImg" },
            { "MlspColorImage", "ColorClassificationImg" },
            { "MlspColorDifferenceImage", "ColorDifferenceImg" },
            { "SprfX1Image", "X1Img" },
            { "SprfX2Image", "X2Img" },
            { "SprfX3Image", "X3Img" },
            { "SprfX4Image", "X4Img" },
            { "SprfY1Image", "Y1Img" },
            { "SprfY2Image", "Y2Img" },
            { "SprfY3Image", "Y3Img" },
            { "SprfY4Image", "Y4Img" },
            { "SprfSpecularReflectionImage", "SpecularReflectionImg" },
            { "SprfDiffuseReflectionImage", "DiffuseReflectionImg" },
            { "SprfShapeImage1", "ShapeImg1" },
            { "SprfShapeImage2", "ShapeImg2" },
            { "SprfPhaseXImage", "PhaseXImg" },
            { "SprfPhaseYImage", "PhaseYImg" },
            { "SprfGlossRatioImage", "GlossRatioImg" },
            { "SprfNormalImage", "NormalImg" },
            { "Areascan3DImage", "3DimgAES" },
            { "Areascan2DImage", "2DimagAES" },
            { "FilteredImage1", "FilteredImg1" },
            { "FilteredImage2", "FilteredImg2" },
            { "FilteredImage3", "FilteredImg3" },
            { "FilteredImage4", "FilteredImg4" },
            { "FilteredImage5", "FilteredImg5" },
            { "FilteredImage6", "FilteredImg6" },
            { "FilteredImage7", "FilteredImg7" },
            { "FilteredImage8", "FilteredImg8" },
        };

        /// <summary>
        /// An id missing from the selected table makes the indexer throw KeyNotFoundException, and
        /// a null id throws ArgumentNullException, so Name is never left unset on a constructed
        /// instance.
        /// </summary>
        public KeyenceImageType(string id)
        {
            this.Id = id;

            // Only the exact culture name "ja-JP" selects Japanese, and any other culture falls
            // back to English. The culture is read at construction, so changing CurrentCulture
            // later does not rename existing instances.
            switch (System.Globalization.CultureInfo.CurrentCulture.Name)
            {
                case "ja-JP":
                    this.Name = ImageTypeNameJapanese[id];
                    break;
                default:
                    this.Name = ImageTypeNameEnglish[id];
                    break;
            }
        }

        /// <summary>
        /// Returns a new list on each call, made of the mode's own ids followed by the filtered
        /// ids. For example, "hogehoge" yields the 15 LtrxNmlImageType ids plus 8 filtered ids, 23
        /// entries; "hoge" yields 1 + 8 = 9 and "hogehogehog" yields 16 + 8 = 24.
        /// </summary>
        public static IEnumerable<IImageType> GetKeyenceImageTypes(string captureMode)
        {
            var types = new List<IImageType>();

            // Mode strings are matched exactly and case-sensitively; a null mode matches no case
            // and goes to default.
            switch (captureMode)
            {
                case "hoge":
                    // Enum.GetValues returns members sorted by value, and these enums use implicit
                    // values 0, 1, 2 and so on, so the list follows declaration order. GetName
                    // turns each value back into its member name, which becomes the id.
                    foreach (var id in System.Enum.GetValues(typeof(StdImageType)))
                    {
                        var name = System.Enum.GetName(typeof(StdImageType), id);
                        types.Add(new KeyenceImageType(name));
                    }
                    break;
                case "hogehoge":
                    foreach (var id in System.Enum.GetValues(typeof(LtrxNmlImageType)))
                    {
                        var name = System.Enum.GetName(typeof(LtrxNmlImageType), id);
                        types.Add(new KeyenceImageType(name));
                    }
                    break;
                case "hogehogeho":
                    foreach (var id in System.Enum.GetValues(typeof(MlspImageType)))
                    {
                        var name = System.Enum.GetName(typeof(MlspImageType), id);
                        types.Add(new KeyenceImageType(name));
                    }
                    break;
                case "hogehogehog":
                    foreach (var id in System.Enum.GetValues(typeof(SprfImageType)))
                    {
                        var name = System.Enum.GetName(typeof(SprfImageType), id);
                        types.Add(new KeyenceImageType(name));
                    }
                    break;
                case "ホゲホゲホゲホ":
                    foreach (var id in System.Enum.GetValues(typeof(Cap3DImageType)))
                    {
                        var name = System.Enum.GetName(typeof(Cap3DImageType), id);
                        types.Add(new KeyenceImageType(name));
                    }
                    break;
                default:
                    // An unmatched mode throws ApplicationException here, before the filtered ids
                    // are added, so the caller never receives a partial list.
                    throw new System.ApplicationException("カメラヘッドが見つかりません。");
            }

            // Because this loop runs after the switch, the eight filtered ids come last in every
            // list that is returned.
            foreach (var id in System.Enum.GetValues(typeof(FilteredImageType)))
            {
                var name = System.Enum.GetName(typeof(FilteredImageType), id);
                types.Add(new KeyenceImageType(name));
            }

            return types;
        }



        // ReSharper disable once InconsistentlyNamedFields
        public static readonly Dictionary<string, string> ImageTypeParam = new Dictionary<string, string>
        {
            { "StdNormalImage", "Std" },
            { "LtrxNormalImage", "LTRX" },
            { "LtrxUpperImage", "LTRX" },
            { "LtrxUpperRightImage", "LTRX" },
            { "LtrxRightImage", "LTRX" },
            { "LtrxLowerRightImage", "LTRX" },
            { "LtrxLowerImage", "LTRX" },
            { "LtrxLowerLeftImage", "LTRX" },
            { "LtrxLeftImage", "LTRX" },
            { "LtrxUpperLeftImage", "LTRX" },
            { "LtrxShapeImage1", "LTRX" },
            { "LtrxShapeImage2", "LTRX" },
            { "LtrxShapeImage3", "LTRX" },
            { "LtrxTextureImage", "LTRX" },
            { "LtrxGradientXImage", "LTRX" },
            { "LtrxGradientYImage", "LTRX" },
            { "MlspUVImage", "MLSP" },
            { "MlspBlueImage", "MLSP" },
            { "MlspGreenImage", "MLSP" },
            { "MlspAmberImage", "MLSP" },
            { "MlspRedImage", "MLSP" },
            { "MlspFarRedImage", "MLSP" },
            { "MlspIRImage", "MLSP" },
            { "MlspWhiteImage", "MLSP" },
            { "MlspAverageGrayscaleImage", "MLSP" },
            { "MlspColorImage", "MLSP" },
            { "MlspColorDifferenceImage", "MLSP" },
            { "SprfX1Image", "SPRF" },
            { "SprfX2Image", "SPRF" },
            { "SprfX3Image", "SPRF" },
            { "SprfX4Image", "SPRF" },
            { "SprfY1Image", "SPRF" },
            { "SprfY2Image", "SPRF" },
            { "SprfY3Image", "SPRF" },
            { "SprfY4Image", "SPRF" },
            { "SprfSpecularReflectionImage", "SPRF" },
            { "SprfDiffuseReflectionImage", "SPRF" },
            { "SprfShapeImage1", "SPRF" },
            { "SprfShapeImage2", "SPRF" },
            { "SprfPhaseXImage", "SPRF" },
            { "SprfPhaseYImage", "SPRF" },
            { "SprfGlossRatioImage", "SPRF" },
            { "SprfNormalImage", "SPRF" },
            { "Areascan3DImage", "Lnx" },
            { "Areascan2DImage", "Lnx" },
            { "FilteredImage1", "Filter" },
            { "FilteredImage2", "Filter" },
            { "FilteredImage3", "Filter" },
            { "FilteredImage4", "Filter" },
            { "FilteredImage5", "Filter" },
            { "FilteredImage6", "Filter" },
            { "FilteredImage7", "Filter" },
            { "FilteredImage8", "Filter" }
        };

        /// <summary>
        /// Each nested enum lists the ids of one capture mode, and its member names must equal the
        /// dictionary keys exactly; renaming or adding a member without matching keys in both name
        /// tables makes the constructor throw. ImageTypeParam tags these groups "Std", "LTRX",
        /// "MLSP", "SPRF" and "Lnx", with "Filter" for FilteredImageType.
        /// </summary>
        public enum StdImageType
        {
            StdNormalImage,
        }

        /// <summary>
        /// Selected by the mode "hogehoge"; its 15 members are the ids listed under the "LTRX" tag
        /// in ImageTypeParam.
        /// </summary>
        public enum LtrxNmlImageType
        {
            LtrxNormalImage,
            LtrxUpperImage,
            LtrxUpperRightImage,
            LtrxRightImage,
            LtrxLowerRightImage,
            LtrxLowerImage,
            LtrxLowerLeftImage,
            LtrxLeftImage,
            LtrxUpperLeftImage,
            LtrxShapeImage1,
            LtrxShapeImage2,
            LtrxShapeImage3,
            LtrxTextureImage,
            LtrxGradientXImage,
            LtrxGradientYImage,
        }

        /// <summary>
        /// Selected by the mode "hogehogeho"; its 11 members are the ids listed under the "MLSP"
        /// tag in ImageTypeParam.
        /// </summary>
        public enum MlspImageType
        {
            MlspUVImage,
            MlspBlueImage,
            MlspGreenImage,
            MlspAmberImage,
            MlspRedImage,
            MlspFarRedImage,
            MlspIRImage,
            MlspWhiteImage,
            MlspAverageGrayscaleImage,
            MlspColorImage,
            MlspColorDifferenceImage,
        }

        /// <summary>
        /// Selected by the mode "hogehogehog". SprfShapeImage1 and SprfShapeImage2 share their
        /// display names with LtrxShapeImage1 and LtrxShapeImage2, so only the Id separates them.
        /// </summary>
        public enum SprfImageType
        {
            SprfX1Image,
            SprfX2Image,
            SprfX3Image,
            SprfX4Image,
            SprfY1Image,
            SprfY2Image,
            SprfY3Image,
            SprfY4Image,
            SprfSpecularReflectionImage,
            SprfDiffuseReflectionImage,
            SprfShapeImage1,
            SprfShapeImage2,
            SprfPhaseXImage,
            SprfPhaseYImage,
            SprfGlossRatioImage,
            SprfNormalImage,
        }

        /// <summary>
        /// Selected by the mode "ホゲホゲホゲホ"; both members are tagged "Lnx" in ImageTypeParam, so that
        /// tag does not follow the enum prefix as the other groups do.
        /// </summary>
        public enum Cap3DImageType
        {
            Areascan3DImage,
            Areascan2DImage,
        }

        /// <summary>
        /// No mode selects this enum; its eight ids are appended to every list that
        /// GetKeyenceImageTypes returns.
        /// </summary>
        public enum FilteredImageType
        {
            FilteredImage1,
            FilteredImage2,
            FilteredImage3,
            FilteredImage4,
            FilteredImage5,
            FilteredImage6,
            FilteredImage7,
            FilteredImage8,
        }
    }
}
