namespace SelbeVio.Upgrade
{
  /// <summary>
  /// One element of a DFU image: its target address, its size and its bytes, as stored on disk
  /// (see ELEMENTStructMarshaler).
  /// </summary>
  public struct ELEMENT
  {
    public uint dwElementAddress;
    public uint dwElementSize;
    public byte[] Data;
  }
}
