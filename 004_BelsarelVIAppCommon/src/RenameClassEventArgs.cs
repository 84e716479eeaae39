/*
 * Event data for a class rename. It passes update type RenameClass, the task and the class to the
 * base, and keeps the required name given as orgClassName.
 */
using System;

namespace Belsarel.VI.App.Common
{
    public class RenameClassEventArgs : UpdateClassEventArgs
    {
        public string OrgClassName { get; private set; }



        public RenameClassEventArgs(TaskData taskData, ClassData classData, string orgClassName) :
            base(UpdateTaskEventArgs.UpdateTypes.RenameClass, taskData, classData)
        {
            OrgClassName = orgClassName ?? throw new ArgumentNullException(nameof(orgClassName));
        }

    }
}
