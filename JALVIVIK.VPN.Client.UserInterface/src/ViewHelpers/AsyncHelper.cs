/*
 * Bridges synchronous and asynchronous code: RunSync blocks the caller until a delegate finishes
 * on the thread pool, and RunAsync moves synchronous work onto the pool.
 */
using System;
using System.Threading.Tasks;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers
{
    public static class AsyncHelper
    {
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }

        public static T? RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }

        public static Task RunAsync(Action action)
        {
            return Task.Run(action);
        }

        public static Task<T> RunAsync<T>(Func<T> func)
        {
            return Task.Run(func);
        }
    }
}
