// Stand-in for UniTask (Cysharp.Threading.Tasks): awaitable waits that end on the engine's frame loop —
// Delay after that much game time, WaitForEndOfFrame at the end of the frame — and awaiting
// Addressables handles.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        readonly Task task;
        UniTask(Task task) { this.task = task; }
        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        public static UniTask Delay(TimeSpan delay)
        {
            var until = Time.time + (float)delay.TotalSeconds;
            return Until(() => Time.time >= until, false);
        }

        public static UniTask WaitForEndOfFrame() => Until(() => true, true);

        static UniTask Until(Func<bool> ready, bool endOfFrame)
        {
            var source = new TaskCompletionSource<bool>();
            Action check = null;
            check = () =>
            {
                if (!ready()) return;
                if (endOfFrame) Engine.FrameEnded -= check; else Engine.Updated -= check;
                source.TrySetResult(true);
            };
            if (endOfFrame) Engine.FrameEnded += check; else Engine.Updated += check;
            return new UniTask(source.Task);
        }
    }

    public static class AddressablesAsyncExtensions
    {
        public static TaskAwaiter<T> GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.Task.GetAwaiter();
    }
}
