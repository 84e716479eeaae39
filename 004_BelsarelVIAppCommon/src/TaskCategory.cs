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
        // Other names the components (015) use for the same categories.
        RuleBaseTask = RuleBase,
        BuildInAiTask = MachineLearning,
        DeepLearning = MachineLearning,
        // Categories the components (015) name.
        AnnotationTask = 100,
        ImageProcessingTask = 101,
        TaskGroup = 102,
        Classification = 103,
    }
}
