/*
 * Turns one EditProjectMode value into a set of bindable permission flags for the UI. Assigning
 * EditProjectMode, including from the constructor, reruns Update. Update rewrites all four flags
 * together from one switch, and each flag raises PropertyChanged through SetProperty only when its
 * value actually changes. IsUpdatable is instead computed on every read, and the static
 * GetEditProjectMode builds a mode from two booleans.
 */
using System;
using Prism.Mvvm;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class EditProjectModeManager : BindableBase
    {
        /// <summary>
        /// The setter stores the mode first and then rederives the flags. Only the four flags below
        /// raise change notifications; EditProjectMode itself and IsUpdatable raise none.
        /// </summary>
        public EditProjectMode EditProjectMode
        {
            get => _editProjectMode;
            set
            {
                _editProjectMode = value;
                Update();
            }
        }


        /// <summary>
        /// The flag setters are private, so only Update changes them. SetProperty compares against
        /// the old value, so writing the same value again is silent.
        /// </summary>
        public bool IsEditable
        {
            get => _isEditable;
            private set => SetProperty(ref _isEditable, value);
        }

        public bool IsTaskConnectionEditable
        {
            get => _isTaskConnectionEditable;
            private set => SetProperty(ref _isTaskConnectionEditable, value);
        }

        public bool IsAnnotationEditable
        {
            get => _isAnnotationEditable;
            private set => SetProperty(ref _isAnnotationEditable, value);
        }

        /// <summary>
        /// This is independent of IsAnnotationEditable: ReadOnlyAndAnnotation sets this true while
        /// leaving annotations non-editable.
        /// </summary>
        public bool IsAnnotationOnly
        {
            get => _isAnnotationOnly;
            private set => SetProperty(ref _isAnnotationOnly, value);
        }

        /// <summary>
        /// For all five listed modes this gives the same answer as IsTaskConnectionEditable, but it
        /// is evaluated on each read. An undefined mode value yields true here, while Update throws
        /// for the same value.
        /// </summary>
        public bool IsUpdatable
        {
            get
            {
                switch (EditProjectMode)
                {
                    case EditProjectMode.All:
                    case EditProjectMode.AnnotationAndTaskConnection:
                        return true;

                    case EditProjectMode.ReadOnly:
                    case EditProjectMode.Annotation:
                    case EditProjectMode.ReadOnlyAndAnnotation:
                        return false;

                    default: return true;
                }
            }
        }

        private EditProjectMode _editProjectMode;
        private bool            _isEditable;
        private bool            _isTaskConnectionEditable;
        private bool            _isAnnotationEditable;
        private bool            _isAnnotationOnly;


        /// <summary>
        /// Update runs once through the setter and once more here. The second pass finds every flag
        /// already at its value, so it raises no notifications.
        /// </summary>
        public EditProjectModeManager(EditProjectMode editProjectMode)
        {
            EditProjectMode = editProjectMode;
            Update();
        }

        public void Update()
        {
            switch (EditProjectMode)
            {
                case EditProjectMode.All:
                    IsEditable                = true;
                    IsTaskConnectionEditable  = true;
                    IsAnnotationEditable      = true;
                    IsAnnotationOnly          = false;
                    break;
                case EditProjectMode.ReadOnly:
                    IsEditable                = false;
                    IsTaskConnectionEditable  = false;
                    IsAnnotationEditable      = false;
                    IsAnnotationOnly          = false;
                    break;
                case EditProjectMode.Annotation:
                    IsEditable                = false;
                    IsTaskConnectionEditable  = false;
                    IsAnnotationEditable      = true;
                    IsAnnotationOnly          = true;
                    break;
                case EditProjectMode.ReadOnlyAndAnnotation:
                    IsEditable                = false;
                    IsTaskConnectionEditable  = false;
                    IsAnnotationEditable      = false;
                    IsAnnotationOnly          = true;
                    break;
                case EditProjectMode.AnnotationAndTaskConnection:
                    IsEditable                = false;
                    IsTaskConnectionEditable  = true;
                    IsAnnotationEditable      = true;
                    IsAnnotationOnly          = true;
                    break;
                // This is reached only for an enum value outside the five cases, such as a cast
                // integer. The setter stores the field before calling Update, so the undefined
                // mode remains stored after this throws.
                default: throw new ArgumentOutOfRangeException(_editProjectMode.ToString());
            }
        }

        /// <summary>
        /// Maps two booleans onto four modes: (true, true) gives ReadOnlyAndAnnotation, (true,
        /// false) gives ReadOnly, (false, true) gives Annotation, and (false, false) gives All.
        /// AnnotationAndTaskConnection is never produced here.
        /// </summary>
        public static EditProjectMode GetEditProjectMode(bool isReadOnly, bool isAnnotationOnly)
        {
            if (isReadOnly)
            {
                if (isAnnotationOnly)
                    return EditProjectMode.ReadOnlyAndAnnotation;
                return EditProjectMode.ReadOnly;

            }
            if (isAnnotationOnly)
                return EditProjectMode.Annotation;
            return EditProjectMode.All;
        }
    }
}
