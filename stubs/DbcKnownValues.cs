// Stand-in for a hidden text table that is not part of this repository: every member is its own name.
namespace PrivoTro;

internal static class DbcKnownValues
{
    public const string Vector__XXX = nameof(Vector__XXX);
}
