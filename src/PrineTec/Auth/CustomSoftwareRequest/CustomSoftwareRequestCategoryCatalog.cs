/*
 * Holds the fixed two-level category list for the custom software request form and answers which
 * subcategories belong to a main category. Lookups are ordinal and case-sensitive.
 * IsValidSubcategory trims both inputs first, while GetSubcategoryOptions uses its argument as
 * given.
 */
namespace PrineTec.Auth.CustomSoftwareRequest;

/// <summary>
/// Main categories and subcategories for the custom software request form.
/// The last entry in each category is always "Other".
/// </summary>
public static class CustomSoftwareRequestCategoryCatalog
{
    /// <summary>
    /// With the ordinal comparer, "2d layout" does not match the "2D Layout" key.
    /// </summary>
    private static readonly Dictionary<string, string[]> Catalog = new(StringComparer.Ordinal)
    {
        ["Reporting / Documents"] =
        [
            "Submittal Package",
            "Close-Out Document Package",
            "Special Inspection Report",
            "Material / Equipment Procurement List",
            "Progress Report",
            "Other"
        ],
        ["Quantity Take Off"] =
        [
            "Ductwork Excel from PDF",
            "Sheet Metal Components",
            "Round Duct",
            "Flat Oval Duct Included Branch Takeoff",
            "Rectangular Duct Flanges",
            "Rectangular Duct Reinforcement",
            "Other"
        ],
        ["2D Layout"] =
        [
            "Duct Run Layout",
            "Pipe / Cable Tray Layout",
            "Low Voltage Layout",
            "Other"
        ],
        ["3D Modeling"] =
        [
            "Round Duct Layout",
            "Rectangular Duct Layout",
            "Flat Oval Duct Layout",
            "Flat Oval Duct Layout - Taper",
            "Transition Fitting Generation",
            "Pipe / Cable Tray Coil",
            "Other"
        ],
        ["Field Measurement"] =
        [
            "Sheet Metal Workshop Fabrication",
            "Site Installation File Production",
            "Final As-Built Production",
            "Other"
        ]
    };

    /// <summary>Order of rows in the Category column (first to last).</summary>
    public static IReadOnlyList<string> MainCategories { get; } = [.. Catalog.Keys];

    /// <summary>Subcategories for a main category, or empty if unknown.</summary>
    public static IReadOnlyList<string> GetSubcategoryOptions(string mainCategory)
    {
        // The argument is not trimmed here, so " 3D Modeling" returns the empty list even though
        // IsValidSubcategory would accept it.
        return Catalog.TryGetValue(mainCategory, out var list)
            ? list
            : Array.Empty<string>();
    }

    public static bool IsValidSubcategory(string mainCategory, string subcategory)
    {
        // Both values are trimmed before the lookup, so (" 2D Layout ", "Other ") becomes ("2D
        // Layout", "Other") and returns true.
        mainCategory = mainCategory.Trim();
        subcategory = subcategory.Trim();
        // Fails when the main category is unknown, or when the subcategory is not listed under
        // that exact category. "Round Duct" is valid under "Quantity Take Off" but not under "3D
        // Modeling", which only has "Round Duct Layout".
        return Catalog.TryGetValue(mainCategory, out var list) &&
               list.Contains(subcategory, StringComparer.Ordinal);
    }
}
