using System.ComponentModel;

namespace Dorvomex.PlanLibrary.Meta
{
    /// <summary>
    /// Represents the countries included in this library.
    /// Source of Country Codes: https://www.worldometers.info/geography/alphabetical-list-of-countries/
    /// </summary>
    public enum Country
    {
        /// <summary>
        /// United Arab Emirates
        /// </summary>
        AE,
        /// <summary>
        /// Austria
        /// </summary>
        AT,
        /// <summary>
        /// Australia
        /// </summary>
        AU,
        /// <summary>
        /// Belgium
        /// </summary>
        BE,
        /// <summary>
        /// Bulgaria
        /// </summary>
        BG,
        /// <summary>
        /// Brazil
        /// </summary>
        BR,
        /// <summary>
        /// Canada
        /// </summary>
        CA,
        /// <summary>
        /// Switzerland
        /// </summary>
        CH,
        /// <summary>
        /// China
        /// </summary>
        CN,
        /// <summary>
        /// Czech Republic
        /// </summary>
        CZ,
        /// <summary>
        /// Germany
        /// </summary>
        DE,
        /// <summary>
        /// Denmark
        /// </summary>
        DK,
        /// <summary>
        /// Spain
        /// </summary>
        ES,
        /// <summary>
        /// France
        /// </summary>
        FR,
        /// <summary>
        /// Hong Kong
        /// </summary>
        HK,
        /// <summary>
        /// United Kingdom
        /// </summary>
        UK,

        /// <summary>
        /// United Kingdom
        /// </summary>
        GB,
        /// <summary>
        /// Italy
        /// </summary>
        IT,
        /// <summary>
        /// Luxembourg
        /// </summary>
        LU,
        /// <summary>
        /// Netherlands
        /// </summary>
        NL,
        /// <summary>
        /// Norway
        /// </summary>
        NO,
        /// <summary>
        /// Poland
        /// </summary>
        PL,
        /// <summary>
        /// Sweden
        /// </summary>
        SE,
        /// <summary>
        /// Singapure
        /// </summary>
        SG,
        /// <summary>
        /// Slovenia
        /// </summary>
        SI,
        /// <summary>
        /// United States
        /// </summary>
        US,
        /// <summary>
        /// Any country part of this libary.
        /// </summary>
        ALL,
        /// <summary>
        /// Identifies all strings that dont match Country enum
        /// </summary>
        [Description("Unknown")]
        Other,
        /// <summary>
        /// Puerto Rico (not part of official corpus)
        /// </summary>
        PR,
        /// <summary>
        /// Malta (program prediction only; added last so stored values keep their numbers)
        /// </summary>
        MT,
        /// <summary>
        /// Romania (program prediction only; added last so stored values keep their numbers)
        /// </summary>
        RO,
        /// <summary>
        /// Portugal (country choice of the plan window; added last so stored values keep their numbers)
        /// </summary>
        PT,
        /// <summary>
        /// Kenya (program prediction only; added last so stored values keep their numbers)
        /// </summary>
        KE,
        /// <summary>
        /// Uganda (program prediction only; added last so stored values keep their numbers)
        /// </summary>
        UG,
    }
}
