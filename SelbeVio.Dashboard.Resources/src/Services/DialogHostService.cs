/*
 * Shows a view model as modal content in a Material Design DialogHost and returns the value the
 * dialog closes with. All eight public overloads go through ShowDialogCoreAsync. The blocking
 * overloads run it on the thread pool and wait through UIThreadHelper.Wait. The core runs on the
 * UI thread through UIThreadHelper.RunAsync. It wraps the view model in a stretched content
 * control inside a Viewbox and shows it on the located host, which is visible only while the
 * dialog is open. View models can take the dialog session through IDialogHostSession and can block
 * closing through IDialogHostClosing.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Helpers;

namespace SelbeVio.Dashboard.Resources.Services
{
    public class DialogHostService : IDialogHostService
    {
        public TResult ShowDialog<TResult>(IReactiveObject<TResult> viewModel)
        {
            // The blocking overloads start the core inside Task.Run, and the core marshals its
            // work back to the UI thread, so the caller's thread only waits.
            return CallSynchronous(async () => { return await ShowDialogCoreAsync<TResult>(viewModel, null); });
        }

        public TResult ShowDialog<TResult>(IReactiveObject<TResult> viewModel, string contractName)
        {
            return CallSynchronous(async () => { return await ShowDialogCoreAsync<TResult>(viewModel, contractName); });
        }

        /// <summary>
        /// TResult is not tied to the view model's type here, so the final cast throws
        /// InvalidCastException when the close value is not a TResult.
        /// </summary>
        public TResult ShowDialog<TResult>(object viewModel)
        {
            return CallSynchronous(async () => { return await ShowDialogCoreAsync<TResult>(viewModel, null); });
        }

        public TResult ShowDialog<TResult>(object viewModel, string contractName)
        {
            return CallSynchronous(async () => { return await ShowDialogCoreAsync<TResult>(viewModel, contractName); });
        }

        public Task<TResult> ShowDialogAsync<TResult>(IReactiveObject<TResult> viewModel)
        {
            // The async overloads return the core task directly, without Task.Run or blocking.
            return ShowDialogCoreAsync<TResult>(viewModel, null);
        }

        public Task<TResult> ShowDialogAsync<TResult>(IReactiveObject<TResult> viewModel, string contractName)
        {
            return ShowDialogCoreAsync<TResult>(viewModel, contractName);
        }

        public Task<TResult> ShowDialogAsync<TResult>(object viewModel)
        {
            return ShowDialogCoreAsync<TResult>(viewModel, null);
        }

        public Task<TResult> ShowDialogAsync<TResult>(object viewModel, string contractName)
        {
            return ShowDialogCoreAsync<TResult>(viewModel, contractName);
        }

        private Task<TResult> ShowDialogCoreAsync<TResult>(object viewModel, string contractName)
        {
            // ShowDialogCoreAsync is not async, so for the async overloads a null view model
            // throws at the call rather than faulting the returned task.
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            return UIThreadHelper.RunAsync(async () =>
            {
                // These casts give null when the view model lacks the interface, and the dialog
                // callbacks below then do nothing for it.
                var dhs = viewModel as IDialogHostSession;
                var dhc = viewModel as IDialogHostClosing;

                // Check if we need to use a ViewModelViewHost
                ContentControl contentControl =
                    ViewModelHelper.NeedsViewModelViewHost(viewModel)
                        ? new ViewModelViewHost
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            Padding = new Thickness(0, 0, 0, 0),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Stretch,
                            VerticalContentAlignment = VerticalAlignment.Stretch,
                            ViewModel = viewModel,
                            ViewContract = contractName
                        }
                        : new ContentControl
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            Padding = new Thickness(0, 0, 0, 0),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Stretch,
                            VerticalContentAlignment = VerticalAlignment.Stretch,
                            Content = viewModel
                        };

                var viewbox = new Viewbox
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Child = contentControl
                };

                // The Viewbox takes its Width and Height one way from the content control. An
                // explicit size on the content sets the area it is scaled into, and an unset size
                // (NaN) leaves the Viewbox sized automatically.
                viewbox.SetBinding(FrameworkElement.WidthProperty,
                    new System.Windows.Data.Binding("Width")
                    {
                        Source = contentControl,
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    });

                viewbox.SetBinding(FrameworkElement.HeightProperty,
                    new System.Windows.Data.Binding("Height")
                    {
                        Source = contentControl,
                        Mode = System.Windows.Data.BindingMode.OneWay,
                        UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                    });

                var dh = DialogHostLocator.GetDialogHost();

                // The host is shown only for the dialog's lifetime and is collapsed again once the
                // awaited dialog returns.
                dh.Visibility = System.Windows.Visibility.Visible;

                var result = await DialogHostEx.ShowDialog(dh, viewbox, (sender, args) =>
                {
                    // The opened callback hands the live session to the view model, so it can
                    // later close or update the dialog itself.
                    if (dhs != null)
                    {
                        dhs.Session = args.Session;
                    }
                }, (sender, args) =>
                {
                    // The closing callback keeps the dialog open when the view model reports
                    // CanClose false. Example: CanClose false means args.Cancel runs and the await
                    // does not finish. A close that is already cancelled is left alone.
                    if (!args.IsCancelled && dhc != null && !dhc.CanClose)
                    {
                        args.Cancel();
                    }
                });

                dh.Visibility = System.Windows.Visibility.Collapsed;

                // A null result for a value type falls back to default. Example: for TResult bool
                // with no close parameter, the result is false rather than an exception from
                // unboxing null.
                if (typeof(TResult).IsClass || result != null)
                {
                    return (TResult) result;
                }

                return default(TResult);
            });
        }

        /// <summary>
        /// This uses the same Task.Run-then-block pattern as the message box service. On a thread
        /// with a dispatcher, a nested dispatcher frame keeps messages pumping while it waits, so
        /// blocking from the UI thread does not deadlock.
        /// </summary>
        protected static TData CallSynchronous<TData>(Func<Task<TData>> action)
        {
            return UIThreadHelper.Wait(Task.Run(action));
        }
    }
}
