// Stand-in for Windows.Foundation: the event delegate and the asynchronous operation the project
// awaits or turns into a Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncOperation<TResult>
    {
    }

    /// <summary>Runs its work on the thread pool; cancelling stops the wait inside the work.</summary>
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly CancellationTokenSource Cancel = new CancellationTokenSource();
        internal readonly Task<TResult> Task;

        internal AsyncOperation(Func<CancellationToken, TResult> work)
        {
            Task = System.Threading.Tasks.Task.Run(() => work(Cancel.Token));
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            var operation = (AsyncOperation<TResult>)source;
            cancellationToken.Register(operation.Cancel.Cancel);
            return operation.Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((AsyncOperation<TResult>)source).Task.GetAwaiter();
        }
    }
}
