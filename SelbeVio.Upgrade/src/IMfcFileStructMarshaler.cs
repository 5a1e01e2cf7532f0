using Microsoft.Win32.SafeHandles;

namespace SelbeVio.Upgrade
{
  /// <summary>
  /// Writes a structure to, and reads it back from, an open file in its on-disk layout.
  /// </summary>
  public interface IMfcFileStructMarshaler<T>
  {
    void Write(SafeFileHandle file, ref T element);
    void Read(SafeFileHandle file, out T element);
  }
}
