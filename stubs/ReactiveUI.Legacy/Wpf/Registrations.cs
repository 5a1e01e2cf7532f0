// Stand-in for ReactiveUI.WPF's platform registrations (ReactiveUI.WPF is not served here).
using System.Runtime.CompilerServices;
using Splat;

namespace ReactiveUI.Wpf
{
    /// <summary>
    /// What ReactiveUI needs from its WPF host package: the view activation fetcher for WPF
    /// views and the observer of dependency properties in Locator.CurrentMutable and, outside
    /// unit tests, RxApp.MainThreadScheduler on the application's dispatcher. Register runs by itself when this assembly is first used (the
    /// view models use its ReactiveList and ISupportsActivation); a program may also call it
    /// before it builds any view model. Later calls do nothing. It loads no WPF type.
    /// </summary>
    public static class Registrations
    {
        private static readonly object gate = new object();
        private static bool registered;

        [ModuleInitializer]
        public static void Register()
        {
            lock (gate)
            {
                if (registered)
                {
                    return;
                }

                registered = true;
            }

            Locator.CurrentMutable.Register(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            Locator.CurrentMutable.Register(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));

            if (!ModeDetector.InUnitTestRunner())
            {
                RxApp.MainThreadScheduler = new DispatcherMainThreadScheduler();
            }
        }
    }
}
