#nullable enable
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Belsarel.VI.App.Common.Components.Prism.ViewModels;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Interaction logic for the editor's task display control.
    /// </summary>
    public partial class TaskDisplayEditor : UserControl
    {
        /// <summary>
        /// The dependency property supporting <see cref="Tasks"/>.
        /// </summary>
        public static readonly DependencyProperty TasksProperty = DependencyProperty.Register(nameof(Tasks), typeof(IEnumerable<TaskViewModel>), typeof(TaskDisplayEditor), new FrameworkPropertyMetadata(default(IEnumerable<TaskViewModel>), FrameworkPropertyMetadataOptions.None, (s, e) =>
        {
        }));

        /// <summary>
        /// The tasks to show.
        /// </summary>
        public IEnumerable<TaskViewModel> Tasks
        {
            // The default value is null, so this returns null until a value is set or bound, even
            // though the type is declared non-nullable.
            get => (IEnumerable<TaskViewModel>)GetValue(TasksProperty);
            // Bindings and styles call SetValue directly and skip this wrapper, so any logic added
            // here would not run for bound values.
            set => SetValue(TasksProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskDisplayEditor"/> class.
        /// </summary>
        public TaskDisplayEditor()
        {
            // Loads the XAML, including the element named Root, so it must run before any code
            // uses named elements.
            InitializeComponent();
        }
    }
}
