/*
 * Checks an NM configuration and returns its findings, reporting every problem as an error through
 * one builder, so a single pass lists all of them in channel order instead of stopping at the
 * first.
 */
using PrivoTro.Models.Common;

namespace PrivoTro.Models.Nm;

/// <summary>
/// Errors are an empty channel list, an unnamed channel, two channels with the same identifier or
/// the same id, and a message timeout that is not positive.
/// </summary>
public sealed class NmConfigValidator
{
    public ConfigValidation Validate(NmConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        ConfigValidationBuilder builder = new();

        if (config.Channels.Count == 0)
        {
            builder.AddError("Nm_Channels", "At least one NM channel is required.");
        }

        HashSet<string> identifiers = new(StringComparer.Ordinal);
        HashSet<int> ids = [];
        foreach (NmChannel channel in config.Channels)
        {
            string display = string.IsNullOrWhiteSpace(channel.Name) ? "<unnamed>" : channel.Name.Trim();
            // Blank names are reported once and never added to the identifier set, so two unnamed
            // channels do not also clash; named channels are compared by their identifier form.
            if (string.IsNullOrWhiteSpace(channel.Name))
            {
                builder.AddError("Nm_ChannelName", "An NM channel has no name.");
            }
            else if (!identifiers.Add(ConfigNaming.ToIdentifierName(channel.Name)))
            {
                builder.AddError("Nm_ChannelName", $"NM channel '{display}' has the same identifier as another channel.");
            }

            // Ids are checked for every channel, named or not; of two channels with id 0, only the
            // second gets the error.
            if (!ids.Add(channel.Id))
            {
                builder.AddError("Nm_ChannelId", $"NM channel '{display}' uses id {channel.Id}, which another channel already uses.");
            }
        }

        if (config.MessageTimeoutMs <= 0)
        {
            builder.AddError("Nm_MessageTimeout", "The NM message timeout must be positive.");
        }

        return builder.Build();
    }
}
