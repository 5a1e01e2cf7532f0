/*
 * Wraps a TestReportViewModel for display in a host window and exposes two commands: close, which
 * passes a close request on through the base class, and print, which awaits a short delay and
 * completes. Both commands are built in the constructor and registered in one CompositeDisposable,
 * which Dispose releases before handing off to the base class.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Services;
using Splat;
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    /// Important: Must call Dispose method to remove item event handlers and prevent memory leaks.
    /// </summary>
    public class TestReportPopupViewModel : HostWindowViewModel
    {
        private TestReportViewModel report;
        private bool disposed = false;

        // ************************************************************************

        [Obsolete("Only use for design mode support")]
        public TestReportPopupViewModel() : this(null)
        {
            // design mode support
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // The chained constructor has already run with a null service by this point, so
                // only a sample report is added here; at run time Report stays null until set.
                Report = new TestReportViewModel();
            }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so this collection exists even
        /// though it is declared below the parameterless constructor that chains into the next one.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        public TestReportPopupViewModel(ICommonDialogService cmnDlg)
        {
            // A null argument, as passed by the design-mode constructor, falls back to the service
            // registered in Splat's locator; the resolved value is captured by the print command's
            // lambda, not stored in a field.
            cmnDlg = cmnDlg ?? Splat.Locator.Current.GetService<ICommonDialogService>();

            CloseCommand = ReactiveCommand.Create(() => ProcessCloseCommand()).DisposeWith(disposables);
            // CreateFromTask keeps the command executing until the returned task completes, and a
            // ReactiveCommand cannot execute while it is already running.
            PrintCommand = ReactiveCommand.CreateFromTask(() => ProcessPrintCommand(cmnDlg)).DisposeWith(disposables);
        }

        public TestReportViewModel Report { get { return report; } set { this.RaiseAndSetIfChanged(ref report, value); } }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> PrintCommand { get; private set; }

        private Unit ProcessCloseCommand()
        {
            RaiseCloseRequest();
            return Unit.Default;
        }

        private async Task<Unit> ProcessPrintCommand(ICommonDialogService cmnDlg)
        {
            await Task.Delay(100);// simulate print process
            return Unit.Default;
        }

        /// <summary>
        /// The disposed flag guards only this class's disposables; base.Dispose is called on every
        /// invocation, including repeats and finalizer calls with disposing false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposables.Dispose();
                }
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
