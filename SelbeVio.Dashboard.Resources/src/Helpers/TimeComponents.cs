/*
 * Keeps a total-seconds value and its hours, minutes and seconds split in agreement as WPF
 * dependency properties, with the total held between a minimum and a maximum. Every change
 * callback follows the same pattern: it checks the per-instance CanUpdate flag, clears it, derives
 * and writes the other properties, then sets it back. Writes made while the flag is clear reach
 * their own callbacks but are ignored there, so one outside change causes one round of updates and
 * no recursion. Changing a component recomputes the total, changing the total recomputes the
 * components, and changing a bound pulls the total back inside it.
 */
namespace SelbeVio.Dashboard.Resources.Helpers
{
  using System.Windows;

  #region Public Interface

  /// <summary>
  /// All six public values are ushort, so a total can be at most 65535 seconds, which splits into
  /// 18 hours, 12 minutes and 15 seconds.
  /// </summary>
  public class TimeComponents : DependencyObject
  {
    #region TotalSecondsMin

    public ushort TotalSecondsMin
    {
      get { return (ushort)GetValue(TotalSecondsMinProperty); }
      set { SetValue(TotalSecondsMinProperty, value); }
    }

    public static readonly DependencyProperty TotalSecondsMinProperty = DependencyProperty.Register("TotalSecondsMin", typeof(ushort), typeof(TimeComponents), new PropertyMetadata((ushort)0, OnTotalSecondsMinChanged));

    /// <summary>
    /// Only raises the total. Raising the minimum to 90 while the total is 30 sets the total to 90
    /// and the components to 0:1:30. A total already at or above the new minimum is left as it is.
    /// </summary>
    private static void OnTotalSecondsMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var timeComponents = (TimeComponents)d;

      if (timeComponents.CanUpdate)
      {
        timeComponents.CanUpdate = false;
        var totalSeconds = timeComponents.TotalSeconds;
        var newTotalSecondsMin = (ushort)e.NewValue;

        // Only the new minimum is compared, so the total is not checked against the maximum here.
        if (totalSeconds < newTotalSecondsMin)
        {
          timeComponents.TotalSeconds = newTotalSecondsMin;

          timeComponents.TimeHours = GetTimeHours(newTotalSecondsMin);
          timeComponents.TimeMinutes = GetTimeMinutes(newTotalSecondsMin);
          timeComponents.TimeSeconds = GetTimeSeconds(newTotalSecondsMin);
        }

        timeComponents.CanUpdate = true;
      }
    }

    #endregion


    #region TotalSecondsMax

    public ushort TotalSecondsMax
    {
      get { return (ushort)GetValue(TotalSecondsMaxProperty); }
      set { SetValue(TotalSecondsMaxProperty, value); }
    }

    /// <summary>
    /// Defaults to ushort.MaxValue, so there is no upper bound until one is set.
    /// </summary>
    public static readonly DependencyProperty TotalSecondsMaxProperty = DependencyProperty.Register("TotalSecondsMax", typeof(ushort), typeof(TimeComponents), new PropertyMetadata(ushort.MaxValue, OnTotalSecondsMaxChanged));

    /// <summary>
    /// Mirrors the minimum callback. Lowering the maximum below the current total sets the total
    /// and the components to the new maximum, for example 0:10:00 for a maximum of 600.
    /// </summary>
    private static void OnTotalSecondsMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var timeComponents = (TimeComponents)d;

