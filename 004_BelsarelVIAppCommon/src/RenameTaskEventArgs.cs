/*
 * Event data for a task rename. It passes update type Rename and false to the base, and keeps the
 * required name given as orgTaskName.
 */
using System;

namespace Belsarel.VI.App.Common
{
    public class RenameTaskEventArgs : UpdateTaskEventArgs
    {
        public string OrgTaskName { get; private set; }



        public RenameTaskEventArgs(TaskData taskData, string orgTaskName) :
            base(UpdateTaskEventArgs.UpdateTypes.Rename, taskData, false)
        {
            OrgTaskName = orgTaskName ?? throw new ArgumentNullException(nameof(orgTaskName));
        }
    }
}
