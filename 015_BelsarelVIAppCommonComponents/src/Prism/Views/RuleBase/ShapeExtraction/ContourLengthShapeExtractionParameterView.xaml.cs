/*
 * Code-behind for the contour-length shape-extraction parameter view; its constructor only loads
 * the XAML-defined layout, and all other behavior lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction
{
    /// <summary>
    /// ContourLengthShapeExtractionParameterView.xaml の相互作用ロジック
    /// </summary>
    public partial class ContourLengthShapeExtractionParameterView : UserControl
    {
        public ContourLengthShapeExtractionParameterView()
        {
            InitializeComponent();
        }
    }
}
