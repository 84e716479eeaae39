/*
 * Holds a settable handler for application closing, whose CancelEventArgs let handlers cancel the
 * close.
 */
using System;
using System.ComponentModel;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class AppEventHandler
    {
        public EventHandler<CancelEventArgs> AppClosing { get; set; }
    }
}
