// Stand-in for a hidden text table that is not part of this repository: every member is its own name.
namespace Configuration;

internal static class AutosarXmlSchema
{
    public const string ArPackageElementName = nameof(ArPackageElementName);
    public const string ElementsElementName = nameof(ElementsElementName);
    public const string ShortNameElementName = nameof(ShortNameElementName);
}
