/*
 * Shows the images used by one training run, plus a one-line summary of its training data.
 * Changing either TrainingHistory or Images rebuilds TrainingImages and
 * TrainingImageClassCountText through UpdateTrainingImageView, and the view is notified through
 * PropertyChanged. Names listed in the history but absent from Images appear as placeholder
 * accessors and are counted in the summary. The context-menu handlers act on SelectedImage: one
 * raises SelectAnnotationImageRequested with its file name, and the other copies its bare name to
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components
{
    public partial class TaskTrainingImageViewer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The change callback rebuilds the image list and summary whenever a new history is
        /// assigned. Images does the same, so either property may be set first.
        /// </summary>
        public static readonly DependencyProperty TrainingHistoryProperty = DependencyProperty.Register(
            nameof(TrainingHistory),
            typeof(TrainingHistory),
            typeof(TaskTrainingImageViewer),
            new FrameworkPropertyMetadata(default(TrainingHistory), FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                (s as TaskTrainingImageViewer)?.UpdateTrainingImageView();
            })
        );

        public TrainingHistory TrainingHistory
        {
            get => (TrainingHistory)GetValue(TrainingHistoryProperty);
            set => SetValue(TrainingHistoryProperty, value);
        }

        public static readonly DependencyProperty ImagesProperty = DependencyProperty.Register(
            nameof(Images),
            typeof(IReadOnlyList<DatasetImageAccessor>),
            typeof(TaskTrainingImageViewer),
            new FrameworkPropertyMetadata(default(IReadOnlyList<DatasetImageAccessor>), FrameworkPropertyMetadataOptions.None, (s, e) =>
            {
                (s as TaskTrainingImageViewer)?.UpdateTrainingImageView();
            })
        );

        public IReadOnlyList<DatasetImageAccessor> Images
        {
            get => (IReadOnlyList<DatasetImageAccessor>)GetValue(ImagesProperty);
            set => SetValue(ImagesProperty, value);
        }

        public event EventHandler<SelectImageEventArgs> SelectAnnotationImageRequested;

        private DatasetImageAccessor selectedImage;
        /// <summary>
        /// Both menu handlers read this, and it may be null when nothing is selected.
        /// </summary>
        public DatasetImageAccessor SelectedImage
        {
            get => this.selectedImage;
            set
            {
                this.selectedImage = value;
                this.NotifyPropertyChanged(nameof(this.SelectedImage));
            }
        }

        private IList<DatasetImageAccessor> trainingImages;
        public IList<DatasetImageAccessor> TrainingImages
        {
            get => this.trainingImages;
            private set
            {
                this.trainingImages = value;
                this.NotifyPropertyChanged(nameof(this.TrainingImages));
            }
        }

        private string trainingImageClassCountText;
        public string TrainingImageClassCountText
        {
            get => this.trainingImageClassCountText;
            set
            {
                this.trainingImageClassCountText = value;
                this.NotifyPropertyChanged(nameof(this.TrainingImageClassCountText));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        string loadedNameData;
        string classTextData;
        string noLoadedTextData;
        public TaskTrainingImageViewer()
        {
            this.InitializeComponent();
            // FindResource throws when a key cannot be found, so these three labels must be
            // reachable from the control's resources. They are read once and reused in every
            // summary.
            this.loadedNameData = (string)this.FindResource("LoadedImage");
            this.classTextData = (string)this.FindResource("Class");
            this.noLoadedTextData = (string)this.FindResource("CandidateMissingImage");
        }

        private void UpdateTrainingImageView()
        {
            // Both outputs stay null unless Images and the history's TrainingImageNames are both
            // non-empty, so clearing either input empties the list and the summary.
            IList<DatasetImageAccessor> trainingImages = null;
            IEnumerable<string> notFindImageNames = null;
            string trainingImageText = null;

            if (this.Images?.Any() == true && this.TrainingHistory?.TrainingInformation?.TrainingImageNames?.Any() == true)
            {
                // Keeps the order of Images and only the entries whose FileName appears in
                // TrainingImageNames.
                trainingImages = this.Images.Where(image => this.TrainingHistory.TrainingInformation.TrainingImageNames.Contains(image.FileName)).ToList();

                // Example: 5 names and 3 matching images gives 3 != 5, so the 2 unmatched names
                // are appended after the loaded images as accessors built from the name alone.
                if (trainingImages.Count != this.TrainingHistory.TrainingInformation.TrainingImageNames.Count)
                {
                    var loadableImageNames = trainingImages.Select(image => image.FileName).ToList();

                    // This is a deferred query over loadableImageNames, a snapshot taken before
                    // placeholders are added, so enumerating it again at the Any/Count below
                    // yields the same names.
                    notFindImageNames = this.TrainingHistory.TrainingInformation.TrainingImageNames.Where(image => !loadableImageNames.Contains(image));

                    foreach (var notFindImageName in notFindImageNames)
                    {
                        trainingImages.Add(new DatasetImageAccessor(notFindImageName));
                    }
                }

                // Detection and any other task type leave the text null here. The missing-image
                // count below can still be appended, because concatenating onto a null string
                // yields only the appended part.
                switch (this.TrainingHistory.TrainingInformation.TaskData.TaskType)
                {
                    case TaskType.Classification:
                        // The class label takes the value of the last key/value entry, and the
                        // loaded-image label takes the value of the first.
                        trainingImageText = $"{this.classTextData}：{this.TrainingHistory.TrainingInformation.TrainingDataInformations.LastOrDefault().Value}" +
                                            $"    {this.loadedNameData}：{this.TrainingHistory.TrainingInformation.TrainingDataInformations.FirstOrDefault().Value}";
                        break;

                    case TaskType.Segmentation:
                        var firstTrainingDataInformation = this.TrainingHistory.TrainingInformation.TrainingDataInformations.FirstOrDefault();
                        // Every entry is written as key and value. The first has no leading gap,
                        // and each later entry is prefixed with four spaces.
                        trainingImageText = $"{firstTrainingDataInformation.Key}：{firstTrainingDataInformation.Value}";
                        foreach (var information in this.TrainingHistory.TrainingInformation.TrainingDataInformations.Skip(1))
                        {
                            trainingImageText += $"    {information.Key}：{information.Value}";
                        }
                        break;

                    case TaskType.AnomalyDetection:
                        trainingImageText = $"{this.loadedNameData}：{this.TrainingHistory.TrainingInformation.TrainingDataInformations.FirstOrDefault().Value}";
                        break;

                    default:
                        break;
                }

                if (notFindImageNames != null &&
                    notFindImageNames.Any())
                {
                    trainingImageText += $"    {this.noLoadedTextData}：{notFindImageNames.Count()}";
                }
            }

            // Assigned through the setters so bindings are notified even when the result is null.
            this.TrainingImages = trainingImages;
            this.TrainingImageClassCountText = trainingImageText;
        }

        private void ToAnnotationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Raised with a null name when nothing is selected, so handlers must accept that.
            this.SelectAnnotationImageRequested?.Invoke(this, new SelectImageEventArgs(this.SelectedImage?.FileName));
        }

        private void CopyPathMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Path.GetFileNameWithoutExtension drops both the directory and the extension, so only
            // the bare name is copied. Nothing is copied when no image or an empty name is
            // selected.
            if (string.IsNullOrEmpty(this.SelectedImage?.FileName) == false)
            {
                Clipboard.SetText(Path.GetFileNameWithoutExtension(this.SelectedImage.FileName));
            }
        }
    }
}
