using Belsarel.VI.App.Common.Components;

namespace Belsarel.VI.App.ModelingTool.Services
{
    /// <summary>
    /// Reads dialog message texts by key from the application's resources.
    /// </summary>
    public static class DialogMessageService
    {
        public static T GetValue<T>(string key)
        {
            return new ResourceDictionaryReader().GetValue<T>(key);
        }
    }
}
