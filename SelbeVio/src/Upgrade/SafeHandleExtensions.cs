/*
 * Null-tolerant checks on SafeHandle, where a null handle counts as both invalid and closed.
 * IsInvalid reflects the handle value, while IsClosed tells whether the handle has been closed or
 * disposed.
 */
using System.Runtime.InteropServices;

namespace SelbeVio.Upgrade
{
    internal static class SafeHandleExtensions
    {
        public static bool HandleValid<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle => sh != null && !sh.IsInvalid;
        public static bool HandleInvalid<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle => sh == null || sh.IsInvalid;
        public static bool HandleOpen<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle => sh != null && !sh.IsClosed;
        public static bool HandleClosed<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle => sh == null || sh.IsClosed;
    }
}
