using System.Windows.Media.Imaging;
using Belsarel.VI.App.ModelingTool.Models;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 作業支持の情報を保持するクラス
    /// </summary>
    public class NavigationExplanation
    {
        /// <summary>
        /// 作業支持の作業指示の種類
        /// </summary>
        public NavigationType NavigationType { get; set; }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 説明文
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 作業指示
        /// </summary>
        public string OperationMessage { get; set; }

        /// <summary>
        /// 詳細設明文
        /// </summary>
        public string DetailsMessage { get; set; }

        /// <summary>
        /// 作業指示説明Wikiへのリンク
        /// </summary>
        public string ExplanationLink { get; set; }

        /// <summary>
        /// 説明ウィンドウの説明文右下に表示するサムネイル画像
        /// </summary>
        public BitmapSource ThumbnailImage { get; set; }
    }
}
