/*
 * Collects reported exceptions into one shared replay stream and shows a single crash report
 * window that reads from it. The first report made while no stream exists creates the stream and,
 * on the UI thread, builds the view model and window. Later reports only push into the existing
 * stream, which replays earlier reports to its subscribers. Closing the window disposes and clears
 * the stream, so the next report opens a new window. One lock guards creating, pushing into and
 * clearing the stream.
 */
using ReactiveUI;
using SelbeVio.Dashboard.Resources.Helpers;
using SelbeVio.Dashboard.Resources.ViewModels;
using SelbeVio.Dashboard.Resources.Views;
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Reactive.Linq;

namespace SelbeVio.Dashboard.Resources.Services
{
    public class CrashReportService : ReactiveObject, IDisposable, ICrashReportService
    {
        #region Attributes

        private bool disposed;
        private CompositeDisposable disposables = new CompositeDisposable();
        private string logFile;
        private CrashReportEmail email;
        /// <summary>
        /// Null while no crash window is open; once created it replays every report pushed since
        /// then to late subscribers.
        /// </summary>
        private ReplaySubject<CrashReportParameters> exceptionSubject;
        /// <summary>
        /// Guards every read and write of exceptionSubject across the pool threads running
        /// ShowExceptionAsync and the UI thread.
        /// </summary>
        private object exceptionGuard = new object();
        #endregion

        #region Constructors

        public CrashReportService()
        {
            this.logFile = string.Empty;
            this.email = new CrashReportEmail();
        }

        #endregion

        #region Properties

        public CrashReportEmail Email
        {
            get => this.email;
            set => this.RaiseAndSetIfChanged(ref email, value);
        }
        
        public string LogFile
        {
            get => this.logFile;
            set => this.RaiseAndSetIfChanged(ref this.logFile, value);
        }

        #endregion

        #region Methods

        public void ShowException(Exception exception, CrashReportCloseType closeType)
        {
            // Blocks the caller until the report is pushed and the window is scheduled, not until
            // the window is shown or closed.
            CallSynchronous(async () => await ShowExceptionAsync(exception, closeType));
        }

        public Task ShowExceptionAsync(Exception exception, CrashReportCloseType closeType)
        {
            return Task.Run(() =>
            {
                // Only the call that creates the stream opens a window, so concurrent reports end
                // up in one window.
                var raiseSubject = false;

                lock (this.exceptionGuard)
                {
                    if (exceptionSubject == null)
                    {
                        this.exceptionSubject = new ReplaySubject<CrashReportParameters>();
                        raiseSubject = true;
                    }

                    this.exceptionSubject.OnNext(new CrashReportParameters()
                    {
                        Exception = exception,
                        CloseType = closeType
                    });
                }

                if (raiseSubject)
                {
                    // The window is built on the UI thread after the lock is released, and this
                    // task does not wait for it.
                    UIThreadHelper.RunAsync(() =>
                    {
                        var viewModel = new CrashReportViewModel(this.exceptionSubject, this.Email, LogFile);
                        var view = new CrashReportView()
                        {
                            DataContext = viewModel
                        };

                        view.Closing += View_Closing;
                        view.Show();

                    }).Forget();
                }
            });
        }

        private void View_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var view = sender as CrashReportView;
            var viewModel = view?.DataContext as CrashReportViewModel;

            UIThreadHelper.Run(() =>
            {
                lock (exceptionGuard)
                {
                    // Clearing the field under the lock makes the next ShowExceptionAsync call see
                    // null and open a fresh window.
                    this.exceptionSubject.Dispose();
                    this.exceptionSubject = null;
                }

                view.Closing -= View_Closing;
            });
        }

        private static void CallSynchronous(Func<Task> action)
        {
            // Running the delegate on the thread pool keeps its continuations off the caller's
            // synchronization context while the caller waits.
            Task.Run(action).GetAwaiter().GetResult();
        }

        #endregion

        #region IDisposable Implementation

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The finalizer path skips the stream and only sets the flag.
                if (disposing)
                {
                    lock (exceptionGuard)
                    {
                        this.exceptionSubject?.Dispose();
                        this.exceptionSubject = null;
                    }
                }

                this.disposed = true;
            }
        }

        ~CrashReportService()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
