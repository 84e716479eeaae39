namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// タスクのカテゴリ (<see cref="TaskTypeExtend.GetCategory"/>)。
    /// </summary>
    public enum TaskCategory
    {
        None,
        Input,
        MachineLearning,
        RuleBase,
        TextDetection,
    }
}
