/*
 * Edits a script's list of hidden names, keeping the two-way bound ScriptHiddenNames collection
 * and a list of per-name view models in step. When the bound collection changes, the view models
 * are rebuilt and each one's Deleted event is hooked. Adding the combo box text or deleting a name
 * builds a new view-model list, then writes a new name list back to the dependency property. That
 * write re-enters loadHiddenNames, which sees an equal sequence and keeps the existing view
 * models.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;

namespace Belsarel.VI.App.Common.Components
{
    public partial class ScriptHiddenNameEditor : UserControl, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings about ScriptHiddenNameViewModels, which is a plain property rather
        /// than a dependency property.
        /// </summary>
        private void notifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Binds two-way by default; the control does nothing when this value changes.
        /// </summary>
        public static readonly DependencyProperty ScriptViewNamesProperty =
            DependencyProperty.Register("ScriptViewNames",
                propertyType: typeof(IReadOnlyCollection<string>),
                ownerType: typeof(ScriptHiddenNameEditor),
                typeMetadata: new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    propertyChangedCallback: (s, e) => { }));
        /// <summary>
        /// Binds two-way by default, and every new value goes through loadHiddenNames, including
        /// values this control writes back itself.
        /// </summary>
        public static readonly DependencyProperty ScriptHiddenNamesProperty =
            DependencyProperty.Register("ScriptHiddenNames",
                propertyType: typeof(IReadOnlyCollection<string>),
                ownerType: typeof(ScriptHiddenNameEditor),
                typeMetadata: new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    propertyChangedCallback: (s, e) => ((ScriptHiddenNameEditor)s).loadHiddenNames((IReadOnlyCollection<string>)e.NewValue)));

        private void loadHiddenNames(IReadOnlyCollection<string> names)
        {
            // A null collection clears the list instead of keeping stale view models.
            if (names is null) { ScriptHiddenNameViewModels = new List<HiddenNameViewModel>(); return; }
            // The same names in the same order, as after this control's own add or delete, keep
            // the existing view models and their event hooks.
            if (scriptHiddenNameViewModels != null && names.SequenceEqual(scriptHiddenNameViewModels.Select(nameViewModel => nameViewModel.Name))) { return; }
            ScriptHiddenNameViewModels = names.Select(name =>
            {
                var viewModel = new HiddenNameViewModel(name);
                // Hooks deletion so loaded view models report to onHiddenNameDelete just like ones
                // added later.
                viewModel.Deleted += onHiddenNameDelete;
                return viewModel;
            }).ToList();
        }

        private List<HiddenNameViewModel> scriptHiddenNameViewModels;
        /// <summary>
        /// Defaults to int.MaxValue until a binding or setter supplies a value.
        /// </summary>
        public static readonly DependencyProperty ScrollBarMaxHeightProperty =
            DependencyProperty.Register("ScrollBarMaxHeight",
                propertyType: typeof(int),
                ownerType: typeof(ScriptHiddenNameEditor),
                typeMetadata: new FrameworkPropertyMetadata(int.MaxValue,
                    FrameworkPropertyMetadataOptions.None,
                    propertyChangedCallback: (s, e) => { }));

        public IReadOnlyCollection<string> ScriptViewNames
        {
            get => (IReadOnlyCollection<string>)GetValue(ScriptViewNamesProperty);
            set => SetValue(ScriptViewNamesProperty, value);
        }
        public IReadOnlyCollection<string> ScriptHiddenNames
        {
            get => (IReadOnlyCollection<string>)GetValue(ScriptHiddenNamesProperty);
            set => SetValue(ScriptHiddenNamesProperty, value);
        }
        /// <summary>
        /// Always replaced as a whole rather than mutated, so each change assigns a new list and
        /// raises PropertyChanged.
        /// </summary>
        public List<HiddenNameViewModel> ScriptHiddenNameViewModels
        {
            get => scriptHiddenNameViewModels;
            private set
            {
                scriptHiddenNameViewModels = value;
                notifyPropertyChanged(nameof(ScriptHiddenNameViewModels));
            }
        }

        public int ScrollBarMaxHeight
        {
            get => (int)GetValue(ScrollBarMaxHeightProperty);
            set => SetValue(ScrollBarMaxHeightProperty, value);
        }
        public ScriptHiddenNameEditor()
        {
            InitializeComponent();
            // Starts empty so adding works before ScriptHiddenNames has ever been set.
            scriptHiddenNameViewModels = new List<HiddenNameViewModel>();
        }
        private void onHiddenNameAdd(object sender, EventArgs e)
        {
            var hiddenName = HiddenNameComboBox.Text;
            // Duplicates are ignored, using a current-culture comparison that is case-sensitive,
            // so "a" and "A" are both kept.
            if (scriptHiddenNameViewModels.Any(nameViewModel => nameViewModel.Name.Equals(hiddenName, StringComparison.CurrentCulture)))
            {
                return;
            }

            var viewModel = new HiddenNameViewModel(hiddenName);
            viewModel.Deleted += onHiddenNameDelete;
            // Copies into a new list so the setter assigns a different instance and bindings see a
            // change.
            var viewModels = scriptHiddenNameViewModels.ToList();
            viewModels.Add(viewModel);
            ScriptHiddenNameViewModels = viewModels;

            // Setting the dependency property runs loadHiddenNames, which returns early because
            // the names already match.
            ScriptHiddenNames = ScriptHiddenNameViewModels.Select(nameViewModel => nameViewModel.Name).ToList();
        }
        private void onHiddenNameDelete(object sender, EventArgs e)
        {
            // Only a Button whose DataContext is a HiddenNameViewModel is handled; any other
            // sender is ignored.
            var vm = (sender as Button)?.DataContext as HiddenNameViewModel;
            if (vm is null) { return; }

            // Filters into a new list, then pushes the remaining names back, mirroring the add
            // path.
            ScriptHiddenNameViewModels = ScriptHiddenNameViewModels.Where(nameViewModel => !nameViewModel.Equals(vm)).ToList();
            ScriptHiddenNames = ScriptHiddenNameViewModels.Select(nameViewModel => nameViewModel.Name).ToList();
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // Enter adds the current combo box text exactly as the add handler does.
            if (e.Key == Key.Enter)
            {
                onHiddenNameAdd(sender, e);
            }
        }
    }
}
