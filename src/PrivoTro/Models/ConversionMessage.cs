namespace PrivoTro.Models;

public enum ConversionMessageLevel
{
    Message,
    Information,
    Warning,
    Error,
}

/// <summary>
/// One note from loading, checking or converting a network database.
/// </summary>
public sealed class ConversionMessage(ConversionMessageLevel level, string text)
{
    public ConversionMessageLevel Level { get; } = level;

    public string Text { get; } = text;

    public override string ToString() => $"[{Level}] {Text}";
}
