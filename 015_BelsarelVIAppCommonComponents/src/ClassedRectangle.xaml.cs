using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ClassedRectangle.xaml の相互作用ロジック
    /// </summary>
    public partial class ClassedRectangle : UserControl
    {
        #region dependency properties

        /// <summary>
        /// IsBorderVisibleProperty is a DependencyProperty used to control the visibility of the annotation rectangle's border. 
        /// IsBorderVisibleProperty は、アノテーションの矩形の境界線の可視性を制御するのに使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty IsBorderVisibleProperty =
            DependencyProperty.Register(

                name: "IsBorderVisible",
                propertyType: typeof(bool),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: true, propertyChangedCallback: (s, e) => {

                    // The callback fires only when the effective value changes. Setting a value
                    // equal to the default redraws nothing, and the constructor does not call
                    // UpdateUI, so the label, colours and sizes stay unset until some property
                    // here actually changes.
                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        ClassedRectangle.UpdateUI();
                    }
                }));

        /// <summary>
        /// IsBorderVisible is a property for determining whether the border of the annotation rectangle is visible or not. 
        /// IsBorderVisible は、アノテーションの矩形の境界線のを表示するかしないかを決定するためのプロパティです。 
        /// </summary>
        public bool IsBorderVisible
        {
            get
            {
                return (bool)GetValue(IsBorderVisibleProperty);
            }
            set
            {
                SetValue(IsBorderVisibleProperty, value);
            }
        }

        /// <summary>
        /// WidthProperty is a DependencyProperty property used to specify the physical width of the annotation rectangle. 
        /// WidthProperty は、アノテーションの矩形の物理的な幅を指定するのに使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register(
                name: "Width",
                propertyType: typeof(int),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: 100, propertyChangedCallback: (s, e) => {

                    // Registered as int under the name Width, so this property hides the inherited
                    // double FrameworkElement.Width. Code holding a FrameworkElement reference
                    // sets the inherited one instead, and UpdateUI never reads that one.
                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        ClassedRectangle.UpdateUI();
                    }
                }));

        /// <summary>
        /// Width is a property that refers to the physical width of the annotation rectangle. 
        /// Width は、アノテーションの矩形の物理的な幅を指す特性です。 
        /// </summary>
        public int Width
        {
            get
            {
                return (int)GetValue(WidthProperty);
            }
            set
            {
                SetValue(WidthProperty, value);
            }
        }

        /// <summary>
        /// HeightProperty is a DependencyProperty used to specify the physical height of the annotation rectangle. 
        /// HeightProperty は、アノテーションの矩形の物理的な高さを指定するのに使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register(
                name: "Height",
                propertyType: typeof(int),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: 100, propertyChangedCallback: (s, e) => {

                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        ClassedRectangle.UpdateUI();
                    }
                }));

        /// <summary>
        /// Height is a property that refers to the physical height of the annotation rectangle. 
        /// Heightは、アノテーションの矩形の物理的な高さを指す性質です。 
        /// </summary>
        public int Height
        {
            get
            {
                return (int)GetValue(HeightProperty);
            }
            set
            {
                SetValue(HeightProperty, value);
            }
        }

        /// <summary>
        /// ClassProperty is a DependencyProperty that is used to bind the <see cref="ClassData"/> . 
        /// ClassProperty は <see cref="ClassData"/> をバインドするために使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty ClassProperty =
            DependencyProperty.Register(
                name: "Class",
                propertyType: typeof(ClassData),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: null, propertyChangedCallback: (s, e) => {

                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        ClassedRectangle.UpdateUI();
                    }
                }));

        /// <summary>
        /// Class is a property that inherits character class information. 
        /// Class は、文字クラス情報を継承したプロパティです。 
        /// </summary>
        public ClassData Class
        {
            get
            {
                return (ClassData)GetValue(ClassProperty);
            }
            set
            {
                SetValue(ClassProperty, value);
            }
        }

        /// <summary>
        /// ColorProperty is a DependencyProperty that is used to bind the <see cref="Color"/> . 
        /// ColorProperty は <see cref="Color"/> をバインドするために使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
                name: "Color",
                propertyType: typeof(Color),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: Colors.White, propertyChangedCallback: (s, e) => {

                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        ClassedRectangle.UpdateUI();
                    }
                }));

        /// <summary>
        /// Color is a property that refers to the color of the annotation rectangle's boundary lines and markings. 
        /// Color は、アノテーションの矩形の境界線やマーキングの色を参照する性質です。 
        /// </summary>
        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }

        /// <summary>
        /// PredictClassProperty is a DependencyProperty that is used to bind the <see cref="ClassData"/> of the prediction result.
        /// PredictClassProperty は、予測結果の <see cref="ClassData"/> をバインドするために使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty PredictClassProperty =
            DependencyProperty.Register(
                name: "PredictClass",
                propertyType: typeof(ClassData),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: null, propertyChangedCallback: (s, e) => {

                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        // 推論結果があったとき
                        if (ClassedRectangle.PredictClass is ClassData data)
                        {
                            // Unlike the other properties, this one does not call UpdateUI. It
                            // only shows the corner triangle and sets its tooltip; the triangle's
                            // colour comes from PredictColor alone.
                            ClassedRectangle.ResultClassCanvas.Visibility = Visibility.Visible;
                            // The tooltip reads "<prefix> : <ClassName>", with the prefix read
                            // from the resource dictionary on every change.
                            var resourceDictionaryReader = new ResourceDictionaryReader();
                            var predictionClassText = resourceDictionaryReader.GetValue<string>("PredictionClassText");
                            ClassedRectangle.ResultClassCanvas.ToolTip = predictionClassText + " : " + data.ClassName;
                            return;
                        }

                        // 推論結果なし
                        ClassedRectangle.ResultClassCanvas.Visibility = Visibility.Collapsed;
                        return;
                    }
                }));

        /// <summary>
        /// PredictColorProperty is a DependencyProperty that is used to bind the <see cref="PredictColor"/>.
        /// PredictColorProperty は <see cref="PredictColor"/> をバインドするために使われる依存関係プロパティです。 
        /// </summary>
        public static readonly DependencyProperty PredictColorProperty =
            DependencyProperty.Register(
                name: "PredictColor",
                propertyType: typeof(Color),
                ownerType: typeof(ClassedRectangle),
                typeMetadata: new PropertyMetadata(defaultValue: Colors.White, propertyChangedCallback: (s, e) => {
                    if (s is ClassedRectangle ClassedRectangle)
                    {
                        // Only the triangle fill changes here. The default White matches the Fill
                        // set in the XAML, so an unset prediction colour shows a white triangle.
                        ClassedRectangle.ResultClassPath.Fill = new SolidColorBrush(ClassedRectangle.PredictColor);
                    }
                }));

        /// <summary>
        /// PredictClass is a property that inherits character class predictions and information. 
        /// PredictClass は、文字クラスの予測と情報を継承したプロパティです。 
        /// </summary>
        public ClassData PredictClass
        {
            get
            {
                return (ClassData)GetValue(PredictClassProperty);
            }
            set
            {
                SetValue(PredictClassProperty, value);
            }
        }

        /// <summary>
        /// PredictColor is a property that refers to the prediction result of the color index of the image area. 
        /// PredictColorは、画像領域の色指数の予測結果を参照するプロパティです。 
        /// </summary>
        public Color PredictColor
        {
            get
            {
                return (Color)GetValue(PredictColorProperty);
            }
            set
            {
                SetValue(PredictColorProperty, value);
            }
        }
        #endregion
        // ResourceDictionaryのリーダー
        // Reader of ResourceDictionary
        private ResourceDictionaryReader resourceDictionaryReader;

        /// <summary>
        /// A string specified in the annotation class selection box label when the annotation class is _blank. 
        /// アノテーションクラスが_blankのときにアノテーションクラス選択ボックスのラベルに指定される文字列です。 
        /// </summary>
        private string ClassComboBoxLabelTextWhenClassIsBlank;

        public ClassedRectangle()
        {
            // This must run before anything touches the named elements, because they are null
            // until the XAML is loaded.
            this.InitializeComponent();
            this.resourceDictionaryReader = new ResourceDictionaryReader();
            // Read once here and reused by UpdateUI whenever Class is null.
            this.ClassComboBoxLabelTextWhenClassIsBlank = resourceDictionaryReader.GetValue<string>("AnnotationClassComboBoxLabelTextWhenClassIsBlank");
        }

        /// <summary>
        /// This method controls the display state of the CheckBox that controls the highlight rendering and text rendering of annotated rectangular. 
        /// このメソッドは、アノテーションされた矩形のハイライト描画やテキスト描画を制御するチェックボックスの表示状態を制御します。 
        /// </summary>
        /// <param name="visible"></param>
        public void SetVisibilityAnnotation(bool visible)
        {
            // 透明度用の値を一次変数に格納
            // Store the value for transparency in the primary variable
            double opacity = 1.0;

            // 各字種領域矩形内外の描画を
            // 透明化処理
            // Drawing inside and outside each character type area rectangle
            // Transparency process
            if (visible is false)
            {
                opacity = 0.0;
            }
            // Opacity leaves layout unchanged and is independent of IsBorderVisible, so the border
            // shows only when both allow it. The prediction triangle is not touched.
            this.Rect.Opacity = opacity;
            this.ClassNameCanvas.Opacity = opacity;
        }

        /// <summary>
        /// Sets the physical width, physical height, and annotation class for prediction or annotation results. 
        /// 予測やアノテーションの結果の物理的な横幅、物理的な縦幅、アノテーションクラスを設定します。 
        /// </summary>
        private void UpdateUI()
        {
            var currentClass = this.Class;
            if (currentClass is null)
            {
                // クラス未定義のときのクラス名表示
                // Class name display when class is undefined
                this.ClassNameText.Text = ClassComboBoxLabelTextWhenClassIsBlank;
            }
            else
            {
                // 設定されているクラス名で表示
                // Display with the set class name
                this.ClassNameText.Text = this.Class.ClassName;
            }

            // 色の設定
            // Color Preferences
            this.Rect.Stroke = new SolidColorBrush(this.Color);
            // The label shares the stroke brush, so its background always matches the border
            // colour.
            this.ClassNameCanvas.Background = this.Rect.Stroke;
            
            // Character configuration
            if (this.Color.R > 150 && this.Color.B > 150 && this.Color.G > 150)
            {
                // All three channels above 150 count as a light colour and get dark text. For
                // example, the default White (255,255,255) gets dark text and (200,200,100) gets
                // white text.
                this.ClassNameText.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x1E, 0x1E, 0x64));
            }
            else
            {
                this.ClassNameText.Foreground = new SolidColorBrush(Colors.White);
            }

            // 物理的ななサイズに応じた各種設定
            // Various settings according to physical size
            this.RectCanvas.Width = this.Width;
            this.RectCanvas.Height = this.Height;
            // The label height is a tenth of Height, so Height 500 gives a 50 px label.
            this.ClassNameCanvas.Height = this.Height * 0.1;
            // Height 30 gives label 3 and font 20. Height 1500 gives label 150 and font 148.
            // Height 4000 gives label 400 and a font capped at 300.
            if (this.ClassNameCanvas.Height - 2 > 0)
            {
                if (this.ClassNameCanvas.Height < 100)
                {
                    this.ClassNameText.FontSize = 20;
                }
                else if (this.ClassNameCanvas.Height > 300)
                {
                    this.ClassNameText.FontSize = 300;
                }
                else
                {
                    this.ClassNameText.FontSize = this.ClassNameCanvas.Height - 2;
                }
            }
            else
            {
                // WPF rejects a font size of 0, so a tiny positive size is used when the label is
                // 2 px or less (Height 20 or less).
                this.ClassNameText.FontSize = 0.01;
            }

            // Integer division happens first, so Width 100 gives 33 * 2 = 66 and Width 1 gives 0.
            this.ClassNameCanvas.Width = this.Width / 3 * 2;
            // Only the bottom-right corner is rounded, by a quarter of the label height.
            this.ClassNameCanvas.CornerRadius = new CornerRadius(0, 0, (this.ClassNameCanvas.Height / 4), 0);

            // Narrow boxes get a heavier border. With Height 500 the label is 50, so the thickness
            // is 12.5 at width 200 or less and about 7.1 above that. The thickness follows Height,
            // not Width.
            if (this.RectCanvas.Width <= 200)
            {
                this.Rect.StrokeThickness = this.ClassNameCanvas.Height / 4;
            }
            else
            {
                this.Rect.StrokeThickness = this.ClassNameCanvas.Height / 7;
            }

            // 字種領域矩形の描画状態
            // Drawing state of character type area rectangle
            if (this.IsBorderVisible)
            {
                this.Rect.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the rectangle's place in the layout.
                this.Rect.Visibility = Visibility.Hidden;
            }
        }
    }
}
