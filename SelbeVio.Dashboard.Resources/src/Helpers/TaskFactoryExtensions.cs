namespace SelbeVio.Dashboard.Resources.Helpers
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Provides helper methods for <see cref="TaskFactory"/> and <see cref="TaskFactory&lt;TResult&gt;"/>.
  /// </summary>
  public static class TaskFactoryExtensions
  {
    /// <summary>
    /// Creates a <see cref="Task"/> that's completed due to an exception.
    /// </summary>
    /// <param name="factory">The factory.</param>
    /// <param name="exception">The exception.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task FromException(this TaskFactory factory, Exception exception)
    {
      // The factory's creation options carry over to the task. TaskCompletionSource rejects any
      // option other than AttachedToParent and RunContinuationsAsynchronously with
      // ArgumentOutOfRangeException.
      var source = new TaskCompletionSource<object>(factory.CreationOptions);
      // The task is faulted before it is returned, so callers only ever see it completed. A null
      // exception throws here.
      source.SetException(exception);
      return source.Task;
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's completed due to an exception.
    /// </summary>
    /// <typeparam name="TResult">The type of the payload.</typeparam>
    /// <param name="factory">The factory.</param>
    /// <param name="exception">The exception.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task<TResult> FromException<TResult>(this TaskFactory factory, Exception exception)
    {
      // Same as the non-generic overload; reading Result on this task rethrows the exception
      // wrapped in an AggregateException.
      var source = new TaskCompletionSource<TResult>(factory.CreationOptions);
      source.SetException(exception);
      return source.Task;
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's completed successfully.
    /// </summary>
    /// <typeparam name="TResult">The type of the payload.</typeparam>
    /// <param name="factory">The factory.</param>
    /// <param name="result">The result.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task<TResult> FromResult<TResult>(this TaskFactory factory, TResult result)
    {
      // Completed before it is returned, so awaiting it continues synchronously.
      var source = new TaskCompletionSource<TResult>(factory.CreationOptions);
      source.SetResult(result);
      return source.Task;
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's been cancelled.
    /// </summary>
    /// <param name="factory">The factory.</param>
    /// <param name="cancellationToken">The cancellation token to propagate via
    ///   the task.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task FromCancellation(this TaskFactory factory, CancellationToken cancellationToken)
    {
      // A task built with a token that is already cancelled starts out Canceled. With a live token
      // it would stay unstarted and never complete, hence this guard.
      if (!cancellationToken.IsCancellationRequested)
        throw new ArgumentOutOfRangeException("cancellationToken");

      // The task is never started and its body never runs; calling Start on it throws because it
      // is already Canceled.
      return new Task(() => { }, cancellationToken);
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's been cancelled.
    /// </summary>
    /// <param name="factory">The factory.</param>
    /// <param name="cancellationToken">The cancellation token to propagate via
    ///   the task.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    /// <typeparam name="TResult">The type of the payload of the task.</typeparam>
    public static Task<TResult> FromCancellation<TResult>(this TaskFactory factory, CancellationToken cancellationToken)
    {
      if (!cancellationToken.IsCancellationRequested)
        throw new ArgumentOutOfRangeException("cancellationToken");

      // The cached delegate is never invoked because the task is already Canceled. Sharing it
      // avoids a new delegate on every call.
      return new Task<TResult>(DelegateCache<TResult>.DefaultResult, cancellationToken);
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's completed due to an exception.
    /// </summary>
    /// <typeparam name="TResult">The <see cref="Type"/> of the payload
    ///   of the factory and the resulting <see cref="Task"/>.</typeparam>
    /// <param name="factory">The factory.</param>
    /// <param name="exception">The exception.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task<TResult> FromException<TResult>(this TaskFactory<TResult> factory, Exception exception)
    {
      // Uses the generic factory's own CreationOptions, with the same option limits as above.
      var source = new TaskCompletionSource<TResult>(factory.CreationOptions);
      source.SetException(exception);
      return source.Task;
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's completed successfully.
    /// </summary>
    /// <typeparam name="TResult">The type of the payload.</typeparam>
    /// <param name="factory">The factory.</param>
    /// <param name="result">The result.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task<TResult> FromResult<TResult>(this TaskFactory<TResult> factory, TResult result)
    {
      var source = new TaskCompletionSource<TResult>(factory.CreationOptions);
      source.SetResult(result);
      return source.Task;
    }

    /// <summary>
    /// Creates a <see cref="Task"/> that's been cancelled.
    /// </summary>
    /// <typeparam name="TResult">The <see cref="Type"/> of the payload
    ///   of the factory and the resulting <see cref="Task"/>.</typeparam>
    /// <param name="factory">The factory.</param>
    /// <param name="cancellationToken">The cancellation token to propagate via
    ///   the task.</param>
    /// <returns>The <see cref="Task"/> representing the operation.</returns>
    public static Task<TResult> FromCancellation<TResult>(this TaskFactory<TResult> factory, CancellationToken cancellationToken)
    {
      // Same guard as the TaskFactory overloads: the token must already be cancelled.
      if (!cancellationToken.IsCancellationRequested)
        throw new ArgumentOutOfRangeException("cancellationToken");

      return new Task<TResult>(DelegateCache<TResult>.DefaultResult, cancellationToken);
    }


    #region Nested Types

    /// <summary>
    /// Holds one shared delegate per TResult, created on first use of that type argument.
    /// </summary>
    private class DelegateCache<TResult>
    {
      internal static readonly Func<TResult> DefaultResult = () => default(TResult);
    }

    #endregion
  }
}
