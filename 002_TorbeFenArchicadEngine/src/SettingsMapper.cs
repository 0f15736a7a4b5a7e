/*
 * Turns plan options and the caller's email and licence type into a settings object, then installs
 * it as the shared current settings, replacing any earlier one. Numeric options are clamped to
 * fixed ranges and facade choices are parsed leniently. Wall widths are set only when positive;
 * otherwise the settings object keeps its own value.
 */
using System;
using Dorvomex.PlanFiltering;
using Dorvomex.Settings;

namespace TorbeFen.Archicad.Engine;

public static class SettingsMapper
{
    public static void Apply(PlanOptionsDto options, string email, int licenseType, int exteriorWallWidth)
    {
        // Each value is clamped on its own, so a MinimumScale of 2.0 becomes 1.5 and a ResultCount
        // of 0 becomes 1. Revit is always false, and MaximizeDoubleBeds becomes 0 only for false
        // and 1 for anything else.
        var settings = new CustomSettings
        {
            Revit = false,
            MinimalScalingFit = Math.Clamp(options.MinimumScale, 0.5, 1.5),
            MaximalScalingFit = Math.Clamp(options.MaximumScale, 0.5, 1.5),
            AmountPlansFit = Math.Clamp(options.ResultCount, 1, 30),
            MinimalAreaLivingRoom = Math.Clamp(options.MinimumLivingArea, 0, 100),
            MinimalAreaBedroom = Math.Clamp(options.MinimumBedroomArea, 0, 20),
            MinimalAreaBathroom = Math.Clamp(options.MinimumBathroomArea, 0, 20),
            MinimalAreaWC = Math.Clamp(options.MinimumWcArea, 0, 10),
            MinimalAreaStorage = Math.Clamp(options.MinimumStorageArea, 0, 10),
            MinimalDimensionLivingRoom = Math.Clamp(options.MinimumLivingWidth, 0, 10),
            MinimalDimensionBedroom = Math.Clamp(options.MinimumBedroomWidth, 0, 10),
            MinimalDimensionBathroom = Math.Clamp(options.MinimumBathroomWidth, 0, 10),
            MinimalDimensionWC = Math.Clamp(options.MinimumWcWidth, 0, 10),
            MinimalDimensionStorage = Math.Clamp(options.MinimumStorageWidth, 0, 10),
            FacadeLivingRoom = ParseFacadeRequirement(options.FacadeLivingRoom),
            FacadeBedroom = ParseFacadeRequirement(options.FacadeBedroom),
            FacadeBathroom = ParseFacadeRequirement(options.FacadeBathroom),
            FacadeWC = ParseFacadeRequirement(options.FacadeWC),
            FacadeStorage = ParseFacadeRequirement(options.FacadeStorage),
            SelectedBedStudio = options.FitBedStudio,
            SelectedBedOne = options.FitBedOne,
            SelectedBedTwo = options.FitBedTwo,
            SelectedBedThree = options.FitBedThree,
            SelectedBathOne = options.FitBathOne,
            SelectedBathTwo = options.FitBathTwo,
            SelectedBathThree = options.FitBathThree,
            SelectedCountryNL = options.FitCountryNetherlands,
            SelectedCountryDE = options.FitCountryGermany,
            SelectedCountryUK = options.FitCountryUnitedKingdom,
            SelectedCountryOther = options.FitCountryOther,
            OverrideDoorDirectionsFit = options.OverrideDoorDirections,
            DoorOpensInsideCirculation = options.DoorOpensInsideCirculation,
            DoorOpensInsideLiving = options.DoorOpensInsideLiving,
            DoorOpensInsideBed = options.DoorOpensInsideBedroom,
            DoorOpensInsideBath = options.DoorOpensInsideBathroom,
            DoorOpensInsideToilet = options.DoorOpensInsideWc,
            DoorOpensInsideStorage = options.DoorOpensInsideStorage,
            MaximizeDoubleBeds = options.MaximizeDoubleBeds == false ? 0 : 1,
            EmailAddress = email,
            LicenseType = licenseType
        };

        // The two scales are clamped separately, so they can arrive reversed. For example, a
        // minimum of 1.4 and a maximum of 0.6 are swapped to give the range 0.6 to 1.4 rather than
        // an empty range.
        if (settings.MinimalScalingFit > settings.MaximalScalingFit)
        {
            (settings.MinimalScalingFit, settings.MaximalScalingFit) = (settings.MaximalScalingFit, settings.MinimalScalingFit);
        }
        // The interior width arrives in metres and is converted to geometry units, rounded, and
        // kept between 10 and 500. A zero or negative value leaves the setting untouched.
        if (options.InteriorWallWidth > 0)
        {
            settings.SelectedWallWidthInterior = Math.Clamp(
                (int)Math.Round(options.InteriorWallWidth * Geometry.GeometryUnits.PerMetre),
                10,
                500);
        }
        // The exterior width is assigned exactly as given, with no unit conversion and no
        // clamping.
        if (exteriorWallWidth > 0)
        {
            settings.SelectedWallWidthExterior = exteriorWallWidth;
        }

        // The settings are published only after the scale swap and wall widths are done, so
        // readers of the presenter see the finished object.
        CustomSettingsPresenter.CustomSettings = settings;
    }

    /// <summary>
    /// Unknown text and numeric strings outside the enum, such as "99", fall back to Any instead
    /// of failing.
    /// </summary>
    private static FacadeRequirement ParseFacadeRequirement(string value)
        => Enum.TryParse<FacadeRequirement>(value, ignoreCase: true, out var result) && Enum.IsDefined(result)
            ? result
            : FacadeRequirement.Any;
}
