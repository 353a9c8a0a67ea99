// Stand-in for the UniTask package: the awaitable return type of async methods, and
// UniTask.Delay, which resumes on the frame loop once that much game time has passed, so all game
// code stays on one thread. An exception that nobody awaits is logged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        static readonly List<(float time, Promise promise)> delays = new List<(float, Promise)>();
        readonly Promise promise;

        internal UniTask(Promise promise) => this.promise = promise;

        public static UniTask CompletedTask => default;

        public static UniTask Delay(int millisecondsDelay)
        {
            if (millisecondsDelay <= 0) return CompletedTask;
            var promise = new Promise();
            delays.Add((Time.time + millisecondsDelay / 1000f, promise));
            return new UniTask(promise);
        }

        // Run by the frame loop.
        internal static void Tick()
        {
            foreach (var due in delays.Where(d => d.time <= Time.time).ToList())
            {
                delays.Remove(due);
                due.promise.SetResult(null);
            }
        }

        internal static void Reset() => delays.Clear();

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;
            internal Awaiter(Promise promise) => this.promise = promise;

            public bool IsCompleted => promise == null || promise.IsCompleted;

            public void GetResult()
            {
                if (promise?.Error != null) throw promise.Error;
            }

            public void OnCompleted(Action continuation) => promise.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => promise.OnCompleted(continuation);
        }
    }

    internal class Promise
    {
        readonly List<Action> continuations = new List<Action>();
        public bool IsCompleted { get; private set; }
        public Exception Error { get; private set; }

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else continuations.Add(continuation);
        }

        public void SetResult(Exception error)
        {
            IsCompleted = true;
            Error = error;
            if (error != null && continuations.Count == 0) Debug.LogException(error);
            foreach (var continuation in continuations.ToList()) continuation();
            continuations.Clear();
        }
    }

    public struct UniTaskMethodBuilder
    {
        Promise promise;

        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { promise = new Promise() };

        public UniTask Task => new UniTask(promise);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => promise.SetResult(null);
        public void SetException(Exception exception) => promise.SetResult(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            IAsyncStateMachine boxed = stateMachine;
            awaiter.OnCompleted(boxed.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            IAsyncStateMachine boxed = stateMachine;
            awaiter.UnsafeOnCompleted(boxed.MoveNext);
        }
    }
}
