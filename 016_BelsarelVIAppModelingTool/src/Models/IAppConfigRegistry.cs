namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Provides the registration function of the app configuration with an injection.
    /// </summary>
    public interface IAppConfigRegistry
    {
        /// <summary>
        /// Registers the given AppConfig; the interface offers no removal or lookup.
        /// </summary>
        void RegisterConfig(AppConfig appConfig);


    }
}
