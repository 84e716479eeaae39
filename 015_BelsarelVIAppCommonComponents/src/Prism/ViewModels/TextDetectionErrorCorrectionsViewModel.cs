/*
 * Edits a Dictionary<string, string> of text corrections as an ordered list of row view models.
 * The constructor takes a JSON snapshot of the dictionary and builds one row per entry,
 * subscribing to each row's PropertyChanged. Every row edit, append, move and removal reruns
 * UpdateValid and then UpdateChanged. The list is valid when every row has a non-empty original
 * text and no two rows share one. It counts as changed only when it is valid and its serialized
 * rows differ from the snapshot. Apply rewrites the caller's dictionary in place and then invokes
 * AppliedAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;

using Prism.Commands;
using Prism.Mvvm;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class TextDetectionErrorCorrectionsViewModel : BindableBase
    {
        public ObservableCollection<TextDetectionErrorCorrectionViewModel> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                SetProperty(ref _items, value);
                // Replacing the collection revalidates it, so IsValid matches the new rows.
                UpdateValid();
            }
        }
        ObservableCollection<TextDetectionErrorCorrectionViewModel> _items = new ObservableCollection<TextDetectionErrorCorrectionViewModel>();

        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                SetProperty(ref _count, value);
            }
        }
        int _count;

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                SetProperty(ref _isValid, value);
            }
        }
        bool _isValid;

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                SetProperty(ref _isChanged, value);
            }
        }
        bool _isChanged;

        public TextDetectionErrorCorrectionViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }
        TextDetectionErrorCorrectionViewModel _selectedItem;

        public DelegateCommand AppendCommand { get; }

        public DelegateCommand UpCommand { get; }

        public DelegateCommand DownCommand { get; }

        public DelegateCommand RemoveCommand { get; }

        public DelegateCommand ApplyCommand { get; }

        /// <summary>
        /// Invoked with no arguments after Apply has rewritten the dictionary.
        /// </summary>
        public Action AppliedAction { get; set; }

        public TextDetectionErrorCorrectionsViewModel(Dictionary<string, string> errorCorrections)
        {
            _ = errorCorrections ?? throw new ArgumentNullException(nameof(errorCorrections));

            _errorCorrections = errorCorrections;
            // UpdateChanged compares against this snapshot as text, so any difference in
            // ToJsonString output counts as a change.
            _orgErrorCorrectionsJson = errorCorrections.ToJsonString();

            AppendCommand = new DelegateCommand(Append);
            // Up, Down and Remove are enabled only while a row is selected, and Apply only while
            // IsChanged is true.
            UpCommand = new DelegateCommand(Up, () => SelectedItem != null).ObservesProperty(() => SelectedItem);
            DownCommand = new DelegateCommand(Down, () => SelectedItem != null).ObservesProperty(() => SelectedItem);
            RemoveCommand = new DelegateCommand(Remove, () => SelectedItem != null).ObservesProperty(() => SelectedItem);
            ApplyCommand = new DelegateCommand(Apply, () => IsChanged).ObservesProperty(() => IsChanged);

            // Building the rows through the Items setter computes IsValid; IsChanged starts false
            // because UpdateChanged is not called here.
            SetCollection(errorCorrections);
        }

        private void SetCollection(Dictionary<string, string> errorCorrections)
        {
            // Rows being replaced are unhooked so they can no longer trigger revalidation.
            foreach (var collection in Items)
            {
                collection.PropertyChanged -= TextDetectionErrorCorrectionViewModel_PropertyChanged;
            }

            var correctionViewModels = new ObservableCollection<TextDetectionErrorCorrectionViewModel>();
            foreach (var correction in errorCorrections)
            {
                var correctionViewModel = new TextDetectionErrorCorrectionViewModel(correction.Key, correction.Value);
                correctionViewModel.PropertyChanged += TextDetectionErrorCorrectionViewModel_PropertyChanged;
                correctionViewModels.Add(correctionViewModel);
            }

            // The handler moves from the old collection to the new one. Count is set by hand
            // because swapping collections raises no CollectionChanged.
            Items.CollectionChanged -= Items_CollectionChanged;
            Items = correctionViewModels;
            Count = Items.Count;
            Items.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Count = Items.Count;
        }

        private void UpdateValid()
        {
            // A row with an empty original, such as ("", "z"), makes the list invalid. So do two
            // rows with the same original, such as ("a", "x") and ("a", "y"), because the count
            // below reaches 2.
            IsValid = true;
            // validate
            foreach (var item in Items)
            {
                if(!item.IsValid)
                {
                    IsValid = false;
                    return;
                }
                else if(Items.Count(sample => sample.OriginalText == item.OriginalText) > 1)
                {
                    IsValid = false;
                    return;
                }
            }
        }

        private void UpdateChanged()
        {
            // IsChanged is reset first so an invalid list never counts as changed. The IsValid
            // guard also keeps ToDictionary from meeting duplicate keys, which it would reject.
            _ = IsChanged = false;
            if (IsValid)
            {
                var errorCorrectionsJson = Items.ToDictionary(item => item.OriginalText, item => item.CorrectionText).ToJsonString();
                _ = IsChanged = _orgErrorCorrectionsJson != errorCorrectionsJson;
            }
        }

        private void TextDetectionErrorCorrectionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateValid();
            UpdateChanged();
        }

        #region Command
        private void Append()
        {
            // A new row goes just after the selection, or at the end when nothing is selected.
            // With 3 rows and the selection at index 1, it is inserted at index 2.
            var index = Items.Count;
            if (SelectedItem != null)
            {
                index = Items.IndexOf(SelectedItem) + 1;
            }
            // The new row starts with empty texts, so the list is invalid until its original is
            // filled in.
            var viewModel = new TextDetectionErrorCorrectionViewModel("", "");
            viewModel.PropertyChanged += TextDetectionErrorCorrectionViewModel_PropertyChanged;
            Items.Insert(index, viewModel);

            UpdateValid();
            UpdateChanged();
        }

        private void Up()
        {
            if (SelectedItem != null)
            {
                var index = Items.IndexOf(SelectedItem);
                if (index > 0)
                {
                    // At index 0 nothing moves, but both checks still run.
                    Items.Move(index, index - 1);
                }

                UpdateValid();
                UpdateChanged();
            }
        }

        private void Down()
        {
            if (SelectedItem != null)
            {
                var index = Items.IndexOf(SelectedItem);
                if (index < Items.Count - 1)
                {
                    Items.Move(index, index + 1);
                }

                UpdateValid();
                UpdateChanged();
            }
        }

        private void Remove()
        {
            if (SelectedItem != null)
            {
                // The row is unhooked before removal so it cannot trigger updates after leaving
                // the list.
                SelectedItem.PropertyChanged -= TextDetectionErrorCorrectionViewModel_PropertyChanged;
                Items.Remove(SelectedItem);

                UpdateValid();
                UpdateChanged();
            }
        }

        private void Apply()
        {
            if (IsChanged)
            {
                // clear
                _errorCorrections.Clear();

                foreach(var item in Items)
                {
                    _errorCorrections.Add(item.OriginalText, item.CorrectionText);
                }

                // execute
                AppliedAction?.Invoke();
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// The caller's dictionary is mutated only by Apply. The JSON snapshot is taken once, in
        /// the constructor.
        /// </summary>
        Dictionary<string, string> _errorCorrections;
        string _orgErrorCorrectionsJson;
        #endregion
    }
}
