using Prism.Ioc;

namespace Belsarel.VI.App.ModelingTool
{
    public partial class App
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            this._containerRegistry = containerRegistry;
        }
    }
}
