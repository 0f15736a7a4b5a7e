/*
 * Holds plan generation options as mutable properties whose defaults ask for one bed, one bath, a
 * WC, storage, a kitchen and a fuse box, Netherlands as the country, "Any" for each facade choice,
 * ten results and a scale range of 0.98 to 1.05.
 */
namespace TorbeFen.Archicad.Engine;

public sealed class PlanOptionsDto
{
    public double InteriorWallWidth { get; set; }
    /// <summary>
    /// Nullable, so a caller can clear the Netherlands default.
    /// </summary>
    public string? Country { get; set; } = "Netherlands";
    public int Beds { get; set; } = 1;
    public int Baths { get; set; } = 1;
    public bool Wc { get; set; } = true;
    public bool Storage { get; set; } = true;
    public bool Kitchen { get; set; } = true;
    public bool FuseBox { get; set; } = true;
    public bool WalkInCloset { get; set; }
    public string? FacadeLivingRoom { get; set; } = "Any";
    public string? FacadeBedroom { get; set; } = "Any";
    public string? FacadeBathroom { get; set; } = "Any";
    public string? FacadeWC { get; set; } = "Any";
    public string? FacadeStorage { get; set; } = "Any";
    public bool FitBedStudio { get; set; }
    public bool FitBedOne { get; set; }
    public bool FitBedTwo { get; set; }
    public bool FitBedThree { get; set; }
    public bool FitBathOne { get; set; }
    public bool FitBathTwo { get; set; }
    public bool FitBathThree { get; set; }
    public bool FitCountryNetherlands { get; set; }
    public bool FitCountryGermany { get; set; }
    public bool FitCountryUnitedKingdom { get; set; }
    public bool FitCountryOther { get; set; }
    /// <summary>
    /// Doors default to opening inward for circulation, living, bedroom and bathroom, but not for
    /// WC and storage.
    /// </summary>
    public bool DoorOpensInsideCirculation { get; set; } = true;
    public bool DoorOpensInsideLiving { get; set; } = true;
    public bool DoorOpensInsideBedroom { get; set; } = true;
    public bool DoorOpensInsideBathroom { get; set; } = true;
    public bool DoorOpensInsideWc { get; set; }
    public bool DoorOpensInsideStorage { get; set; }
    /// <summary>
    /// All minimum areas and widths default to zero.
    /// </summary>
    public double MinimumLivingArea { get; set; }
    public double MinimumBedroomArea { get; set; }
    public double MinimumBathroomArea { get; set; }
    public double MinimumWcArea { get; set; }
    public double MinimumStorageArea { get; set; }
    public double MinimumLivingWidth { get; set; }
    public double MinimumBedroomWidth { get; set; }
    public double MinimumBathroomWidth { get; set; }
    public double MinimumWcWidth { get; set; }
    public double MinimumStorageWidth { get; set; }
    public bool OverrideDoorDirections { get; set; }
    public bool MaximizeDoubleBeds { get; set; }
    public int ResultCount { get; set; } = 10;
    /// <summary>
    /// The two scale bounds default to a narrow band around 1, from 0.98 up to 1.05.
    /// </summary>
    public double MinimumScale { get; set; } = 0.98;
    public double MaximumScale { get; set; } = 1.05;
}
