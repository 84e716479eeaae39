/*
 * Prism module whose post-initialization hook does nothing once the container is ready.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace Belsarel.VI.App.Common.Components.Prism
{
    public partial class PrismModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
