/*
 * Holds a snapshot of upgrade progress at three levels (the whole batch, the current device and
 * the current step), each with a percentage and an activity text. Setters are internal, so only
 * code in this assembly changes the values. Clone copies every field into a new instance, and a
 * copy does not follow later changes to its source.
 */
using System;

namespace SelbeVio.Upgrade
{
  public class UpgradeProgress : ICloneable
  {
    /// <summary>
    /// Strings start as empty rather than null, and the operation starts as None.
    /// </summary>
    public UpgradeProgress()
    {
      this.BatchPercentage = 0.0;
      this.DeviceName = string.Empty;
      this.DevicePath = string.Empty;
      this.DevicePercentage = 0.0;
      this.DeviceActivity = string.Empty;
      this.StepOperation = UpgradeOperation.None;
      this.StepPercentage = 0.0;
      this.StepActivity = string.Empty;
    }

    /// <summary>
    /// Nothing here limits the percentages to a 0 to 100 range.
    /// </summary>
    public double BatchPercentage { get; internal set; }
    public string DeviceName { get; internal set; }
    public string DevicePath { get; internal set; }
    public double DevicePercentage { get; internal set; }
    public string DeviceActivity { get; internal set; }
    public UpgradeOperation StepOperation { get; internal set; }
    public double StepPercentage { get; internal set; }
    public string StepActivity { get; internal set; }

    /// <summary>
    /// Resets to the same values as the constructor, so the two must change together if a property
    /// is added.
    /// </summary>
    public void Clear()
    {
      this.BatchPercentage = 0.0;
      this.DeviceName = string.Empty;
      this.DevicePath = string.Empty;
      this.DevicePercentage = 0.0;
      this.DeviceActivity = string.Empty;
      this.StepOperation = UpgradeOperation.None;
      this.StepPercentage = 0.0;
      this.StepActivity = string.Empty;
    }

    public override string ToString()
    {
      return string.Format("BatchPercentage = {0}, DeviceName = {1}, DevicePath = {2}, DevicePercentage = {3}, DeviceActivity = {4}, StepOperation = {5}, StepPercentage = {6}, StepActivity = {7}", this.BatchPercentage, this.DeviceName, this.DevicePath, this.DevicePercentage, this.DeviceActivity, this.StepOperation.ToString(), this.StepPercentage, this.StepActivity);
    }

    /// <summary>
    /// A field-by-field copy is enough for independence, since the strings are immutable and the
    /// other values are value types.
    /// </summary>
    private UpgradeProgress(UpgradeProgress src)
    {
      this.BatchPercentage = src.BatchPercentage;
      this.DeviceName = src.DeviceName;
      this.DevicePath = src.DevicePath;
      this.DevicePercentage = src.DevicePercentage;
      this.DeviceActivity = src.DeviceActivity;
      this.StepOperation = src.StepOperation;
      this.StepPercentage = src.StepPercentage;
      this.StepActivity = src.StepActivity;
    }

    public UpgradeProgress Clone()
    {
      return new UpgradeProgress(this);
    }

    /// <summary>
    /// The explicit interface member hands back the typed Clone result as object.
    /// </summary>
    object ICloneable.Clone()
    {
      return (object) this.Clone();
    }
  }
}