      if (timeComponents.CanUpdate)
      {
        timeComponents.CanUpdate = false;
        var totalSeconds = timeComponents.TotalSeconds;
        var newTotalSecondsMax = (ushort)e.NewValue;

        if (totalSeconds > newTotalSecondsMax)
        {
          timeComponents.TotalSeconds = newTotalSecondsMax;

          timeComponents.TimeHours = GetTimeHours(newTotalSecondsMax);
          timeComponents.TimeMinutes = GetTimeMinutes(newTotalSecondsMax);
          timeComponents.TimeSeconds = GetTimeSeconds(newTotalSecondsMax);
        }

        timeComponents.CanUpdate = true;
      }
    }

    #endregion


    #region TotalSeconds

    public ushort TotalSeconds
    {
      get { return (ushort)GetValue(TotalSecondsProperty); }
      set { SetValue(TotalSecondsProperty, value); }
    }

    public static readonly DependencyProperty TotalSecondsProperty = DependencyProperty.Register("TotalSeconds", typeof(ushort), typeof(TimeComponents), new PropertyMetadata((ushort)0, OnTotalSecondsChanged));

    /// <summary>
    /// A new total is checked against both bounds before it is split. When it is out of range, the
    /// property is overwritten with the bound. The CanUpdate flag is clear at that point, so this
    /// second write does not re-enter the clamping.
    /// </summary>
    private static void OnTotalSecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var timeComponents = (TimeComponents)d;

      if (timeComponents.CanUpdate)
      {
        timeComponents.CanUpdate = false;

        var newTotalSeconds = (ushort)e.NewValue;
        var totalSecondsMin = timeComponents.TotalSecondsMin;
        var totalSecondsMax = timeComponents.TotalSecondsMax;

        if (newTotalSeconds < totalSecondsMin)
        {
          timeComponents.TotalSeconds = totalSecondsMin;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMin);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMin);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMin);
        }
        else if (newTotalSeconds > totalSecondsMax)
        {
          timeComponents.TotalSeconds = totalSecondsMax;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMax);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMax);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMax);
        }
        else
        {
          // In range, the total stays as given and only the components are derived. For example,
          // 3725 becomes 1 hour, 2 minutes and 5 seconds.
          timeComponents.TimeHours = GetTimeHours(newTotalSeconds);
          timeComponents.TimeMinutes = GetTimeMinutes(newTotalSeconds);
          timeComponents.TimeSeconds = GetTimeSeconds(newTotalSeconds);
        }

        timeComponents.CanUpdate = true;
      }
    }

    #endregion


    #region TimeHours

    public ushort TimeHours
    {
      get { return (ushort)GetValue(TimeHoursProperty); }
      set { SetValue(TimeHoursProperty, value); }
    }

    public static readonly DependencyProperty TimeHoursProperty = DependencyProperty.Register("TimeHours", typeof(ushort), typeof(TimeComponents), new PropertyMetadata((ushort)0, OnTimeHoursChanged));

    /// <summary>
    /// Combines the new hours with the current minutes and seconds into a candidate total. The
    /// minutes and seconds callbacks below work the same way, each substituting its own new value.
    /// </summary>
    private static void OnTimeHoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var timeComponents = (TimeComponents)d;

      if (timeComponents.CanUpdate)
      {
        timeComponents.CanUpdate = false;

        // The sum is an int and can exceed 65535. For example, 20 hours gives 72000, which then
        // falls into the above-maximum branch, so the total and all three components are replaced
        // by the maximum, including the hours just set.
        var newTotalSeconds = GetTotalSeconds((ushort)e.NewValue, timeComponents.TimeMinutes, timeComponents.TimeSeconds);
        var totalSecondsMin = timeComponents.TotalSecondsMin;
        var totalSecondsMax = timeComponents.TotalSecondsMax;

        if (newTotalSeconds < totalSecondsMin)
        {
          timeComponents.TotalSeconds = totalSecondsMin;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMin);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMin);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMin);
        }
        else if (newTotalSeconds > totalSecondsMax)
        {
          timeComponents.TotalSeconds = totalSecondsMax;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMax);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMax);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMax);
        }
        else
        {
          // This cast runs only when the sum is no greater than TotalSecondsMax, so it fits in a
          // ushort. The components are not normalised in this branch. With 0 hours, 1 minute and
          // 75 seconds, the total becomes 135, but TimeSeconds keeps 75.
          timeComponents.TotalSeconds = (ushort)newTotalSeconds;
        }

        timeComponents.CanUpdate = true;
      }
    }

    #endregion


    #region TimeMinutes

    public ushort TimeMinutes
    {
      get { return (ushort)GetValue(TimeMinutesProperty); }
      set { SetValue(TimeMinutesProperty, value); }
    }

    public static readonly DependencyProperty TimeMinutesProperty = DependencyProperty.Register("TimeMinutes", typeof(ushort), typeof(TimeComponents), new PropertyMetadata((ushort)0, OnTimeMinutesChanged));

    /// <summary>
    /// Same steps as for hours, with the new minutes in the middle position of the sum.
    /// </summary>
    private static void OnTimeMinutesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var timeComponents = (TimeComponents)d;

      if (timeComponents.CanUpdate)
      {
        timeComponents.CanUpdate = false;

        var newTotalSeconds = GetTotalSeconds(timeComponents.TimeHours, (ushort)e.NewValue, timeComponents.TimeSeconds);
        var totalSecondsMin = timeComponents.TotalSecondsMin;
        var totalSecondsMax = timeComponents.TotalSecondsMax;

        if (newTotalSeconds < totalSecondsMin)
        {
          timeComponents.TotalSeconds = totalSecondsMin;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMin);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMin);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMin);
        }
        else if (newTotalSeconds > totalSecondsMax)
        {
          timeComponents.TotalSeconds = totalSecondsMax;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMax);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMax);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMax);
        }
        else
        {
          timeComponents.TotalSeconds = (ushort)newTotalSeconds;
        }

        timeComponents.CanUpdate = true;
      }
    }

    #endregion


    #region TimeSeconds

    public ushort TimeSeconds
    {
      get { return (ushort)GetValue(TimeSecondsProperty); }
      set { SetValue(TimeSecondsProperty, value); }
    }

    public static readonly DependencyProperty TimeSecondsProperty = DependencyProperty.Register("TimeSeconds", typeof(ushort), typeof(TimeComponents), new PropertyMetadata((ushort)0, OnTimeSecondsChanged));

    /// <summary>
    /// Same steps as for hours, with the new seconds as the last term of the sum.
    /// </summary>
    private static void OnTimeSecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var timeComponents = (TimeComponents)d;

      if (timeComponents.CanUpdate)
      {
        timeComponents.CanUpdate = false;

        var newTotalSeconds = GetTotalSeconds(timeComponents.TimeHours, timeComponents.TimeMinutes, (ushort)e.NewValue);
        var totalSecondsMin = timeComponents.TotalSecondsMin;
        var totalSecondsMax = timeComponents.TotalSecondsMax;

        if (newTotalSeconds < totalSecondsMin)
        {
          timeComponents.TotalSeconds = totalSecondsMin;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMin);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMin);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMin);
        }
        else if (newTotalSeconds > totalSecondsMax)
        {
          timeComponents.TotalSeconds = totalSecondsMax;

          timeComponents.TimeHours = GetTimeHours(totalSecondsMax);
          timeComponents.TimeMinutes = GetTimeMinutes(totalSecondsMax);
          timeComponents.TimeSeconds = GetTimeSeconds(totalSecondsMax);
        }
        else
        {
          timeComponents.TotalSeconds = (ushort)newTotalSeconds;
        }

        timeComponents.CanUpdate = true;
      }
    }

    #endregion

    #endregion


    #region Internal Logic

    #region Readonly & Static Fields

    /// <summary>
    /// Registered as a dependency property but kept private, so it is stored per instance. It
    /// defaults to true, which lets the first outside change run its callback.
    /// </summary>
    private static readonly DependencyProperty CanUpdateProperty = DependencyProperty.Register("CanUpdate", typeof(bool), typeof(TimeComponents), new PropertyMetadata(true));

    #endregion

    #region Fields

    /// <summary>
    /// Serves as the re-entrancy guard for every callback. It is false only between the point where
    /// a callback clears it and the point where the same callback sets it again.
    /// </summary>
    private bool CanUpdate
    {
      get { return (bool)GetValue(CanUpdateProperty); }
      set { SetValue(CanUpdateProperty, value); }
    }

    #endregion


    #region Methods

    /// <summary>
    /// Takes the remainder after whole minutes. For example, 3725 % 60 gives 5.
    /// </summary>
    private static ushort GetTimeSeconds(ushort totalSeconds)
    {
      return (ushort)(totalSeconds % 60);
    }

    private static ushort GetTimeMinutes(ushort totalSeconds)
    {
      // Drops the whole hours after dividing into minutes. For example, 3725 / 60 = 62, and 62 %
      // 60 = 2.
      return (ushort)((totalSeconds / 60) % 60);
    }

    private static ushort GetTimeHours(ushort totalSeconds)
    {
      // Uses integer division with no wrap, so at most 18 hours result from a ushort total.
      return (ushort)(totalSeconds / 3600);
    }

    /// <summary>
    /// Returns an int so that a sum above 65535 can be compared against the bounds instead of
    /// wrapping. For example, 1 hour, 2 minutes and 5 seconds give 3725.
    /// </summary>
    private static int GetTotalSeconds(ushort timeHours, ushort timeMinutes, ushort timeSeconds)
    {
      return (timeHours * 3600) + (timeMinutes * 60) + timeSeconds;
    }

    #endregion

    #endregion
  }
}
