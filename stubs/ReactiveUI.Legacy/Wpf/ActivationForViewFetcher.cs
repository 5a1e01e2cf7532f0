// Stand-in for ReactiveUI.WPF's view activation (ReactiveUI.WPF is not served here).
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI
{
    /// <summary>
    /// Tells ReactiveUI when a WPF view is active, so that WhenActivated in views runs its block:
    /// active from Loaded to Unloaded.
    /// </summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view)
        {
            return typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;
        }

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (!(view is FrameworkElement element))
            {
                return Observable.Empty<bool>();
            }

            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    h => element.Loaded += h, h => element.Loaded -= h)
                .Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    h => element.Unloaded += h, h => element.Unloaded -= h)
                .Select(_ => false);

            return Observable.Defer(() => Observable.Return(element.IsLoaded))
                .Concat(loaded.Merge(unloaded))
                .DistinctUntilChanged();
        }
    }
}
