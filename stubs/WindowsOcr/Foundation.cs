// Stand-in for Windows.Foundation (async operations, Rect) and the System.WindowsRuntimeSystemExtensions
// that await them: a plain stand-in over Task.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        TResult GetResults();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        TResult GetResults();
    }

    internal sealed class TaskOperation<TResult> : IAsyncOperation<TResult>, IAsyncOperationWithProgress<TResult, uint>
    {
        internal TaskOperation(Task<TResult> task)
        {
            Task = task;
        }

        internal Task<TResult> Task { get; }

        /// <summary>
        /// Blocks until the task ends, unlike WinRT, where calling GetResults before the operation
        /// has completed throws.
        /// </summary>
        public TResult GetResults() => Task.Result;
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// Only operations made by this stub convert; any other IAsyncOperation fails the cast,
        /// while WinRT's AsTask wraps any operation.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
            => ((global::Windows.Foundation.TaskOperation<TResult>)source).Task;

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> source)
            => source.AsTask().GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperationWithProgress<TResult, uint> source)
            => ((global::Windows.Foundation.TaskOperation<TResult>)source).Task.GetAwaiter();
    }
}
