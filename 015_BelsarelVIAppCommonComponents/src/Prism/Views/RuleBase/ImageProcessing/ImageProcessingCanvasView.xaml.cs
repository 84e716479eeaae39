using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ImageProcessing
{
    /// <summary>
    /// Image processing editor: the image layers, the block connection region and the view toggles;
    /// its view model is ImageProcessingCanvasViewModel.
    /// </summary>
    public partial class ImageProcessingCanvasView : UserControl
    {
        public ImageProcessingCanvasView()
        {
            InitializeComponent();
        }
    }
}
