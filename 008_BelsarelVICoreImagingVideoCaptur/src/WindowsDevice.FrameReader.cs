namespace Belsarel.VI.Core.Imaging.VideoCapture.Windows
{
    public partial class WindowsDevice
    {
        /// <summary>
        /// Releases the stopped frame reader, so the next start creates a new one.
        /// </summary>
        private void FinalizeFrameReader()
        {
            this._MediaFrameReader?.Dispose();
            this._MediaFrameReader = null;
        }
    }
}
