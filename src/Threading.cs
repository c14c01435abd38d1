using System;
using System.Threading.Tasks;

namespace Utils
{
    public static class Threading
    {
        /// <summary>
        /// Runs work on a worker thread; ContinueInMainThread calls back on the player loop's thread.
        /// </summary>
        public static class Async
        {
            public static AsyncWork<T> Run<T>(Func<T> work) => new AsyncWork<T>(Task.Run(work));
        }

        public class AsyncWork<T>
        {
            private readonly Task<T> task;

            public AsyncWork(Task<T> task)
            {
                this.task = task;
            }

            public void ContinueInMainThread(Action<T> callback)
            {
                WaitUtils.WaitUntil(() => task.IsCompleted, () => callback(task.Result));
            }
        }
    }
}
