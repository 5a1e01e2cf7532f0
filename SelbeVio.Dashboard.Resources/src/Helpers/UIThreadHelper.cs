namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Runs work on the application's UI thread. On that thread the work runs at once; from any
    /// other thread it is marshalled through the application dispatcher.
    /// </summary>
    public static class UIThreadHelper
    {
        private static Dispatcher Dispatcher
        {
            get { return Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher; }
        }

        public static void Run(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static TResult Run<TResult>(Func<TResult> func)
        {
            var dispatcher = Dispatcher;
            return dispatcher.CheckAccess() ? func() : dispatcher.Invoke(func);
        }

        /// <summary>
        /// Waits for the task and returns its result. On a thread with a dispatcher (such as the UI
        /// thread) a nested dispatcher frame keeps pumping messages meanwhile, so work that the
        /// task queued to that thread can still run.
        /// </summary>
        public static TResult Wait<TResult>(Task<TResult> task)
        {
            if (!task.IsCompleted && Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != null)
            {
                var frame = new DispatcherFrame();
                task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }
            return task.GetAwaiter().GetResult();
        }

        public static Task RunAsync(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            return dispatcher.InvokeAsync(action).Task;
        }

        public static Task<TResult> RunAsync<TResult>(Func<TResult> func)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                return Task.FromResult(func());
            }

            return dispatcher.InvokeAsync(func).Task;
        }

        /// <summary>
        /// The returned task completes when the task made by func completes, not when func returns.
        /// </summary>
        public static Task RunAsync(Func<Task> func)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                return func();
            }

            return dispatcher.InvokeAsync(func).Task.Unwrap();
        }

        public static Task<TResult> RunAsync<TResult>(Func<Task<TResult>> func)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                return func();
            }

            return dispatcher.InvokeAsync(func).Task.Unwrap();
        }
    }
}
