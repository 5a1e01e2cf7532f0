/*
 * Declares the ways callers open a view model in a window: Show and ShowAsync return no result,
 * while ShowDialog and ShowDialogAsync return a nullable bool. Each of the four forms has
 * overloads that add HostWindowSettings, an owner view model, or both, so there are sixteen
 * members in all.
 */
using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that hosts viewmodels within a window.
    /// </summary>
    public interface IHostWindowService
    {
        /// <summary>
        /// Shows the view in a window.
        /// </summary>
        void Show(object viewModel);

        /// <summary>
        /// The owner is given as a view model rather than a window, so callers pass no window
        /// object.
        /// </summary>
        void Show(object viewModel, object ownerViewModel);

        void Show(HostWindowSettings settings, object viewModel);

        void Show(HostWindowSettings settings, object viewModel, object ownerViewModel);

        bool? ShowDialog(object viewModel);

        bool? ShowDialog(object viewModel, object ownerViewModel);

        bool? ShowDialog(HostWindowSettings settings, object viewModel);

        bool? ShowDialog(HostWindowSettings settings, object viewModel, object ownerViewModel);

        Task ShowAsync(object viewModel);

        Task ShowAsync(object viewModel, object ownerViewModel);

        Task ShowAsync(HostWindowSettings settings, object viewModel);

        Task ShowAsync(HostWindowSettings settings, object viewModel, object ownerViewModel);

        Task<bool?> ShowDialogAsync(object viewModel);

        Task<bool?> ShowDialogAsync(object viewModel, object ownerViewModel);

        Task<bool?> ShowDialogAsync(HostWindowSettings settings, object viewModel);

        Task<bool?> ShowDialogAsync(HostWindowSettings settings, object viewModel, object ownerViewModel);
    }
}
