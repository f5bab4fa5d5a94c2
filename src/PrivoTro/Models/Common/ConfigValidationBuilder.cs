/*
 * Collects validation findings in the order they are added, each tagged Error, Warning or Hint
 * with a code and a message. Build hands the list to a ConfigValidation. Every Add method returns
 * the builder itself so calls can be chained.
 */
namespace PrivoTro.Models.Common;

public sealed class ConfigValidationBuilder
{
    private readonly List<ConfigValidationFinding> _findings = new();

    public ConfigValidationBuilder AddError(string code, string message)
    {
        _findings.Add(new ConfigValidationFinding(ConfigValidationSeverity.Error, code, message));
        return this;
    }

    public ConfigValidationBuilder AddWarning(string code, string message)
    {
        _findings.Add(new ConfigValidationFinding(ConfigValidationSeverity.Warning, code, message));
        return this;
    }

    public ConfigValidationBuilder AddHint(string code, string message)
    {
        _findings.Add(new ConfigValidationFinding(ConfigValidationSeverity.Hint, code, message));
        return this;
    }

    /// <summary>
    /// Build passes the builder's own list, so calling Build again after more Add calls hands over
    /// that same list with the later findings added.
    /// </summary>
    public ConfigValidation Build() => new(_findings);
}
