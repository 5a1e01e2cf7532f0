/*
 * Backs a dialog that collects a serial number. OK and Cancel each record the choice in
 * DialogResult before raising the close request, so the result is already set when the window is
 * asked to close.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Resources;
using SelbeVio.Dashboard.Resources.Services;
using System.Reactive;
using System.Reactive.Disposables;

namespace SelbeVio.Dashboard.ViewModels
{
    public class SerialNumberViewModel : HostWindowViewModel
    {
        private bool dialogResult;
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private bool disposed;
        /// <summary>
        /// Starts empty rather than null, so readers never see null before the user types anything.
        /// </summary>
        private string serialNumber = string.Empty;

        public SerialNumberViewModel()
        {
            OKCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = true;
                RaiseCloseRequest();
            }).DisposeWith(disposables);

            CancelCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = false;
                RaiseCloseRequest();
            }).DisposeWith(disposables);
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set { this.RaiseAndSetIfChanged(ref serialNumber, value); }
        }

        public bool DialogResult
        {
            get { return dialogResult; }
            set { this.RaiseAndSetIfChanged(ref dialogResult, value); }
        }

        public ReactiveCommand<Unit, Unit> OKCommand { get; protected set; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; protected set; }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls release the commands only once, while the base
            // Dispose is still called every time.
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
