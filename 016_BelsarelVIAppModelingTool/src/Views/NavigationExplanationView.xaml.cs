/*
 * View that shows explanation text in a scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belsarel.VI.App.ModelingTool.Views
{
	/// <summary>
	/// NavigationExplanationView.xaml 的交互逻辑
	/// </summary>
	public partial class NavigationExplanationView : UserControl
	{
		public NavigationExplanationView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each binding update of the details text scrolls back to the top, so new text is not
		/// shown from the old offset.
		/// </summary>
		private void DetailsMessageTextBlock_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
		{
			// 让滚动视图的滚动条回顶部
			DetailsMessageScrollViewer.ScrollToTop();
		}
	}
}
