using System;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows update progress.
    /// </summary>
    public interface IUpdateProgressService
    {
        /// <summary>
        /// Shows the update progress.
        /// </summary>
        void Show(IObservable<UpdateProgress> progressObservable);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        /// <param name="title">A <see cref="string"/> containing the title to display.</param>
        void Show(IObservable<UpdateProgress> progressObservable, string title);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        /// <param name="image">A <see cref="UpdateProgressImage"/> value that specifies the icon to display.</param>
        void Show(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        /// <param name="title">A <see cref="string"/> containing the title to display.</param>
        /// <param name="image">A <see cref="UpdateProgressImage"/> value that specifies the icon to display.</param>
        void Show(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        void Show(IObservable<UpdateProgress> progressObservable, int timeout);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        /// <param name="title">A <see cref="string"/> containing the title to display.</param>
        void Show(IObservable<UpdateProgress> progressObservable, string title, int timeout);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        /// <param name="image">A <see cref="UpdateProgressImage"/> value that specifies the icon to display.</param>
        void Show(IObservable<UpdateProgress> progressObservable, UpdateProgressImage image, int timeout);

        /// <summary>
        /// Shows the update progress.
        /// </summary>
        /// <param name="title">A <see cref="string"/> containing the title to display.</param>
        /// <param name="image">A <see cref="UpdateProgressImage"/> value that specifies the icon to display.</param>
        void Show(IObservable<UpdateProgress> progressObservable, string title, UpdateProgressImage image, int timeout);
    }

    /// <summary>
    /// Specifies the icon shown in the progress dialog.
    /// </summary>
    public enum UpdateProgressImage
    {
        /// <summary>
        /// No icon is shown.
        /// </summary>
        None,
        /// <summary>
        /// An icon showing an "x" mark in a red circle.
        /// </summary>
        Error,
        /// <summary>
        /// An icon showing an "i" in a circle.
        /// </summary>
        Information
    }
}
