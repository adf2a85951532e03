namespace CommonLib.Comms
{
  /// <summary>
  /// The fix quality given by the GGA fix value (see GPS.GetFixQuality).
  /// </summary>
  public enum FixQuality
  {
    /// <summary>
    /// Unknown comes first, so each later member is one above its GGA number. Map GGA values with
    /// GetFixQuality rather than a cast.
    /// </summary>
    Unknown,
    NoFix,
    GpsFix,
    DifferentialGpsFix,
    PulsePerSecond,
    FixedRealTimeKinematic,
    FloatRealTimeKinematic,
    Estimated,
    ManualInput,
    Simulated
  }
}
