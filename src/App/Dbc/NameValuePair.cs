namespace App.Dbc;

/// <summary>A parameter name together with its value.</summary>
public sealed class NameValuePair
{
    /// <summary>Initializes an empty NameValuePair.</summary>
    public NameValuePair()
    {
    }

    /// <summary>Initializes a NameValuePair.</summary>
    /// <param name="parameterName">Parameter name.</param>
    /// <param name="value">Parameter value.</param>
    public NameValuePair(string parameterName, string value)
    {
        // Both values are stored as given, with no null check, so the non-null property defaults
        // hold only for the parameterless constructor.
        ParameterName = parameterName;
        Value = value;
    }

    /// <summary>Parameter name.</summary>
    public string ParameterName { get; set; } = string.Empty;

    /// <summary>Parameter value.</summary>
    public string Value { get; set; } = string.Empty;
}
