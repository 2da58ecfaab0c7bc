/*
 * Stand-in for UniTask (Cysharp.Threading.Tasks), only what the launch scene uses: UniTask as an
 * async method's return type and awaitable, Forget(Action<Exception>), and UniTask.Yield() to go
 * on in the next frame. It hands on to Task; awaits continue on the caller's SynchronizationContext,
 * which on the engine's frame loop is its main thread.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task task;

        internal UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        // Goes on in the next frame: the continuation is posted to the main thread's context.
        public static YieldAwaitable Yield() => default;

        public readonly struct YieldAwaitable : INotifyCompletion
        {
            public YieldAwaitable GetAwaiter() => this;

            public bool IsCompleted => false;

            public void OnCompleted(Action continuation) => SynchronizationContext.Current.Post(_ => continuation(), null);

            public void GetResult() { }
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder builder;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };

        public UniTask Task => new UniTask(builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine =>
            builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);

        public void SetResult() => builder.SetResult();

        public void SetException(Exception exception) => builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UniTaskExtensions
    {
        // Runs the task to its end without waiting for it; a failure goes to exceptionHandler.
        public static async void Forget(this UniTask task, Action<Exception> exceptionHandler)
        {
            try { await task; }
            catch (Exception e) { exceptionHandler(e); }
        }
    }
}
