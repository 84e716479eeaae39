/*
 * Relays previous and next image requests as ImageSwitched events carrying a SwitchType. It keeps
 * no index or image list, so subscribers perform the actual switch.
 */
using System;

namespace Belsarel.VI.App.Common.Components.Model
{
    public class ImageSwitcher
    {
        public EventHandler<SwitchImageEventArgs> ImageSwitched { get; set; }

        public ImageSwitcher()
        { }

        public void PrevImage()
        {
            ImageSwitched?.Invoke(this, new SwitchImageEventArgs(SwitchImageEventArgs.SwitchType.Prev));
        }

        public void NextImage()
        {
            ImageSwitched?.Invoke(this, new SwitchImageEventArgs(SwitchImageEventArgs.SwitchType.Next));
        }
    }
}
