/*
 * Code-behind for the line-length shape-extraction parameter view; its constructor only loads the
 * XAML-defined layout, and all other behavior lives in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components.Prism.Views.RuleBase.ShapeExtraction
{
    /// <summary>
    /// LineLengthShapeExtractionParameterView.xaml の相互作用ロジック
    /// </summary>
    public partial class LineLengthShapeExtractionParameterView : UserControl
    {
        public LineLengthShapeExtractionParameterView()
        {
            InitializeComponent();
        }
    }
}
