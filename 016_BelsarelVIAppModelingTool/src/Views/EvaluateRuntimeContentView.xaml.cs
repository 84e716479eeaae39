/*
 * Connects the two viewers after the XAML is loaded: when the scroll-wheel viewer's content is a
 * PredictionResultViewer, it gets RegionsViewer as its regions viewer; otherwise nothing is
 * linked.
 */
using System.Windows.Controls;

using Belsarel.VI.App.Common.Components;
using Belsarel.Rennemex.Runtime.ViewControls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// EvaluateRuntimeContentView.xaml の相互作用ロジック
	/// </summary>
	public partial class EvaluateRuntimeContentView : UserControl
	{
		// Constructors

		public EvaluateRuntimeContentView()
		{
			InitializeComponent();

			if (ResultViewerScrollWheelViewer.ContentElement is PredictionResultViewer resultViewer) {
				resultViewer.PredictionResultRegionsViewer = RegionsViewer;
			}
		}
	}
}
