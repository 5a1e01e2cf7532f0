using System.ComponentModel;

namespace SelbeVio.Dashboard.Test.ViewModels
{
    /// <summary>
    ///     Interface for a test result.
    /// </summary>
    /// <inheritdoc cref="INotifyPropertyChanged" />
    public interface ITestResult : INotifyPropertyChanged
    {
        /// <summary>
        ///     Gets the number.
        /// </summary>
        /// <value>
        ///     The number.
        /// </value>
        int Number { get; }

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
    }
}
