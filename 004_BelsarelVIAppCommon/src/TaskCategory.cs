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
        // Categories the task blocks and graph of the components (015) name.
        AnnotationTask,
        ImageProcessingTask,
        TaskGroup,
        Classification,
        DeepLearning = MachineLearning,
        BuildInAiTask = MachineLearning,
        RuleBaseTask = RuleBase,
    }
}
