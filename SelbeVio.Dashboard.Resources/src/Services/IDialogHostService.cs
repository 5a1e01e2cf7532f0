using System.Threading.Tasks;

namespace SelbeVio.Dashboard.Resources.Services
{
    /// <summary>
    /// Describes a service that shows a view model as a modal dialog in the dialog host.
    /// </summary>
    public interface IDialogHostService
    {
        /// <summary>
        /// Blocking form: shows the view model in the dialog host and returns the value the dialog was closed with.
        /// </summary>
        TResult ShowDialog<TResult>(IReactiveObject<TResult> viewModel);
        TResult ShowDialog<TResult>(IReactiveObject<TResult> viewModel, string contractName);
        TResult ShowDialog<TResult>(object viewModel);
        TResult ShowDialog<TResult>(object viewModel, string contractName);

        /// <summary>
        /// Awaitable form: shows the view model in the dialog host and returns the value the dialog was closed with.
        /// </summary>
        Task<TResult> ShowDialogAsync<TResult>(IReactiveObject<TResult> viewModel);
        Task<TResult> ShowDialogAsync<TResult>(IReactiveObject<TResult> viewModel, string contractName);
        Task<TResult> ShowDialogAsync<TResult>(object viewModel);
        Task<TResult> ShowDialogAsync<TResult>(object viewModel, string contractName);
    }
}
