// Stand-in for UniTask: awaitable structs over Task, next-frame Yield, Forget, completion sources, Addressables awaits.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Each awaitable wraps a Task: the method builders delegate to the framework's async Task
    /// builders, a default struct acts as already completed, and awaiting goes through the Task's
    /// own awaiter. Faults seen by Forget or thrown from a UniTaskVoid method go to Report, which
    /// unwraps a single-exception aggregate and logs everything but cancellation.
    /// </summary>
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task _task;

        public UniTask(Task task) { _task = task; }

        public static UniTask CompletedTask => default;

        public static UniTask WhenAll(params UniTask[] tasks) => new(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask Yield(CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource();
            Engine.NextFrame(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                    source.TrySetCanceled(cancellationToken);
                else
                    source.TrySetResult();
            });
            return new(source.Task);
        }

        public Task AsTask() => _task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public void Forget() => Watch(_task);

        internal static void Watch(Task task) =>
            task?.ContinueWith(t => Report(t.Exception), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);

        internal static void Report(Exception e)
        {
            if (e is AggregateException a && a.InnerExceptions.Count == 1)
                e = a.InnerException;
            if (e is not OperationCanceledException)
                Debug.LogException(e);
        }
    }

    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;

        public UniTask(Task<T> task) { _task = task; }

        public Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();

        public void Forget() => UniTask.Watch(_task);

        public static implicit operator UniTask(UniTask<T> task) => new(task.AsTask());
    }

    [AsyncMethodBuilder(typeof(UniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        // The builder logs a fault itself, as nobody can await this.
        public void Forget() { }
    }

    public struct UniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _b;
        public static UniTaskMethodBuilder Create() => new() { _b = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new(_b.Task);
        public void Start<TS>(ref TS sm) where TS : IAsyncStateMachine => _b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => _b.SetStateMachine(sm);
        public void SetResult() => _b.SetResult();
        public void SetException(Exception e) => _b.SetException(e);
        public void AwaitOnCompleted<TA, TS>(ref TA a, ref TS sm) where TA : INotifyCompletion where TS : IAsyncStateMachine => _b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TS>(ref TA a, ref TS sm) where TA : ICriticalNotifyCompletion where TS : IAsyncStateMachine => _b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    public struct UniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _b;
        public static UniTaskMethodBuilder<T> Create() => new() { _b = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new(_b.Task);
        public void Start<TS>(ref TS sm) where TS : IAsyncStateMachine => _b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => _b.SetStateMachine(sm);
        public void SetResult(T result) => _b.SetResult(result);
        public void SetException(Exception e) => _b.SetException(e);
        public void AwaitOnCompleted<TA, TS>(ref TA a, ref TS sm) where TA : INotifyCompletion where TS : IAsyncStateMachine => _b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TS>(ref TA a, ref TS sm) where TA : ICriticalNotifyCompletion where TS : IAsyncStateMachine => _b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    public struct UniTaskVoidMethodBuilder
    {
        private UniTaskMethodBuilder _b;
        public static UniTaskVoidMethodBuilder Create() => new() { _b = UniTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TS>(ref TS sm) where TS : IAsyncStateMachine => _b.Start(ref sm);
        public void SetStateMachine(IAsyncStateMachine sm) => _b.SetStateMachine(sm);
        public void SetResult() => _b.SetResult();
        public void SetException(Exception e) { UniTask.Report(e); _b.SetResult(); }
        public void AwaitOnCompleted<TA, TS>(ref TA a, ref TS sm) where TA : INotifyCompletion where TS : IAsyncStateMachine => _b.AwaitOnCompleted(ref a, ref sm);
        public void AwaitUnsafeOnCompleted<TA, TS>(ref TA a, ref TS sm) where TA : ICriticalNotifyCompletion where TS : IAsyncStateMachine => _b.AwaitUnsafeOnCompleted(ref a, ref sm);
    }

    /// <summary>
    /// Only a result can be set on these sources, so the tasks they give never fault or cancel,
    /// whereas the library's completion sources also offer TrySetException and TrySetCanceled.
    /// </summary>
    public class UniTaskCompletionSource
    {
        private readonly TaskCompletionSource _source = new();
        public UniTask Task => new(_source.Task);
        public bool TrySetResult() => _source.TrySetResult();
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> _source = new();
        public UniTask<T> Task => new(_source.Task);
        public bool TrySetResult(T result) => _source.TrySetResult(result);
    }

    public static class UniTaskExtensions
    {
        public static UniTask AsUniTask(this Task task) => new(task);

        public static async UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle)
        {
            var result = await handle.Task;
            if (handle.Status == AsyncOperationStatus.Failed)
                throw handle.OperationException ?? new InvalidOperationException("Operation failed");
            return result;
        }

        public static TaskAwaiter<T> GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.ToUniTask().GetAwaiter();

        public static UniTask ToUniTask(this AsyncOperation operation)
        {
            if (operation.isDone)
                return default;
            var source = new TaskCompletionSource();
            operation.completed += _ => source.TrySetResult();
            return new(source.Task);
        }

        public static TaskAwaiter GetAwaiter(this AsyncOperation operation) => operation.ToUniTask().GetAwaiter();
    }
}
