/*
 * ContourViewModel holds one contour for the shape-extraction screen: its source image, its
 * outline image and an identifier, all set at construction. Processing results (a processed image,
 * a named value and a visibility flag) start empty and are replaced together through
 * UpdateInformation. Each property goes through Prism's SetProperty, so bound views are notified
 * only when a value actually changes.
 */
using System.Windows.Media.Imaging;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels.RuleBase.ShapeExtraction
{
    /// <summary>
    /// 図形抽出の画面で使用する輪郭のViewModelです。
    /// </summary>
    public class ContourViewModel : BindableBase
    {
        #region フィールド

        /// <summary>
        /// 画像を取得もしくは設定します。
        /// </summary>
        private BitmapSource image;

        /// <summary>
        /// 輪郭線の画像を取得もしくは設定します。
        /// </summary>
        private BitmapSource contourImage;

        /// <summary>
        /// 処理済み画像を取得もしくは設定します。
        /// </summary>
        private BitmapSource processImage;

        /// <summary>
        /// 情報の名称を取得もしくは設定します。
        /// </summary>
        private string informationName;

        /// <summary>
        /// 情報の値を取得もしくは設定します。
        /// </summary>
        private double informationValue;

        /// <summary>
        /// 表示状態かどうか
        /// </summary>
        private bool isShow;

        /// <summary>
        /// 輪郭の識別番号を取得もしくは設定します。
        /// </summary>
        private int id;

        #endregion



        #region プロパティ
        /// <summary>
        /// 画像を取得もしくは設定します。
        /// </summary>
        public BitmapSource Image
        {
            // Set in the constructor, although the setter stays public.
            get => this.image;

            set => this.SetProperty(ref this.image, value);
        }

        /// <summary>
        /// 輪郭線の画像を取得もしくは設定します。
        /// </summary>
        public BitmapSource ContourImage
        {
            get => this.contourImage;

            set => this.SetProperty(ref this.contourImage, value);
        }

        /// <summary>
        /// 処理済み画像を取得もしくは設定します。
        /// </summary>
        public BitmapSource ProcessImage
        {
            get => this.processImage;

            // Null until UpdateInformation provides a processed image.
            set => this.SetProperty(ref this.processImage, value);
        }

        /// <summary>
        /// 情報の名称を取得もしくは設定します。
        /// </summary>
        public string InformationName
        {
            get => this.informationName;

            set => this.SetProperty(ref this.informationName, value);
        }

        /// <summary>
        /// 情報の値を取得もしくは設定します。
        /// </summary>
        public double InformationValue
        {
            // Starts at 0.0 until the first UpdateInformation call.
            get => this.informationValue;

            set => this.SetProperty(ref this.informationValue, value);
        }

        /// <summary>
        /// 表示状態かどうか
        /// </summary>
        public bool IsShow
        {
            get => this.isShow;

            // False after construction, so the contour stays hidden until UpdateInformation sets
            // it.
            set => this.SetProperty(ref this.isShow, value);
        }

        /// <summary>
        /// 輪郭の識別番号を取得もしくは設定します。
        /// </summary>
        public int Id
        {
            get => this.id;

            // Given at construction and not changed by UpdateInformation.
            set => this.SetProperty(ref this.id, value);
        }
        #endregion




        #region コンストラクタ

        /// <summary>
        /// 図形抽出の画面で使用する輪郭のViewModelのコンストラクタです。
        /// </summary>
        /// <param name="image">画像</param>
        /// <param name="contourImage">輪郭線の画像</param>
        /// <param name="id">輪廓の識別番号</param>
        public ContourViewModel(BitmapSource image, BitmapSource contourImage, int id)
        {
            // Values are set through the properties rather than the fields. The explicit null, 0.0
            // and false assignments match the defaults, so no change notifications result from
            // them.
            this.Image = image;

            this.ContourImage = contourImage;

            this.ProcessImage = null;
            
            this.InformationName = null;
            
            this.InformationValue = 0.0;

            this.IsShow = false;

            this.Id = id;
        }

        #endregion


        /// <summary>
        /// 情報と輪郭の画像を更新する
        /// </summary>
        /// <param name="informationName">情報名称</param>
        /// <param name="informationValue">情報値</param>
        /// <param name="isShow">表示状態か</param>
        /// <param name="processImage">処理済画像</param>
        public void UpdateInformation(string informationName, double informationValue, bool isShow, BitmapSource processImage)
        {
            // All four properties are replaced in this order, so a view may see the name, value
            // and visibility change before the new image arrives. Values equal to the current ones
            // raise no notification.
            this.InformationName = informationName;
            this.InformationValue = informationValue;
            this.IsShow = isShow;
            this.ProcessImage = processImage;
        }
    }
}
