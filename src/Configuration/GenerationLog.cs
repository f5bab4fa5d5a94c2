/*
 * Writes messages of all three levels to one list in call order. Warning and Error also count
 * their calls, while Info only records the message.
 */
namespace Configuration;

/// <summary>
/// Collects the messages of one generation run and counts its warnings and errors.
/// </summary>
internal interface IGenerationLog
{
    IReadOnlyList<string> Messages { get; }

    int WarningCount { get; }

    int ErrorCount { get; }

    void Info(string message);

    void Warning(string message);

    void Error(string message);
}

internal sealed class GenerationLog : IGenerationLog
{
    private readonly List<string> messages = new();

    /// <summary>
    /// Returns the live list rather than a copy, so a caller keeping it sees messages logged later.
    /// </summary>
    public IReadOnlyList<string> Messages => this.messages;

    public int WarningCount { get; private set; }

    public int ErrorCount { get; private set; }

    public void Info(string message) => this.messages.Add(message);

    public void Warning(string message)
    {
        this.WarningCount++;
        this.messages.Add(message);
    }

    public void Error(string message)
    {
        this.ErrorCount++;
        this.messages.Add(message);
    }
}
