using System.Windows.Media;

namespace Belsarel.VI.App.Common.Components.Model.Picker.Palette
{
    /// <summary>
    /// パレット
    /// </summary>
    public interface IPalette
    {
        /// <summary>
        /// ブラシ
        /// </summary>
        Brush Brush { get; set; }

        /// <summary>
        /// 作成
        /// </summary>
        void Create(Rgb rgb);
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="rgb"></param>
        void Update(Rgb rgb);
    }
}
