// Stand-in for WPF's image types and Visibility (PresentationCore): a plain stand-in with the type
// names only, for reading the model classes' signatures and loading the view models that hold a
// Visibility, where WPF does not run.
namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : System.Windows.Media.ImageSource
    {
    }
}

namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible,
        Hidden,
        Collapsed,
    }
}
