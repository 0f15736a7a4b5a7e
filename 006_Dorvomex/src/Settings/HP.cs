/*
 * Global settings: absolute file locations for the library and test data, fit and scaling limits,
 * an output flag and JSON export scale factors. The locations are const strings written out in
 * full, so moving the data means editing each one. modelDirectory, closetContents and the scale
 * factors are static fields that stay mutable at run time.
 */
namespace Dorvomex.Settings;

public static class HP
{
    public const string repositoryFolder =
       @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/";

    public const string libraryFolder =
       @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/";

    public const string locationLibrary =
         @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/library.json";

    public const string locationLibraryEnriched =
         @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/decrypted.json";

    /// <summary>
    /// Bare file name; locationLibraryEncrypted ends in the same name inside the library folder.
    /// </summary>
    public const string libraryName = "doNotRemove.txt";
    
    public const string locationLibraryEncrypted =
         @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/doNotRemove.txt";

    /// <summary>
    /// Same path as locationLibraryEnriched, so both names refer to one file.
    /// </summary>
    public const string locationLibraryDecrypted =
         @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/decrypted.json";

    public const string locationPlansRaw =
         @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/library_raw.json";

    public const string locationTestFurnished =
         @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/library_furnished.json";

    public const string locationTestFurnishedOnlyFit =
        @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/library_test_furnished_only_fit.json";
    public const string locationTestMinimal =
        @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/library_test_minimal.json";
    
    public const string locationTestMinimalBetter =
        @"C:/Users/exampleuser/My Drive/Project/Algorithm/machine_learning_algorithms/Dorvomex/Rhino/GH_encryption_library/library_test_minimal_better_parsing.json";

    /// <summary>
    /// Not initialised here, so it stays null until assigned.
    /// </summary>
    public static string modelDirectory;


    public const int RevitMinHeightNextLevel = 2100;
    public const int AmountPlansFit = 10;
    public const long snapScalingUnit = 50;
    public const int defaultTextSize = 100;
    /// <summary>
    /// Together with maximalScalingFit it brackets 1, from 2% below to 5% above.
    /// </summary>
    public const double minimalScalingFit = 0.98;
    public const double maximalScalingFit = 1.05;

    /// <summary>
    /// Starts true and, as a static field, can be switched at run time for every user of this
    /// class.
    /// </summary>
    public static bool closetContents = true;
    
    #region JSON Export

    public static double ScaleFactor1 = 0.204066930620031;
    public static double ScaleFactor2 = 0.373456258686938;
    public static double ScaleFactor3 = 0.272251727093128;
    public static double ScaleFactor4 = 0.336419687856184;
    public static double ScaleFactor5 = 0.672442105725613;
    public static double ScaleFactor6 = 0.975457407150165;
    public static double ScaleFactor7 = 0.975031530286666;


    #endregion
}
