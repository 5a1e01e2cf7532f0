namespace SelbeVio.Upgrade
{
  /// <summary>
  /// The step an upgrade is in (UpgradeProgress.StepOperation).
  /// </summary>
  public enum UpgradeOperation
  {
    None,
    Erase,
    Dnload,
    Upload
  }
}
