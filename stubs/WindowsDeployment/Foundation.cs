// Stand-in for Windows.Foundation (WinRT async operations): a plain stand-in, called members only.
namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3,
    }

    public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        /// <summary>
        /// Completion handler; set after the operation has finished, it is called at once.
        /// </summary>
        AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }

        AsyncStatus Status { get; }

        TResult GetResults();
    }
}
