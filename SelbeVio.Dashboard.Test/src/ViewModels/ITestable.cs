using System;
using System.ComponentModel;
using System.Reactive;
using ReactiveUI;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    ///     Interface for a testable element.
    /// </summary>
    /// <inheritdoc cref="INotifyPropertyChanged" />
    public interface ITestable : INotifyPropertyChanged
    {
        /// <summary>
        ///     Gets the identifier.
        /// </summary>
        /// <value>
        ///     The identifier.
        /// </value>
        int Id { get; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        bool IsChecked { get; set; }

        /// <summary>
        ///     Gets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        string Name { get; }

        /// <summary>
        ///     Gets the status.
        /// </summary>
        /// <value>
        ///     The status.
        /// </value>
        TestStatus Status { get; }

        /// <summary>
        ///     Gets the message.
        /// </summary>
        /// <value>
        ///     The message.
        /// </value>
        string Message { get; }

        /// <summary>
        ///     Gets the reset command.
        /// </summary>
        /// <value>
        ///     The reset command.
        /// </value>
        ReactiveCommand<bool, Unit> ResetCommand { get; }

        /// <summary>
        ///     Gets the start command.
        /// </summary>
        /// <value>
        ///     The start command.
        /// </value>
        ReactiveCommand<bool, Unit> StartCommand { get; }

        /// <summary>
        ///     Gets the pause or resume command.
        /// </summary>
        /// <value>
        ///     The pause or resume command.
        /// </value>
        ReactiveCommand<bool, Unit> PauseResumeCommand { get; }

        /// <summary>
        ///     Gets the abort command.
        /// </summary>
        /// <value>
        ///     The abort command.
        /// </value>
        ReactiveCommand<bool, Unit> AbortCommand { get; }

        /// <summary>
        ///     Gets a value indicating whether this instance is complete.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        IObservable<bool> Complete { get; }
    }
}
