/*
 * Opens a view model in a MahApps MetroWindow, either modeless or as a dialog. Each public
 * overload passes its settings, view model and optional owner view model through UIThreadHelper to
 * ShowCore or ShowDialogCore. Both of these call CreateHostWindow, which throws for a null view
 * model or a missing Application.Current. It picks HostWindowViewFor when a ReactiveUI IViewFor
 * view exists for the view model's type, and HostWindow otherwise. It then sets taskbar
 * visibility, owner and start position, stretches maximized windows over a screen's working area,
 * and for a HostWindowViewModel wires close and activate requests to the window until it closes.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.ViewModels;
using SelbeVio.Dashboard.Resources.Views;
using Splat;
using ReactiveUI;
using MahApps.Metro.Controls;
using System.Windows.Interop;
using System.Linq;

namespace SelbeVio.Dashboard.Resources.Services
{
    public class HostWindowService : IHostWindowService
    {
        /// <summary>
        /// Null settings and a null owner view model are passed on as they are; CreateHostWindow
        /// replaces null settings with a new HostWindowSettings, and GetOwnerWindow then accepts
        /// any active window.
        /// </summary>
        public void Show(object viewModel)
        {
            UIThreadHelper.Run(() => ShowCore(null, viewModel, null));
        }

        public void Show(object viewModel, object ownerViewModel)
        {
            UIThreadHelper.Run(() => ShowCore(null, viewModel, ownerViewModel));
        }

        public void Show(HostWindowSettings settings, object viewModel)
        {
            UIThreadHelper.Run(() => ShowCore(settings, viewModel, null));
        }

        public void Show(HostWindowSettings settings, object viewModel, object ownerViewModel)
        {
            UIThreadHelper.Run(() => ShowCore(settings, viewModel, ownerViewModel));
        }

        /// <summary>
        /// Returns Window.ShowDialog's result, which for a HostWindowViewModel can be the Result
        /// carried by its close request.
        /// </summary>
        public bool? ShowDialog(object viewModel)
        {
            return UIThreadHelper.Run(() => ShowDialogCore(null, viewModel, null));
        }

        public bool? ShowDialog(object viewModel, object ownerViewModel)
        {
            return UIThreadHelper.Run(() => ShowDialogCore(null, viewModel, ownerViewModel));
        }

        public bool? ShowDialog(HostWindowSettings settings, object viewModel)
        {
            return UIThreadHelper.Run(() => ShowDialogCore(settings, viewModel, null));
        }

        public bool? ShowDialog(HostWindowSettings settings, object viewModel, object ownerViewModel)
        {
            return UIThreadHelper.Run(() => ShowDialogCore(settings, viewModel, ownerViewModel));
        }

        /// <summary>
        /// The async variants await UIThreadHelper.RunAsync around the same core calls, so
        /// ShowDialogAsync yields the same nullable result as ShowDialog.
        /// </summary>
        public async Task ShowAsync(object viewModel)
        {
            await UIThreadHelper.RunAsync(() => ShowCore(null, viewModel, null));
        }

        public async Task ShowAsync(object viewModel, object ownerViewModel)
        {
            await UIThreadHelper.RunAsync(() => ShowCore(null, viewModel, ownerViewModel));
        }

        public async Task ShowAsync(HostWindowSettings settings, object viewModel)
        {
            await UIThreadHelper.RunAsync(() => ShowCore(settings, viewModel, null));
        }

        public async Task ShowAsync(HostWindowSettings settings, object viewModel, object ownerViewModel)
        {
            await UIThreadHelper.RunAsync(() => ShowCore(settings, viewModel, ownerViewModel));
        }

        public async Task<bool?> ShowDialogAsync(object viewModel)
        {
            return await UIThreadHelper.RunAsync(() => ShowDialogCore(null, viewModel, null));
        }

        public async Task<bool?> ShowDialogAsync(object viewModel, object ownerViewModel)
        {
            return await UIThreadHelper.RunAsync(() => ShowDialogCore(null, viewModel, ownerViewModel));
        }

        public async Task<bool?> ShowDialogAsync(HostWindowSettings settings, object viewModel)
        {
            return await UIThreadHelper.RunAsync(() => ShowDialogCore(settings, viewModel, null));
        }

        public async Task<bool?> ShowDialogAsync(HostWindowSettings settings, object viewModel, object ownerViewModel)
        {
            return await UIThreadHelper.RunAsync(() => ShowDialogCore(settings, viewModel, ownerViewModel));
        }

        private void ShowCore(HostWindowSettings settings, object viewModel, object ownerViewModel)
        {
            var host = CreateHostWindow(settings, viewModel, ownerViewModel, false);
            host.Show();
        }

        private bool? ShowDialogCore(HostWindowSettings settings, object viewModel, object ownerViewModel)
        {
            var host = CreateHostWindow(settings, viewModel, ownerViewModel, true);
            return host.ShowDialog();
        }

        private MetroWindow CreateHostWindow(HostWindowSettings settings, object viewModel, object ownerViewModel, bool modal)
        {
            // Validation runs before any window is created, so a null view model or a missing
            // application throws ArgumentNullException first.
            EnsureDataTemplate(viewModel);

            // Null settings become a default HostWindowSettings, which serves as the DataContext
            // of either window type.
            settings = settings ?? new HostWindowSettings();

            MetroWindow view;
            if (NeedsViewModelViewHost(viewModel))
            {
                // When a registered or name-matched IViewFor view exists, the view model goes into
                // Tag rather than Content.
                view = new HostWindowViewFor
                {
                    DataContext = settings,
                    Tag = viewModel
                };
            }
            else
            {
                // Otherwise the view model is the Content, so WPF presents it through a
                // DataTemplate for its type if one is found.
                view = new HostWindow
                {
                    DataContext = settings,
                    Content = viewModel
                };
            }

            // Modeless windows always appear in the taskbar; a modal one appears only without an
            // owner view model, e.g. ShowDialog(vm, ownerVm) gives false while ShowDialog(vm)
            // gives true.
            view.ShowInTaskbar = !modal || (ownerViewModel == null);

            var owner = GetOwnerWindow(ownerViewModel);
            // A Topmost modal window gets no owner and centers on the screen; otherwise a found
            // owner is assigned and the window centers on it.
            if ((owner != null) && (!modal || !view.Topmost))
            {
                view.Owner = owner;
                view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // A window that starts maximized is sized to the working area of the screen holding
            // the application's main window, or of the primary screen when there is no main
            // window.
            if (view.WindowState == WindowState.Maximized)
            {
                var screen = GetActiveScreen(Application.Current?.MainWindow);
                if (screen != null)
                {
                    view.Left = screen.WorkingArea.Left;
                    view.Top = screen.WorkingArea.Top;
                    view.Width = screen.WorkingArea.Width;
                    view.Height = screen.WorkingArea.Height;
                }
            }

            var hwvm = viewModel as HostWindowViewModel;
            if (hwvm != null)
            {
                // The handlers are kept in variables so the Closed handler can detach exactly
                // these instances.
                var ch = default(EventHandler<CloseRequestEventArgs>);
                if (modal)
                {
                    ch = (sender, args) =>
                    {
                        // Any exception from setting DialogResult is ignored, so the window is
                        // still closed.
                        try
                        {
                            view.DialogResult = args.Result;
                        }
                        catch (Exception)
                        {
                        }

                        view.Close();
                    };
                }
                else
                {
                    ch = (sender, args) => { view.Close(); };
                }

                hwvm.CloseRequested += ch;

                var ah = (EventHandler<EventArgs>)((sender, args) => view.Activate());
                hwvm.ActivateRequested += ah;

                // cw is declared before assignment so the lambda can refer to itself when
                // unsubscribing.
                var cw = default(EventHandler);
                // On close all three handlers are removed, so later requests from the view model
                // no longer reach this window and the view model stops referencing it.
                cw = (sender, args) =>
                {
                    hwvm.CloseRequested -= ch;
                    hwvm.ActivateRequested -= ah;
                    view.Closed -= cw;
                };

                view.Closed += cw;
            }

            return view;
        }

        private void EnsureDataTemplate(object viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var app = Application.Current
                   ?? throw new ArgumentNullException("Application.Current");

            // Resources are searched by a DataTemplateKey built from the view model's runtime
            // type, not its declared type.
            app.TryFindResource(new DataTemplateKey(viewModel.GetType()));
        }

        private Window GetOwnerWindow(object ownerViewModel)
        {
            var app = Application.Current;
            if (app == null)
            {
                return null;
            }

            // Picks the first active window, in Application.Windows order, whose DataContext is
            // the same object as ownerViewModel, or the first active window at all when
            // ownerViewModel is null.
            foreach (Window wnd in app.Windows)
            {
                if (wnd.IsActive)
                {
                    if (ownerViewModel == null ||
                        wnd.DataContext == ownerViewModel)
                    {
                        return wnd;
                    }
                }
            }

            // With no match, even for a non-null owner view model, the main window is used, and it
            // may itself be null.
            return app.MainWindow;
        }

        private System.Windows.Forms.Screen GetActiveScreen(Window window)
        {
            System.Windows.Forms.Screen screen = null;
            if (window != null)
            {
                // Screen.FromHandle maps the WPF window's native handle to the Windows Forms
                // screen that contains it.
                screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            }

            // Falls back to the primary screen when no window was given.
            return screen ?? System.Windows.Forms.Screen.PrimaryScreen;
        }

        private bool NeedsViewModelViewHost(object viewModel)
        {
            if (viewModel != null)
            {
                try
                {
                    // Registered view: resolve IViewFor<T> through the service locator.
                    var viewType = viewModel.GetType();
                    // The closed service type is asked of Locator.Current, and the type of the
                    // instance it returns must implement IViewFor of exactly this view model type.
                    var viewForType = CreateIViewForType(viewType);
                    var ewfViewType = Locator.Current.GetService(viewForType)?.GetType();
                    if (ImplementsIViewFor(ewfViewType, viewType))
                    {
                        return true;
                    }

                    // Default behavior: try to resolve the view based on the name of the
                    // view model type.
                    var viewfModelViewType = Type.GetType(viewType.AssemblyQualifiedName.Replace("ViewModel", "View"));
                    // string.Replace changes every occurrence in the assembly-qualified name, e.g.
                    // A.FooViewModel, A becomes A.FooView, A; Type.GetType returns null when no
                    // such type loads, which ImplementsIViewFor treats as false.
                    if (ImplementsIViewFor(viewfModelViewType, viewType))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached for a null view model, for no matching view, or after an exception in either
            // lookup; the caller then builds a plain HostWindow.
            return false;
        }

        private bool ImplementsIViewFor(Type viewType, Type viewModelType)
        {
            if ((viewType != null) && (viewModelType != null))
            {
                try
                {
                    // Only the first generic interface built from IViewFor<> is examined, and its
                    // argument must equal the view model type exactly, so a view written for a
                    // base type does not match.
                    var viewInterface = viewType.GetInterfaces().FirstOrDefault(x => (x.IsGenericType && (x.GetGenericTypeDefinition() == typeof(IViewFor<>))));
                    return (viewInterface != null) && (viewInterface.GenericTypeArguments.Length == 1) &&
                            (viewInterface.GenericTypeArguments[0] == viewModelType);
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        private Type CreateIViewForType(Type viewModelType)
        {
            // For example, FooViewModel yields IViewFor<FooViewModel>.
            return typeof(IViewFor<>).MakeGenericType(viewModelType);
        }
    }
}
