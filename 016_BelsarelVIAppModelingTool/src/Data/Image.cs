using System;
using System.IO;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Image file helpers. Kept in the program: a type named Image in Core.Data itself would clash with
    /// WPF's Image in 015 files that import both namespaces.
    /// </summary>
    public static class Image
    {
        private static readonly string[] SupportedExtensions = { ".bmp", ".dib", ".jpg", ".jpeg", ".jpe", ".png", ".tif", ".tiff" };

        /// <summary>True when the file's extension names an image format the images are read from.</summary>
        public static bool IsSupportedFileType(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;
            var extension = Path.GetExtension(filePath);
            return SupportedExtensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}
