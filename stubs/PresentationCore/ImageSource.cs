// Stand-in for WPF's image types (PresentationCore): a plain stand-in with the type names only, for
// reading the model classes' signatures where WPF does not run.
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
