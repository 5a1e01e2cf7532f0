using System;
using System.ComponentModel;

namespace SelbeVio.Upgrade
{
  public enum MfcFileExceptionType
  {
    none,
    diskFull,
    endOfFile
  }

  /// <summary>
  /// A failed file operation: either an OS error code or a file condition, with the source
  /// file and line that raised it.
  /// </summary>
  public class MfcFileException : Exception
  {
    private MfcFileException(string message, MfcFileExceptionType cause, int osError, string sourceFile, int line)
      : base(message)
    {
      Cause = cause;
      OsError = osError;
      SourceFile = sourceFile;
      Line = line;
    }

    public MfcFileExceptionType Cause { get; }
    public int OsError { get; }
    public string SourceFile { get; }
    public int Line { get; }

    public static void Throw(MfcFileExceptionType cause, string sourceFile, int line)
    {
      throw new MfcFileException(cause.ToString(), cause, 0, sourceFile, line);
    }

    public static void ThrowOsError(int osError, string sourceFile, int line)
    {
      throw new MfcFileException(new Win32Exception(osError).Message, MfcFileExceptionType.none, osError, sourceFile, line);
    }
  }
}
