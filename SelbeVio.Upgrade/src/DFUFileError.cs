/*
 * Outcome codes that DFUFile.Open returns inside a DFUFileAsyncResult.
 */
namespace SelbeVio.Upgrade
{
  public enum DFUFileError
  {
    NoError,
    OpenFailed,
    ReadFailed,
    WriteFailed,
    InvalidFile
  }
}
