/*
 * Draws a task as a scalable block with connection points. ChangeVisibility rebuilds the block
 * whenever TaskData, HasConntact or ControlWidth changes: its size, color, title, name, icon and
 * contact ellipses. Each ellipse is paired with a ContactData in ContactDictionary: one input
 * contact on top for predict and rule-based tasks, and one output contact per class below.
 * Pressing a contact raises ContactMouseLeftDown with that ContactData, whose RelativePoint is
 * first refreshed to the ellipse centre in BlockBorder coordinates. Pressing the bottom border
 * does the same for a lone output, or raises BottomAllContactMouseLeftDown when there are several.
 * Click comes from left-button release; its handler is detached on contact presses and reattached
 * 900 ms later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Belsarel.VI.App.Common.Components.Model;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// TaskBlock.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskBlock : UserControl, INotifyPropertyChanged
    {
        #region VM
        /// <summary>
        /// Notifies bindings for the plain CLR properties IsEditable and AnnotationColorBrush; the
        /// dependency properties notify through WPF itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        /// <summary>
        /// Holds the only output ellipse when ClassList has exactly one entry, and null otherwise.
        /// BlackAreaMouseDown uses it to treat a border press as a press on that contact.
        /// </summary>
        private Ellipse l = null;
        /// <summary>
        /// Raised with this control as sender, but only while TaskBlock_MouseLeftButtonUp is
        /// attached.
        /// </summary>
        public event MouseButtonEventHandler Click;
        /// <summary>
        /// The sender is the pressed contact's ContactData, not the control, so handlers must cast
        /// sender to ContactData.
        /// </summary>
        public event EventHandler ContactMouseLeftDown;
        /// <summary>
        /// The sender is the List&lt;ContactData&gt; from BottomContacts, with every RelativePoint
        /// freshly computed.
        /// </summary>
        public event EventHandler BottomAllContactMouseLeftDown;
        /// <summary>
        /// When false, ChangeVisibility builds no ellipses and collapses BottomAllContactBorder, so
        /// no contact events can be raised.
        /// </summary>
        public static readonly DependencyProperty HasConntactProperty = DependencyProperty.Register(nameof(HasConntact), typeof(bool), typeof(TaskBlock), new PropertyMetadata(true, (s, e) =>
        {
            var control = s as TaskBlock;

            control?.ChangeVisibility();
        }));
        /// <summary>
        /// The callback sets Visibility only on input ellipses that exist at the moment of the
        /// change.
        /// </summary>
        public static readonly DependencyProperty TopContactsVisibilityProperty = DependencyProperty.Register(nameof(TopContactsVisibility), typeof(Visibility), typeof(TaskBlock), new PropertyMetadata(Visibility.Visible, (s, e) =>
        {
            var control = s as TaskBlock;

            if (control != null)
            {
                foreach (var contact in control.ContactDictionary)
                {
                    if (contact.Value.ContactType == ContactType.Input)
                    {
                        contact.Key.Visibility = control.TopContactsVisibility;
                    }
                }
            }
        }));
        /// <summary>
        /// ChangeVisibility re-applies this value to BottomAllContactBorder on every rebuild,
        /// except when it collapses the border because there are no contacts.
        /// </summary>
        public static readonly DependencyProperty BottomContactsVisibilityProperty = DependencyProperty.Register(nameof(BottomContactsVisibility), typeof(Visibility), typeof(TaskBlock), new PropertyMetadata(Visibility.Visible, (s, e) =>
        {
            var control = s as TaskBlock;

            if (control != null)
            {
                control.BottomAllContactBorder.Visibility = control.BottomContactsVisibility;
            }
        }));
        public static readonly DependencyProperty TaskDataProperty = DependencyProperty.Register(nameof(TaskData), typeof(TaskData), typeof(TaskBlock), new PropertyMetadata(null, (s, e) =>
        {
            var control = s as TaskBlock;

            control?.ChangeVisibility();
        }));
        public bool HasConntact
        {
            get { return (bool)GetValue(HasConntactProperty); }
            set
            {
                SetValue(HasConntactProperty, value);
            }
        }

        public Visibility TopContactsVisibility
        {
            get { return (Visibility)GetValue(TopContactsVisibilityProperty); }
            set
            {
                SetValue(TopContactsVisibilityProperty, value);
            }
        }
        public Visibility BottomContactsVisibility
        {
            get { return (Visibility)GetValue(BottomContactsVisibilityProperty); }
            set
            {
                SetValue(BottomContactsVisibilityProperty, value);
            }
        }

        public TaskData TaskData
        {
            get { return (TaskData)GetValue(TaskDataProperty); }
            set
            {
                SetValue(TaskDataProperty, value);
            }
        }

        /// <summary>
        /// Drives the icon lookup, the predict and rule-based checks, and the Click filter.
        /// </summary>
        public TaskType TaskType
        {
            get
            {
                // Without TaskData the task type is None.
                return TaskData?.TaskType ?? TaskType.None;
            }
        }

        public string TaskName
        {
            get
            {
                // Shows the literal text "Null" as the block name when no TaskData is set.
                return TaskData?.Name ?? "Null";
            }
        }
        #region SizeInfo
        /// <summary>
        /// The default of OriginBlockWidth gives a scale ratio of 1 in ChangeVisibility.
        /// </summary>
        public static readonly DependencyProperty ControlWidthProperty = DependencyProperty.Register(nameof(ControlWidth), typeof(double), typeof(TaskBlock), new PropertyMetadata(OriginBlockWidth, (s, e) =>
        {
            var control = s as TaskBlock;

            control?.ChangeVisibility();
        }));

        public double ControlWidth
        {
            get { return (double)GetValue(ControlWidthProperty); }
            set
            {
                SetValue(ControlWidthProperty, value);
            }
        }
        #endregion
        #region WorkState
        /// <summary>
        /// Only these five types get an input contact, unless the type's category is RuleBase.
        /// </summary>
        public bool IsPredictTask
        {
            get
            {
                switch (TaskType)
                {
                    case TaskType.Classification:
                    case TaskType.Segmentation:
                    case TaskType.Detection:
                    case TaskType.AnomalyDetection:
                    case TaskType.TextDetection:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsRuleBaseTask
        {
            get
            {
                return TaskType.GetCategory() == TaskCategory.RuleBase;
            }
        }
        /// <summary>
        /// Each read builds a new list and recomputes every input contact's RelativePoint from the
        /// current layout.
        /// </summary>
        public List<ContactData> TopContacts
        {
            get
            {
                return GetContacts(ContactType.Input);
            }
        }
        public List<ContactData> BottomContacts
        {
            get
            {
                return GetContacts(ContactType.Output);
            }
        }
        /// <summary>
        /// Returns the first output contact whose ClassName equals name, or null if none does.
        /// Because it goes through BottomContacts, it also refreshes the positions of all output
        /// contacts.
        /// </summary>
        public ContactData GetBottomClassCintact(string name)
        {
            foreach (var contact in BottomContacts)
            {
                if (contact.ClassName == name)
                {
                    return contact;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the ContactData values of one direction, after storing each ellipse's centre
        /// relative to BlockBorder in RelativePoint. Callers therefore get positions that match the
        /// current layout.
        /// </summary>
        private List<ContactData> GetContacts(ContactType contactType)
        {
            var contacts = new List<ContactData>();

            foreach (var pair in ContactDictionary)
            {
                if (contactType == pair.Value.ContactType)
                {
                    // Finds the ellipse that owns this ContactData by searching the dictionary for
                    // the matching value.
                    var contact = ContactDictionary.First(x => x.Value == pair.Value).Key;

                    var contactAbsolutePoint = contact.TranslatePoint(new Point(0, 0), this.BlockBorder);
                    // TranslatePoint gives the ellipse's top-left corner in BlockBorder space, and
                    // half the size is added to reach the centre. Example: a corner at (46, 0)
                    // with Width and Height 8 gives RelativePoint (50, 4).
                    ContactDictionary[contact].RelativePoint = new Point(contactAbsolutePoint.X + contact.Width / 2,  contactAbsolutePoint.Y + contact.Height / 2);
                    contacts.Add(pair.Value);
                }
            }

            return contacts;
        }
        /// <summary>
        /// Binds two-way by default. The callback forwards the new value to TrainingImage.Show.
        /// </summary>
        public static readonly DependencyProperty IsTrainingProperty = DependencyProperty.Register(nameof(IsTraining), typeof(bool), typeof(TaskBlock), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
        {
            var control = s as TaskBlock;

            if (control != null)
            {
                control.TrainingImage.Show = (bool)e.NewValue;
            }
        }));

        public bool IsTraining
        {
            get { return (bool)GetValue(IsTrainingProperty); }
            set
            {
                SetValue(IsTrainingProperty, value);
            }
        }

        bool isLockTask = false;

        /// <summary>
        /// Setting this raises change notifications for AnnotationColorBrush and IsEditable, but
        /// not for IsLockTask itself. While true, the contact and bottom-border press handlers
        /// return early.
        /// </summary>
        public bool IsLockTask
        {
            get { return isLockTask; }
            set
            {
                isLockTask = value;
                RaisePropertyChanged(nameof(AnnotationColorBrush));
                RaisePropertyChanged(nameof(IsEditable));
            }
        }

        public bool IsEditable
        {
            get
            {
                return !IsLockTask;
            }
        }

        /// <summary>
        /// Binds two-way by default. The callback shows or hides EffectBorder through
        /// ChangeEffectBorder.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(TaskBlock), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) =>
        {
            var control = s as TaskBlock;

            control?.ChangeEffectBorder((bool)e.NewValue);
        }));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        Brush _annotationColorBrush;

        public Brush AnnotationColorBrush
        {
            get
            {
                return _annotationColorBrush;
            }
            set
            {
                _annotationColorBrush = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Maps each ellipse currently on TopContactGrid or BottomContactGrid to its ContactData.
        /// ChangeVisibility clears and refills it, so entries from a previous TaskData do not
        /// survive a rebuild.
        /// </summary>
        Dictionary<Ellipse, ContactData> ContactDictionary = new Dictionary<Ellipse, ContactData>();
        #endregion 
        /// <summary>
        /// Milliseconds that the release-to-Click handler stays detached after construction or
        /// after a contact press.
        /// </summary>
        readonly int DoubleClickTime = 900;
        readonly Dictionary<TaskCategory, BitmapImage> iconDic;
        readonly TaskTypeText taskTypeText = new TaskTypeText();
        /// <summary>
        /// Reference dimensions at ratio 1; ChangeVisibility multiplies them by ControlWidth /
        /// OriginBlockWidth.
        /// </summary>
        const double OriginBlockWidth = 100;
        const double OriginBlockHeight = 60;
        const double MarginRatio = 1.5;
        const double OriginContactSize = 8;
        const double OriginLineThickness = 8;

        public TaskBlock()
        {
            InitializeComponent();

            var resourceDictionaryReader = new ResourceDictionaryReader();
            // A TaskType whose category is not one of these five keys would make the icon lookup
            // in ChangeVisibility throw KeyNotFoundException.
            iconDic = new Dictionary<TaskCategory, BitmapImage>()
            {
                { TaskCategory.MachineLearning, resourceDictionaryReader.GetValue<BitmapImage>("AITaskThumbnail") },
                { TaskCategory.TextDetection, resourceDictionaryReader.GetValue<BitmapImage>("AnnotationTaskThumbnail") },
                { TaskCategory.Input, resourceDictionaryReader.GetValue<BitmapImage>("ImageProcTaskThumbnail") },
                { TaskCategory.RuleBase, resourceDictionaryReader.GetValue<BitmapImage>("RuleBaseTaskThumbnail") },
                { TaskCategory.None, resourceDictionaryReader.GetValue<BitmapImage>("TaskGroupThumbnail") }
            };

            // The wait runs on a thread-pool thread, and Dispatcher.Invoke returns to the UI
            // thread to touch the event. Removing the handler before adding it keeps exactly one
            // subscription. Until the wait ends, releases raise no Click.
            Task.Run(() =>
            {
                Thread.Sleep(DoubleClickTime);
                Dispatcher.Invoke(() =>
                {
                    this.MouseLeftButtonUp -= TaskBlock_MouseLeftButtonUp;
                    this.MouseLeftButtonUp += TaskBlock_MouseLeftButtonUp;
                });
            });
        }

        /// <summary>
        /// Runs on left-button release while attached. The press handlers detach it, so the release
        /// that ends a contact press does not also count as a click on the block.
        /// </summary>
        private void TaskBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // None blocks never raise Click.
            switch (TaskType)
            {
                case TaskType.None:
                    break;
                default:
                    Click?.Invoke(this, e);
                    break;
            }
        }

        private void ChangeVisibility()
        {
            // Example: ControlWidth 150 gives a ratio of 1.5. The block becomes 150 by 90, the
            // contact width 12, and the text margins 2.25 horizontally and 12 vertically.
            var ratio = ControlWidth / OriginBlockWidth;

            //--> width/height
            this.Width = OriginBlockWidth * ratio;
            this.Height = OriginBlockHeight * ratio;

            //--> contact
            ForContactSize.Width = OriginContactSize * ratio;

            //--> TextMargin
            TaskNameTextViewBox.Margin = new Thickness(MarginRatio * ratio, OriginLineThickness * ratio, MarginRatio * ratio, OriginLineThickness * ratio);

            //--> color
            var color = TaskColor.GetTaskColor(TaskData);
            // Copies the task color into a new SolidColorBrush on every rebuild.
            this.BlockBorder.Background = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));

            //--> TaskType
            TaskTitleTextBlock.Text = taskTypeText.GetTaskTypeName(TaskData);

            //--> TaskName
            TaskNameTextBlock.Text = TaskName;

            //--> Icon
            TaskImage.Source = iconDic[TaskType.GetCategory()];

            // Clears the grids, the dictionary and the border subscription first, so repeated
            // rebuilds neither stack ellipses nor leave stale press handlers.
            TopContactGrid.Children.Clear();
            BottomContactGrid.Children.Clear();
            ContactDictionary.Clear();
            this.BottomAllContactBorder.MouseDown -= BlackAreaMouseDown;
            this.BottomAllContactBorder.Visibility = BottomContactsVisibility;

            // Without contacts or TaskData, the method returns before the annotation subscription
            // and the InitAnnotationBrush call below, so AnnotationColorBrush keeps its previous
            // value.
            if (!HasConntact || TaskData == null)
            {
                this.BottomAllContactBorder.Visibility = Visibility.Collapsed;
                return;
            }

            #region TopContact
            TopContactGrid.ColumnDefinitions.Clear();

            // A single input ellipse in one star-sized column, tagged as Input and owned by the
            // current TaskData.
            if (IsPredictTask || IsRuleBaseTask)
            {
                TopContactGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                var ellipse = new Ellipse();
                ellipse.MouseLeftButtonDown += ContactsMouseDown;
                ellipse.ToolTip = TaskData.Name + "（入力口）";
                ContactDictionary.Add(ellipse, new ContactData()
                {
                    ContactType = ContactType.Input,
                    ParentTask = TaskData
                });

                TopContactGrid.Children.Add(ellipse);

                Grid.SetColumn(ellipse, 0);
                Grid.SetRow(ellipse, 0);
            }
            #endregion

            this.BottomAllContactBorder.ToolTip = null;
            #region BottomContact
            BottomContactGrid.ColumnDefinitions.Clear();
            // Resets the lone-output reference so that a border press cannot target an ellipse
            // from an earlier rebuild.
            l = null;
            if (TaskData.ClassList != null)
            {
                // With two or more classes, a press on the bottom border means all outputs, which
                // BlackAreaMouseDown reports through BottomAllContactMouseLeftDown.
                if (TaskData.ClassList.Count > 1)
                {
                    this.BottomAllContactBorder.MouseDown += BlackAreaMouseDown;
                    this.BottomAllContactBorder.ToolTip = "すべての出力口";
                }
                var i = 0;

                // Adds one star-sized column and one output ellipse per class, in ClassList order,
                // so the columns share the width equally.
                foreach (var classData in TaskData.ClassList)
                {
                    BottomContactGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    var ellipse = new Ellipse();
                    ellipse.MouseLeftButtonDown += ContactsMouseDown;
                    // Hovering an output ellipse detaches the border press handler, and leaving
                    // reattaches it. A press made while over an ellipse is then handled only by
                    // ContactsMouseDown.
                    ellipse.MouseEnter += Ellipse_MouseEnter;
                    ellipse.MouseLeave += Ellipse_MouseLeave;
                    // With exactly one class, the ellipse and the whole bottom border carry the
                    // task's name, and a border press acts as a press on this ellipse.
                    if (TaskData.ClassList.Count == 1)
                    {
                        l = ellipse;
                        this.BottomAllContactBorder.MouseDown += BlackAreaMouseDown;
                        ellipse.ToolTip = TaskData.Name + "（出力口）";
                        this.BottomAllContactBorder.ToolTip = TaskData.Name + "（出力口）";
                    }
                    else
                    {
                        ellipse.ToolTip = classData.ClassName + "（出力口）";
                    }

                    ContactDictionary.Add(ellipse, new ContactData()
                    {
                        ContactType = ContactType.Output,
                        ParentTask = TaskData,
                        ClassName = classData.ClassName
                    });

                    BottomContactGrid.Children.Add(ellipse);

                    Grid.SetColumn(ellipse, i);
                    Grid.SetRow(ellipse, i);
                    i++;
                }
            }

            #endregion
            // Re-evaluates the annotation brush whenever the current TaskData reports an
            // annotation color change. A subscription is added on each rebuild that reaches this
            // point.
            TaskData.AnnotationColorUpdated += (sender, e) => InitAnnotationBrush();

            InitAnnotationBrush();
        }

        private void InitAnnotationBrush()
        {
            // A brush would exist only for an annotation task with at least one class; no
            // TaskType is one, so it stays null.
            AnnotationColorBrush = null;
        }

        private void Ellipse_MouseLeave(object sender, MouseEventArgs e)
        {
            this.BottomAllContactBorder.MouseDown += BlackAreaMouseDown;
        }

        private void Ellipse_MouseEnter(object sender, MouseEventArgs e)
        {
            this.BottomAllContactBorder.MouseDown -= BlackAreaMouseDown;
        }

        private void BlackAreaMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLockTask)
            {
                return;
            }

            // Detaching before raising the events keeps the matching release from raising Click.
            // The handler is reattached DoubleClickTime after the press, so a release later than
            // that still raises Click.
            this.MouseLeftButtonUp -= TaskBlock_MouseLeftButtonUp;

            // With a lone output, the border press is reported exactly like a press on that
            // ellipse, with its centre refreshed in the same way as in GetContacts.
            if (l != null)
            {
                var contact = l;

                var contactAbsolutePoint = contact.TranslatePoint(new Point(0, 0), this.BlockBorder);

                ContactDictionary[contact].RelativePoint = new Point(contactAbsolutePoint.X + contact.Width / 2, contactAbsolutePoint.Y + contact.Height / 2);
                ContactMouseLeftDown?.Invoke(ContactDictionary[contact], EventArgs.Empty);
            }
            else
            {
                // With several outputs, BottomContacts recomputes all their positions before the
                // list is passed as the sender.
                BottomAllContactMouseLeftDown?.Invoke(BottomContacts, EventArgs.Empty);
            }

            Task.Run(() =>
            {
                Thread.Sleep(DoubleClickTime);
                Dispatcher.Invoke(() =>
                {
                    this.MouseLeftButtonUp -= TaskBlock_MouseLeftButtonUp;
                    this.MouseLeftButtonUp += TaskBlock_MouseLeftButtonUp;
                });
            });
        }

        private void ContactsMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLockTask)
            {
                return;
            }
            this.MouseLeftButtonUp -= TaskBlock_MouseLeftButtonUp;

            // This handler is only attached to ellipses created in ChangeVisibility and registered
            // in ContactDictionary, so the cast and the lookup match a current entry.
            var contact = sender as Ellipse;

            var contactAbsolutePoint = contact.TranslatePoint(new Point(0, 0), this.BlockBorder);

            // Stores the ellipse centre relative to BlockBorder, using the same calculation as
            // GetContacts, before handing the ContactData to listeners.
            ContactDictionary[contact].RelativePoint = new Point(contactAbsolutePoint.X + contact.Width / 2, contactAbsolutePoint.Y + contact.Height / 2);
            ContactMouseLeftDown?.Invoke(ContactDictionary[contact], EventArgs.Empty);

            Task.Run(() =>
            {
                Thread.Sleep(DoubleClickTime);
                Dispatcher.Invoke(() =>
                {
                    this.MouseLeftButtonUp -= TaskBlock_MouseLeftButtonUp;
                    this.MouseLeftButtonUp += TaskBlock_MouseLeftButtonUp;
                });
            });

        }

        /// <summary>
        /// Shows the selection border at full opacity when selected and hides it at zero opacity
        /// otherwise, without changing the layout.
        /// </summary>
        private void ChangeEffectBorder(bool isEnable)
        {
            if (isEnable)
            {
                EffectBorder.Opacity = 1;
            }
            else
            {
                EffectBorder.Opacity = 0;
            }
        }
    }
}
