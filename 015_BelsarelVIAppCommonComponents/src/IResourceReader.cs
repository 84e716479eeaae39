namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// Reads a value by key from the application's resources.
    /// </summary>
    public interface IResourceReader
    {
        T GetValue<T>(string key);
    }
}
