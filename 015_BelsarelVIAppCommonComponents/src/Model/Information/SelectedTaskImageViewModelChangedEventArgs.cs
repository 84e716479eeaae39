/*
 * Carries the newly selected and the previously selected TaskImageViewModel for a selection-change
 * event. Both are set once in the constructor without null checks, so either one may be null.
 */
using Belsarel.VI.App.Common.Components.Prism.ViewModels.Information.Contents;
using System;

namespace Belsarel.VI.App.Common.Components.Model.Information
{
    public class SelectedTaskImageViewModelChangedEventArgs : EventArgs
    {
        public TaskImageViewModel NextTaskImageViewModel { get; }

        public TaskImageViewModel PreviousTaskImageViewModel { get; }


        public SelectedTaskImageViewModelChangedEventArgs(TaskImageViewModel nextTaskImageViewModel, TaskImageViewModel previousTaskImageViewModel)
        {
            NextTaskImageViewModel = nextTaskImageViewModel;
            PreviousTaskImageViewModel = previousTaskImageViewModel;
        }
    }
}
