// Stand-in for ReactiveUI.WPF's main thread scheduler (ReactiveUI.WPF is not served here).
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Threading;

namespace ReactiveUI.Wpf
{
    /// <summary>
    /// Runs work on the dispatcher of the running WPF application, after dueTime through a
    /// DispatcherTimer. Before there is an application it runs work on the calling thread.
    /// </summary>
    internal sealed class DispatcherMainThreadScheduler : LocalScheduler
    {
        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return CurrentThreadScheduler.Instance.Schedule(state, dueTime, action);
            }

            var result = new CompositeDisposable();
            var cancelled = new BooleanDisposable();
            result.Add(cancelled);

            void Run()
            {
                if (!cancelled.IsDisposed)
                {
                    result.Add(action(this, state));
                }
            }

            dueTime = Scheduler.Normalize(dueTime);
            if (dueTime == TimeSpan.Zero)
            {
                dispatcher.BeginInvoke(new Action(Run));
                return result;
            }

            dispatcher.BeginInvoke(new Action(() =>
            {
                if (cancelled.IsDisposed)
                {
                    return;
                }

                var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = dueTime };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    Run();
                };
                result.Add(Disposable.Create(() => dispatcher.BeginInvoke(new Action(timer.Stop))));
                timer.Start();
            }));

            return result;
        }
    }
}
