/*
 * Draws one clickable ClassedRectangle for each bounding box in the ClassedBoundingBoxes
 * dependency property. Each rectangle is colored by its annotated class and, when predictions are
 * set, by a predicted class. A left click assigns SelectedClass to that box. CreateClassedRegion
 * rebuilds every rectangle whenever the bound dictionary is replaced or predictions change, and
 * _classedRegionRelationships maps each drawn rectangle back to its box. A click writes the class
 * into ClassedBoundingBoxes, redraws the rectangle and raises AnnotationChanged. Clicks only
 * assign while IsSetableClass and IsEditable are both true; IsSetableClass follows
 * IsDisplayAnnotation, mouse enter and leave, and the Ctrl key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// ClassingCanvas.xaml の相互作用ロジック
    /// </summary>
    public partial class ClassingCanvas : UserControl
    {
        /// <summary>
        /// Predicted class per box, reached through the _predictedClassedRegion alias; it is
        /// separate from the annotations in ClassedBoundingBoxes and is null when no usable
        /// predictions were set.
        /// </summary>
        private Dictionary<Belsarel.VI.Core.Data.IBoundingBox, ClassData> _classedBoundingBoxes;

        /// <summary>
        /// Class-to-color table passed to TaskColor.GetClassColor when drawing; it starts with only
        /// the unknown class and is replaced by SetClassColors.
        /// </summary>
        private Dictionary<ClassData, System.Drawing.Color> ClassColors;
        /// <summary>
        /// Reverse map from each rectangle on ClassedRegionCanvas to its bounding box;
        /// DrawClassedRegion uses it to decide between updating an existing rectangle and creating
        /// a new one.
        /// </summary>
        private Dictionary<ClassedRectangle, Belsarel.VI.Core.Data.IBoundingBox> _classedRegionRelationships;
        private ClassData _selectedClass = null;

        private ResourceDictionaryReader _resourceDictionaryReader;
        private string _strDefualtClassName;

        public event EventHandler AnnotationChanged;


        /// <summary>
        /// Set by the first key pressed and cleared on any key release, or on mouse enter when no
        /// Ctrl key is held; while set, later key downs and mouse-enter re-enabling are skipped.
        /// </summary>
        bool _flgCommandKeyDown = false;
        /// <summary>
        /// IsSetableClass as it was when Ctrl went down, restored when Ctrl is released.
        /// </summary>
        bool _flgValueBackup = false;

        bool _isSetableClass = true;
        System.Drawing.Size _imageSize = new System.Drawing.Size(0,0);
        bool _isEditable = true;

        public bool IsDisplayAnnotation
        {
            get { return (bool)this.GetValue(IsDisplayAnnotationProperty); }
            set { this.SetValue(IsDisplayAnnotationProperty, value); }
        }

        /// <summary>
        /// Defaults to true; a change also switches click assignment on or off and shows or hides
        /// the annotation on every drawn rectangle.
        /// </summary>
        public static readonly DependencyProperty IsDisplayAnnotationProperty =
            DependencyProperty.Register("IsDisplayAnnotation",
                                        typeof(bool),
                                        typeof(ClassingCanvas),
                                        new PropertyMetadata(true, (s, e) =>
            {
                if (!(s is ClassingCanvas ct)) return;
                ct.IsSetableClass = ct.IsDisplayAnnotation;
                ct.SetVisibilityAnnotation(ct.IsDisplayAnnotation);
            }));

        public Dictionary<Belsarel.VI.Core.Data.IBoundingBox, ClassData> ClassedBoundingBoxes
        {
            get { return (Dictionary<Belsarel.VI.Core.Data.IBoundingBox, ClassData>)this.GetValue(ClassedBoundingBoxesProperty); }
            set { this.SetValue(ClassedBoundingBoxesProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default; assigning a different dictionary redraws everything, but
        /// changing the entries of the same dictionary in place does not trigger this callback.
        /// </summary>
        public static readonly DependencyProperty ClassedBoundingBoxesProperty =
            DependencyProperty.Register("ClassedBoundingBoxes",
                                        typeof(Dictionary<Belsarel.VI.Core.Data.IBoundingBox, ClassData>),
                                        typeof(ClassingCanvas),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
                                        {
                                            if (!(s is ClassingCanvas ct)) return;
                                            ct.CreateClassedRegion();
                                        }));

        private Dictionary<Belsarel.VI.Core.Data.IBoundingBox, ClassData> _predictedClassedRegion
        {
            get { return _classedBoundingBoxes; }
            set { _classedBoundingBoxes = value; }
        }
        /// <summary>
        /// The setter raises AnnotationChanged on every assignment, even when the same class is set
        /// again.
        /// </summary>
        public ClassData SelectedClass
        {
            get { return _selectedClass; }
            set
            {
                _selectedClass = value;
                AnnotationChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public bool IsSetableClass
        {
                get { return _isSetableClass; }
                set { _isSetableClass = value; }
        }
        /// <summary>
        /// Resizes the control to the image's pixel size, so bounding-box coordinates are used
        /// directly as canvas positions; an equal size is ignored.
        /// </summary>
        public System.Drawing.Size ImageSize
        {
            get { return _imageSize; }
            set {
                if(_imageSize.Width != value.Width || _imageSize.Height != value.Height)
                {
                    _imageSize = value;
                    this.Width = ImageSize.Width;
                    this.Height = ImageSize.Height;
                }
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set { _isEditable = value; }
        }

        /// <summary>
        /// ClassedBoundingBoxes is still null here, so CreateClassedRegion only clears the canvas;
        /// colors start with just the unknown class until SetClassColors is called.
        /// </summary>
        public ClassingCanvas()
        {
            InitializeComponent();
            this.CreateClassedRegion();

            var td = new TaskData();
            td.AppendClass(new ClassData(Constants.UnknownClassName));
            this.SetClassColors(td.GetClassColors());

            _resourceDictionaryReader = new ResourceDictionaryReader();
            _strDefualtClassName = _resourceDictionaryReader.GetValue<string>(MessageManager.Keys.Classification_DefaultClassName);
        }
        /// <summary>
        /// The argument is cast, so it must really be a Dictionary&lt;ClassData, Color&gt; or an
        /// InvalidCastException follows.
        /// </summary>
        public void SetClassColors(IReadOnlyDictionary<ClassData, System.Drawing.Color> classColors)
        {
            this.ClassColors = (Dictionary<ClassData, System.Drawing.Color>)classColors;
        }

        /// <summary>
        /// For each annotated box, finds the nearest prediction region and maps its best class name
        /// to a class in taskData.ClassList; boxes without a prediction or a matching name get no
        /// entry and so no predicted class.
        /// </summary>
        public void SetPredictedClassedBoundingBoxes(IPredictionData predictionData, TaskData taskData)
        {
            if (taskData == null) throw new ArgumentNullException(nameof(taskData));

            // Cleared first so old predictions vanish when the new data is not classification data
            // or has no regions.
            _predictedClassedRegion = null;

            if (predictionData is ClassificationPredictionData cpd && cpd.Regions != null && cpd.Regions.Any())
            {
                var cr = new Dictionary<Belsarel.VI.Core.Data.IBoundingBox, ClassData>();
                // ClassedBoundingBoxes is expected to be set here, since its keys drive the
                // lookup.
                foreach (var key in ClassedBoundingBoxes.Keys)
                {
                    var prediction = cpd.GetNearestClassificationRegionPredictionData(key);
                    if (prediction == null) continue;
                    // If several classes share the name, the first in ClassList is used.
                    var c = taskData.ClassList.FirstOrDefault(data => data.ClassName == prediction.BestClassName);
                    if (c == null) continue; // 不明クラスなら登録せず
                    cr.Add(key, c);
                }
                _predictedClassedRegion = cr;
            }

            CreateClassedRegion();
        }

        private void SetVisibilityAnnotation(bool flg)
        {
            if (_classedRegionRelationships != null)
            {
                foreach (var cr in _classedRegionRelationships.Keys)
                {
                    cr.SetVisibilityAnnotation(flg);
                }
            }
        }

        /// <summary>
        /// The relationship map is recreated before the canvas is cleared, so every box goes
        /// through the create branch of DrawClassedRegion and gets a fresh rectangle and click
        /// handler.
        /// </summary>
        private void CreateClassedRegion()
        {

            _classedRegionRelationships = new Dictionary<ClassedRectangle, Belsarel.VI.Core.Data.IBoundingBox>();
            ClassedRegionCanvas.Children.Clear();
            if (ClassedBoundingBoxes != null)
            {
                foreach (var cr in ClassedBoundingBoxes)
                {
                    DrawClassedRegion(cr.Key, cr.Value, GetPredictClass(cr.Key));
                }
            }
        }

        /// <summary>
        /// Scans with IBoundingBox.Equal instead of a dictionary lookup, so a prediction matches
        /// any box that Equal accepts, not only the same key object; returns null when nothing
        /// matches.
        /// </summary>
        private ClassData GetPredictClass(Belsarel.VI.Core.Data.IBoundingBox boundingBox)
        {
            if (_predictedClassedRegion != null)
            {
                if (_predictedClassedRegion.Count > 0)
                {
                    foreach (var key in _predictedClassedRegion)
                    {
                        if (key.Key.Equal(boundingBox))
                        {
                            return key.Value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no rectangle has been drawn for the box.
        /// </summary>
        public ClassedRectangle GetClassedRegion(Belsarel.VI.Core.Data.IBoundingBox boundingBox)
        {
            ClassedRectangle cr = null;
            if (_classedRegionRelationships.ContainsValue(boundingBox))
            {
                cr = _classedRegionRelationships.First(x => x.Value == boundingBox).Key;
            }
            return cr;
        }

        /// <summary>
        /// classedRegion must be in the relationship map or the indexer throws; the redraw takes
        /// the update branch, and the dictionary is changed in place, so AnnotationChanged is
        /// raised here explicitly.
        /// </summary>
        private void UpdateClassedRegion(ClassedRectangle classedRegion, ClassData annotationClass, ClassData predictClass)
        {
            Belsarel.VI.Core.Data.IBoundingBox boundingBox = _classedRegionRelationships[classedRegion];

            DrawClassedRegion(boundingBox, annotationClass, predictClass);

            // The unknown class is stored as null, which marks the box as unannotated in the bound
            // dictionary.
            if (annotationClass.IsUnknownClass)
            {
                ClassedBoundingBoxes[boundingBox] = null;
            }
            else
            {
                ClassedBoundingBoxes[boundingBox] = annotationClass;
            }

            AnnotationChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public void ForceFocus()
        {
            this.Focus();
        }

        /// <summary>
        /// Converts both class colors to WPF colors, then either updates the rectangle already
        /// drawn for the region or creates, positions and wires a new one.
        /// </summary>
        private void DrawClassedRegion(Belsarel.VI.Core.Data.IBoundingBox region, ClassData annotationClass, ClassData predictClass)
        {
            var annotationClassColor = TaskColor.GetClassColor(annotationClass, this.ClassColors);
            var backgroundColor = System.Windows.Media.Color.FromArgb(annotationClassColor.A, annotationClassColor.R, annotationClassColor.G, annotationClassColor.B);
            var predictClassColor = TaskColor.GetClassColor(predictClass, this.ClassColors);
            var predictColor = System.Windows.Media.Color.FromArgb(predictClassColor.A, predictClassColor.R, predictClassColor.G, predictClassColor.B);

            // Only class, colors and visibility change on update; position, size and rotation stay
            // as first drawn.
            if (_classedRegionRelationships.ContainsValue(region))
            {
                var classedRegion = _classedRegionRelationships.First(x => x.Value == region).Key;
                classedRegion.Class = annotationClass;
                classedRegion.Color = backgroundColor;
                classedRegion.PredictClass = predictClass;
                classedRegion.PredictColor = predictColor;
                classedRegion.SetVisibilityAnnotation(IsDisplayAnnotation);
            }
            else
            {
                var classedRegion = new ClassedRectangle()
                {
                    Width = region.Rect.Width,
                    Height = region.Rect.Height,
                    Class = annotationClass,
                    Color = backgroundColor,
                    PredictClass = predictClass,
                    PredictColor = predictColor
                };
                ClassedRegionCanvas.Children.Add(classedRegion);
                _classedRegionRelationships.Add(classedRegion, region);

                Canvas.SetLeft(classedRegion, region.Rect.X);
                Canvas.SetTop(classedRegion, region.Rect.Y);
                // Rotation is about the rectangle's center; for example a 100 by 40 box turns
                // about (50, 20) within its own space.
                if( region.Angle != 0)
                        classedRegion.RenderTransform = new RotateTransform()
                        {
                            Angle = region.Angle,
                            CenterX = (classedRegion.Width /2),
                            CenterY = (classedRegion.Height /2)
                        };

                // Passes the rectangle's current PredictClass so a reassignment keeps the shown
                // prediction.
                classedRegion.MouseLeftButtonDown += (sender, e) =>
                {
                    if (this.IsSetableClass && IsEditable)
                    {
                        UpdateClassedRegion((ClassedRectangle)sender, this.SelectedClass, classedRegion.PredictClass);
                    }
                };
                classedRegion.SetVisibilityAnnotation(IsDisplayAnnotation);
            }
        }

        // Markup Canvas上でのホイールでの値変更をMarkupCanvasに伝達するため
        public double CanvasScale { get; set; } = 1;
        /// <summary>
        /// Leaving the control stops clicks from assigning classes until the mouse enters again.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.IsSetableClass = false;
        }
        /// <summary>
        /// Takes focus so key events reach OnKeyDown and OnKeyUp; the Ctrl check clears a flag left
        /// set when the key was released elsewhere, and then assignment follows
        /// IsDisplayAnnotation.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.ForceFocus();
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                _flgCommandKeyDown = false;
            }
            if (_flgCommandKeyDown) return;
            this.IsSetableClass = IsDisplayAnnotation;
        }

        /// <summary>
        /// Only the first key of a press sequence is handled; for example, Shift then Ctrl sets the
        /// flag on Shift and ignores Ctrl, so assignment stays as it was.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));

            if (_flgCommandKeyDown) return;

            _flgCommandKeyDown = true;
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                _flgValueBackup = this.IsSetableClass;
                this.IsSetableClass = false;
            }
        }

        /// <summary>
        /// Any key release clears the flag, but only a Ctrl release restores the saved
        /// IsSetableClass.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            _flgCommandKeyDown = false;
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                IsSetableClass = _flgValueBackup;
        }

    }
}
