/*
 * Holds a source image, an optional histogram image, and a list of per-class score view models for
 * display. The constructor sets the images. CreateClassDataViewModel matches each score in a
 * dictionary to the class entries with the same name and, when none match, falls back to one
 * unknown entry with score 0.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.LuminanceClassification
{
    public class HistogramViewModel
        : BindableBase
    {
        /// <summary>
        /// ヒストグラムに使用する画像
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                return this.image;
            }
            set
            {
                SetProperty(ref this.image, value);
            }
        }

        /// <summary>
        /// ヒストグラム
        /// </summary>
        public BitmapSource HistogramImage
        {
            get
            {
                return this.historgramImage;
            }
            set
            {
                SetProperty(ref this.historgramImage, value);
            }
        }

        /// <summary>
        /// 判定結果の割合
        /// </summary>
        public List<ClassDataViewModel> ClassDataViewModels
        {
            get
            {
                return this.classDataViewModels;
            }
            private set
            {
                SetProperty(ref this.classDataViewModels, value);
            }
        }

        /// <summary>
        /// ヒストグラムに使用する画像
        /// </summary>
        private BitmapSource image;

        /// <summary>
        /// ヒストグラム
        /// </summary>
        private BitmapSource historgramImage;

        /// <summary>
        /// 判定結果の割合
        /// </summary>
        private List<ClassDataViewModel> classDataViewModels;

        /// <summary>
        /// ヒストグラムに使用する画像を指定してインスタンスを初期化する
        /// </summary>
        /// <param name="image">使用する画像</param>
        /// <param name="histogramImage">ヒストグラム画像</param>
        public HistogramViewModel(BitmapSource image, BitmapSource histogramImage = null)
        {
            // If no histogram image is passed, HistogramImage stays null. ClassDataViewModels
            // stays null until CreateClassDataViewModel is called.
            this.Image = image;
            this.HistogramImage = histogramImage;
        }

        /// <summary>
        /// クラスごとの割合のViewModelを作成する
        /// </summary>
        /// <param name="classNameScoreDictionary">クラス名と割合のディクショナリ</param>
        /// <param name="classList">クラスのリスト</param>
        /// <param name="unknownClassData"></param>
        public void CreateClassDataViewModel(Dictionary<string, double> classNameScoreDictionary, IReadOnlyList<ClassData> classList, ClassData unknownClassData)
        {
            // Every dictionary entry is paired with every class and then filtered by name, so the
            // order follows dictionary enumeration, names missing from classList add nothing, and
            // a class listed twice gets two view models. Scores {"OK": 0.8, "NG": 0.2} with
            // classes [OK, NG] give OK with 0.8 and NG with 0.2.
            var classDataViewModels = classNameScoreDictionary
                .SelectMany(classNameScore => classList,
                            (classNameScore, classData) => new {
                                classNameScore,
                                classData
                            })
                .Where(a => a.classData.ClassName == a.classNameScore.Key)
                .Select(a => new ClassDataViewModel(a.classData, a.classNameScore.Value))
                .ToList();

            // An empty dictionary or scores like {"X": 1.0} with classes [OK] leave the list
            // empty, so only unknownClassData is shown, with score 0.
            if (!classDataViewModels.Any())
            {
                classDataViewModels.Add(new ClassDataViewModel(unknownClassData, 0));
            }

            // Each call replaces the whole list with a new one, so bindings are notified every
            // time.
            this.ClassDataViewModels = classDataViewModels;
        }
    }
}
