/*
 * Null-tolerant state checks for any SafeHandle: a null reference counts as invalid and as closed,
 * so callers can test a handle without a separate null check. Validity and closed state are tested
 * apart, since a closed handle need not report itself invalid.
 */
using System.Runtime.InteropServices;

namespace SelbeVio.Upgrade
{
  internal static class SafeHandleExtensions
  {
    public static bool HandleValid<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle
    {
      // The cast to object makes the null test a plain reference comparison.
      return (object) sh != null && !sh.IsInvalid;
    }

    public static bool HandleInvalid<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle
    {
      return (object) sh == null || sh.IsInvalid;
    }

    public static bool HandleOpen<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle
    {
      return (object) sh != null && !sh.IsClosed;
    }

    public static bool HandleClosed<SafeHandleType>(this SafeHandleType sh) where SafeHandleType : SafeHandle
    {
      return (object) sh == null || sh.IsClosed;
    }
  }
}
