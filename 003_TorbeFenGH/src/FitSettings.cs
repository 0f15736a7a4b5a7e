/*
 * Holds the fit parameters, with defaults for a parameterless build; the second constructor
 * overrides every value at once.
 */
namespace TorbeFenGH
{
  class FitSettings
  {
    internal int WallWidthInterior { get; set; } = 100;

    internal int WallWidthExterior { get; set; } = 200;

    internal double DownScaling { get; set; } = 0.98;

    internal double UpScaling { get; set; } = 1.05;

    /// <summary>
    /// Has no initializer, so it defaults to 0.
    /// </summary>
    internal double ThresholdScore { get; set; }

    internal int AmountOptions { get; set; } = 3;

    /// <summary>
    /// Stored as the integer value of a Rhino.UnitSystem member, with meters as the default.
    /// </summary>
    internal int UnitSystem { get; set; } = (int)Rhino.UnitSystem.Meters;

    public FitSettings()
    {
    }

    public FitSettings(int wallWidthInterior, int wallWidthExterior, double downScaling, double upScaling, double thresholdScore, int amountOptions, int unitSystem)
    {
      WallWidthInterior = wallWidthInterior;
      WallWidthExterior = wallWidthExterior;
      DownScaling = downScaling;
      UpScaling = upScaling;
      ThresholdScore = thresholdScore;
      AmountOptions = amountOptions;
      UnitSystem = unitSystem;
    }
  }
}
