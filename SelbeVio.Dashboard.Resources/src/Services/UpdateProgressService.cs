/*
 * Opens a modal progress window that follows an observable of UpdateProgress values, without
 * blocking the caller. Each overload forwards to the four-argument Show, using an empty title,
 * UpdateProgressImage.None and a timeout of 0 for each argument left out. That method queues the
 * creation of the window on the application dispatcher with BeginInvoke and returns at once. The
 * queued action builds the view model and the view, chooses the owner and placement, and stays
 * inside ShowDialog until the window closes.
 */
using System;
using System.Windows;

using SelbeVio.Dashboard.Resources.ViewModels;
using SelbeVio.Dashboard.Resources.Views;

namespace SelbeVio.Dashboard.Resources.Services
{
    public class UpdateProgressService : IUpdateProgressService
    {
        #region Methods
        
        public void Show(IObservable<UpdateProgress> progressObservable)
        {
            // Only the observable is given, so every other option takes its default.
            Show(progressObservable, string.Empty, UpdateProgressImage.None, 0);
        }

        public void Show(IObservable<UpdateProgress> progressObservable, string title)
        {
            Show(progressObservable, title, UpdateProgressImage.None, 0);
        }

        public void Show(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image)
        {
            Show(progressObservable, string.Empty, image, 0);
        }
    
        public void Show(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image)
        {
            Show(progressObservable, title, image, 0);
        }
        
        public void Show(IObservable<UpdateProgress> progressObservable, int timeout)
        {
            Show(progressObservable, string.Empty, UpdateProgressImage.None, timeout);
        }

        public void Show(IObservable<UpdateProgress> progressObservable, string title, int timeout)
        {
            Show(progressObservable, title, UpdateProgressImage.None, timeout);
        }

        public void Show(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image, int timeout)
        {
            Show(progressObservable, string.Empty, image, timeout);
        }

        /// <summary>
        /// The caller never learns when the window closes, and the value ShowDialog returns is
        /// discarded.
        /// </summary>
        public void Show(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image, int timeout)
        {
            // BeginInvoke can be called from any thread and always queues the action, even when
            // the caller is already on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var progressView = new UpdateProgressView(new UpdateProgressViewModel(progressObservable, title, image, timeout, Visibility.Hidden, Translations.Close));
                // With a main window, the progress window is owned by it and centred on it;
                // without one, it has no owner and is centred on the screen.
                var mainWindow = Application.Current?.MainWindow;
                if (mainWindow != null)
                {
                    progressView.Owner = mainWindow;
                    progressView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    progressView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                progressView.ShowDialog();
            }));
        }

        #endregion Methods
    }
}
