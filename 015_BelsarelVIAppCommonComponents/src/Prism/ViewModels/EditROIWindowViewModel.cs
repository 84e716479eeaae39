/*
 * Backs a dialog for editing region-of-interest boxes over an image, all stored under a single ROI
 * class. OnDialogOpened reads the image, crop type, minimum box size and initial boxes from the
 * dialog parameters, then OnRevert copies the boxes into a new one-entry dictionary that the view
 * binds to. Clone and delete change that working list and rebuild the dictionary, and the
 * BoundingBoxes getter keeps the selection on a box that is in the list. Apply returns the working
 * list, while Cancel returns no parameters.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using Size = System.Drawing.Size;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class EditROIWindowViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// Used as the parameter key both for the incoming boxes and for the edited list that Apply
        /// returns.
        /// </summary>
        public const string BoundingBoxesKey = "BoundingBoxesKey";
        public const string ViewImageKey = "ViewImageKey";
        public const string MinBoundingBoxSizeKey = "MinBoundingBoxSizeKey";
        public const string CropTypeKey = "CropTypeKey";

        private IReadOnlyDictionary<ClassData, IList<IBoundingBox>> _ClassBoundingBoxes;
        private IBoundingBox _SelectedBoundingBox;
        /// <summary>
        /// The boxes passed in when the dialog opened. They are only ever cloned, never edited, so
        /// Revert can restore them at any time.
        /// </summary>
        private IReadOnlyList<IBoundingBox> _BackupBoundingBoxes;
        private IReadOnlyDictionary<ClassData, Color> _ClassColors;
        private CropType _CropType;
        private ClassData roiClassData = new ClassData("ROI");
        private Color roiColor = Colors.Orange;
        private BitmapSource _Image;
        private Size _ImageSize;
        private int _MinBoundingBoxSize = 32;
        private bool _IsSameWH = true;
        private bool _IsMovable;
        private bool _IsSameSize = true;
        private readonly IResourceReader _resourceReader;

        public IReadOnlyDictionary<ClassData, IList<IBoundingBox>> ClassBoundingBoxes
        {
            get { return _ClassBoundingBoxes; }
            set
            {
                SetProperty(ref _ClassBoundingBoxes, value, nameof(ClassBoundingBoxes));
                // The list views below are derived from this dictionary, so they are raised here
                // so that bindings re-read them.
                RaisePropertyChanged(nameof(BoundingBoxes));

                RaisePropertyChanged(nameof(HasBoundingBoxes));
            }
        }

        public bool HasBoundingBoxes
        {
            // Looks only at the first class entry. OnRevert always builds exactly one, and the
            // result is false while the dictionary is still null.
            get { return ClassBoundingBoxes?.Values?.First()?.Any() == true; }
        }

        public IList<IBoundingBox> BoundingBoxes
        {
            get
            {
                // ToList returns a fresh copy on every read. Removing from the returned list does
                // not touch the stored one.
                var boxes = ClassBoundingBoxes?.Values?.FirstOrDefault()?.ToList();
                // If the selected box is not in the list, for example after a clone or delete
                // rebuilt the list from copies, selection moves to the first box, or to null if
                // the list is empty. When boxes is null the comparison is not false, so the
                // selection is left as it is.
                if (boxes?.Contains(SelectedBoundingBox ) == false)
                {
                    SelectedBoundingBox = boxes.FirstOrDefault();
                }
                return boxes;
            }
        }

        public IBoundingBox SelectedBoundingBox
        {
            get { return _SelectedBoundingBox; }
            set { SetProperty(ref _SelectedBoundingBox, value, nameof(SelectedBoundingBox)); }
        }

        public IReadOnlyDictionary<ClassData, Color> ClassColors
        {
            get { return _ClassColors; }
            set { SetProperty(ref _ClassColors, value, nameof(ClassColors)); }
        }

        public CropType CropType
        {
            get { return _CropType; }
            set
            {
                SetProperty(ref _CropType, value, nameof(CropType));
                // Sets the editing constraints the view binds to. Only BoundingBox lets boxes move
                // with free size. Padding, Stretch, Crop and any unlisted value keep boxes fixed,
                // same-size and square. ImageSize and WithoutCrop turn all three off.
                switch (CropType)
                {
                    case CropType.BoundingBox:
                        IsMovable = true;
                        IsSameSize = false;
                        IsSameWH = false;
                        break;
                    case CropType.Padding:
                    case CropType.Stretch:
                        IsMovable = false;
                        IsSameSize = true;
                        IsSameWH = true;
                        break;
                    case CropType.ImageSize:
                        IsMovable = false;
                        IsSameSize = false;
                        IsSameWH = false;
                        break;
                    case CropType.WithoutCrop:
                        IsMovable = false;
                        IsSameSize = false;
                        IsSameWH = false;
                        break;
                    case CropType.Crop:
                    default:
                        IsMovable = false;
                        IsSameSize = true;
                        IsSameWH = true;
                        break;
                }
            }
        }
        public ClassData ROIClassData
        {
            get { return roiClassData; }
            set
            {
                SetProperty(ref roiClassData, value, nameof(ROIClassData));
            }
        }

        public BitmapSource Image
        {
            get { return _Image; }
            set
            {
                SetProperty(ref _Image, value, nameof(Image));
                if (Image != null)
                {
                    // Width and Height are truncated to int. For example, 640.7 by 480.2 becomes
                    // 640 by 480.
                    ImageSize = new Size((int)Image.Width, (int)Image.Height);
                }
            }
        }
        public Size ImageSize
        {
            get { return _ImageSize; }
            set { SetProperty(ref _ImageSize, value, nameof(ImageSize)); }
        }
        public int MinBoundingBoxSize
        {
            get { return _MinBoundingBoxSize; }
            set { SetProperty(ref _MinBoundingBoxSize, value, nameof(MinBoundingBoxSize)); }
        }

     

        public bool IsSameWH
        {
            get { return _IsSameWH; }
            set { SetProperty(ref _IsSameWH, value, nameof(IsSameWH)); }
        }

        public bool IsMovable
        {
            get { return _IsMovable; }
            set { SetProperty(ref _IsMovable, value, nameof(IsMovable)); }
        }

        public bool IsSameSize
        {
            get => _IsSameSize;
            set { SetProperty(ref _IsSameSize, value, nameof(IsSameSize)); }
        }

        public DelegateCommand RevertCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand ApplyCommand { get; }

        public DelegateCommand<BoundingBoxChangedEventArgs> BoundingBoxesUpdatedCommand { get; }
        public DelegateCommand DeleteSelectedBoundingBoxCommand { get; }
        public DelegateCommand CloneSelectedBoundingBoxCommand { get; }

        public EditROIWindowViewModel(IResourceReader resourceReader)
        {
            _resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
            RevertCommand = new DelegateCommand(OnRevert);
            CancelCommand = new DelegateCommand(OnCancel);
            ApplyCommand = new DelegateCommand(OnApply);
            BoundingBoxesUpdatedCommand = new DelegateCommand<BoundingBoxChangedEventArgs>(BoundingBoxesUpdated);
            DeleteSelectedBoundingBoxCommand = new DelegateCommand(OnDeleteSelectedBoundingBox);
            CloneSelectedBoundingBoxCommand = new DelegateCommand(OnCloneSelectedBoundingBox);

            // The ROI class is drawn in orange. The key is the ClassData instance held when the
            // constructor runs.
            ClassColors = new Dictionary<ClassData, Color>
            {
                    { ROIClassData, roiColor },
                 
            };
        }

        private void OnCloneSelectedBoundingBox()
        {
            var classBoundingBoxes = ClassBoundingBoxes.FirstOrDefault();
            // The key-value pair is a struct, so if the dictionary is empty Value is null and
            // nothing happens. The same holds when no box is selected.
            if (classBoundingBoxes.Value?.Contains(SelectedBoundingBox) == true)
            {
                var newBoundingBox = new BoundingBox()
                {
                    Angle = SelectedBoundingBox.Angle,
                    Rect = new Rectangle(SelectedBoundingBox.X + SelectedBoundingBox.Width + 10,
                        SelectedBoundingBox.Y,
                        SelectedBoundingBox.Width,
                        SelectedBoundingBox.Height)
                };

                classBoundingBoxes.Value.Add(newBoundingBox);
                // Rebuilds the dictionary from clones of the edited list. This raises change
                // notifications, and the old selection is no longer a member, so it resets to the
                // first box. The cast works because the stored list comes from Clone as a List.
                OnRevert((IReadOnlyList<IBoundingBox>)classBoundingBoxes.Value);
            }
        }

        private void OnDeleteSelectedBoundingBox()
        {
            var classBoundingBoxes = ClassBoundingBoxes.FirstOrDefault();
            if (classBoundingBoxes.Value?.Contains(SelectedBoundingBox) == true)
            {
                // Removes from the stored list, not from the copy that BoundingBoxes returns.
                classBoundingBoxes.Value.Remove(SelectedBoundingBox);
                OnRevert((IReadOnlyList<IBoundingBox>)classBoundingBoxes.Value);
            }
        }

        private void BoundingBoxesUpdated(BoundingBoxChangedEventArgs args)
        {
            // The view edits boxes in place, and the args are not read. Raising these makes
            // bindings rebuild the list copy and check the selection again.
            RaisePropertyChanged(nameof(HasBoundingBoxes));
            RaisePropertyChanged(nameof(BoundingBoxes));
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The window is sized and placed before the parameters are read.
            ResizeMode = System.Windows.ResizeMode.CanResize;
            WindowState = WindowState.Maximized;
            WindowStartupLocation = FramelessWindowStartupLocation.CenterScreen;

            _BackupBoundingBoxes = parameters.GetValue<IReadOnlyList<IBoundingBox>>(BoundingBoxesKey);
            // Assigning Image also sets ImageSize, and assigning CropType sets the movable,
            // same-size and square flags.
            Image = parameters.GetValue<BitmapSource>(ViewImageKey);
            CropType = parameters.GetValue<CropType>(CropTypeKey);
            MinBoundingBoxSize = parameters.GetValue<int>(MinBoundingBoxSizeKey);
            // Starts the editing session from clones, so _BackupBoundingBoxes stays unchanged for
            // Revert.
            OnRevert(_BackupBoundingBoxes);

            Title = _resourceReader.GetValue<string>("selectRoi");
        }

        private static IList<IBoundingBox> Clone(IReadOnlyList<IBoundingBox> boundingBoxes)
        {
            var results = new List<IBoundingBox>();
            if (boundingBoxes?.Any() == true)
            {
                // Every box is copied through its own Clone, so edits never reach the caller's
                // objects. Null or empty input gives an empty list, never null.
                results = boundingBoxes.Select(data => data.Clone()).ToList();
            }
            return results;
        }

        private void OnRevert( IReadOnlyList<IBoundingBox> boundingBoxes)
        {
            // The dictionary always holds one entry, keyed by ROIClassData. HasBoundingBoxes,
            // BoundingBoxes and OnApply all rely on this when they take the first value.
            var dict = new Dictionary<ClassData, IList<IBoundingBox>>();
            dict.Add(ROIClassData, Clone(boundingBoxes));
            ClassBoundingBoxes = dict;
        }

        private void OnRevert()
        {
            // Discards every edit, clone and delete made since the dialog opened.
            OnRevert(_BackupBoundingBoxes);
        }

        private void OnCancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }

        private void OnApply()
        {
            var result = new DialogResult(ButtonResult.OK);
            // Returns the working list itself, including any clones and deletions, under the same
            // key that supplied the input.
            result.Parameters.Add(BoundingBoxesKey, ClassBoundingBoxes.Values.First());
            Close(result);
        }
    }
}
