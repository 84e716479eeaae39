namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// タスクの後処理パラメーター (<see cref="TaskData.ProcessingParameters"/>)。
    /// </summary>
    public interface IProcessingParameters
    {
        TaskType TaskType { get; }
    }
}
