namespace SelbeVio.Dashboard.Resources.Helpers
{
    using System;
    using System.Collections.Generic;

    public static class ExceptionHelper
    {
        /// <summary>
        /// One entry for the exception and one for each inner exception, outermost first; an
        /// AggregateException contributes each of its inner exceptions in turn. The stack trace
        /// is split into its lines. A null exception gives no entries.
        /// </summary>
        public static IEnumerable<T> GetExceptionInfo<T>(Exception exception) where T : IExceptionInfo, new()
        {
            var list = new List<T>();
            AddExceptionInfo(list, exception);
            return list;
        }

        private static void AddExceptionInfo<T>(List<T> list, Exception exception) where T : IExceptionInfo, new()
        {
            if (exception == null)
            {
                return;
            }

            list.Add(new T
            {
                Source = exception.Source ?? string.Empty,
                Message = exception.Message ?? string.Empty,
                HelpLink = exception.HelpLink ?? string.Empty,
                HResult = exception.HResult,
                StackTrace = (exception.StackTrace ?? string.Empty)
                    .Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
            });

            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    AddExceptionInfo(list, inner);
                }
            }
            else
            {
                AddExceptionInfo(list, exception.InnerException);
            }
        }
    }
}
