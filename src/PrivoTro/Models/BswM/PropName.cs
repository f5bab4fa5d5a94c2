namespace PrivoTro.Models.BswM;

/// <summary>
/// The names of the BswM properties that the BswM page's grid columns bind to.
/// </summary>
public static class PropName
{
    public const string Name = nameof(BswMRule.Name);

    public const string Actions = nameof(BswMActionList.Actions);
}
