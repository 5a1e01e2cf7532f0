namespace SelbeVio.Dashboard.Resources.Helpers
{
  using System.Threading.Tasks;

  /// <summary>
  /// Provides extensions for <see cref="Task"/>-related operations.
  /// </summary>
  public static class TaskExtensions
  {
    /// <summary>
    /// Marks the task as to be forgotten.
    /// </summary>
    /// <param name="task">The task to forget.</param>
    public static void Forget(this Task task)
    {
      // Returns at once; the continuation runs only if the task faults, and it does nothing.
      task.ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
    }
  }
}
