/*
 * One editable row that maps an original text to its correction. IsValid tracks only whether
 * OriginalText is non-empty. CorrectionText has no validation and may stay empty.
 */
using System;

using Prism.Commands;
using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Prism.ViewModels
{
    public class TextDetectionErrorCorrectionViewModel : BindableBase
    {
        public string OriginalText
        {
            get
            {
                return _originalText;
            }
            set
            {
                SetProperty(ref _originalText, value);
                // IsValid is recomputed on every set, even when SetProperty finds the value
                // unchanged.
                IsValid = !string.IsNullOrEmpty(value);
            }
        }
        string _originalText = "";

        public string CorrectionText
        {
            get
            {
                return _correctionText;
            }
            set
            {
                SetProperty(ref _correctionText, value);
            }
        }
        string _correctionText = "";

        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }
        bool _isValid;

        public TextDetectionErrorCorrectionViewModel(string originalText = "", string correctionText = "")
        {
            // Assigning through the setters initialises IsValid. Null arguments throw, and the
            // default empty arguments produce an invalid row.
            OriginalText = originalText ?? throw new ArgumentNullException(nameof(originalText));
            CorrectionText = correctionText ?? throw new ArgumentNullException(nameof(correctionText));
        }
    }
}
