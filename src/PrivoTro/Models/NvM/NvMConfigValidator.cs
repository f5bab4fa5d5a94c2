using PrivoTro.Models.Common;

namespace PrivoTro.Models.NvM;

/// <summary>
/// Errors are an unnamed block, two blocks that map to the same block identifier, and a default
/// value that is not a list of bytes.
/// </summary>
public sealed class NvMConfigValidator
{
    public ConfigValidation Validate(NvMConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        ConfigValidationBuilder builder = new();

        // The generator names each block by its C identifier, so names are compared as identifiers:
        // "Dem" and "dem" clash.
        HashSet<string> identifiers = new(StringComparer.Ordinal);
        foreach (NvMBlock block in config.Blocks)
        {
            if (string.IsNullOrWhiteSpace(block.Name))
            {
                builder.AddError("NvM_BlockName", "An NvM block has no name.");
                continue;
            }

            string display = block.Name.Trim();
            if (!identifiers.Add(ConfigNaming.ToIdentifierName(block.Name)))
            {
                builder.AddError("NvM_BlockName", $"NvM block '{display}' has the same identifier as another block.");
            }

            NvMDefaultValue.NormalizeForHeader(block.DefaultValue, out string? error);
            if (error is not null)
            {
                builder.AddError("NvM_DefaultValue", $"NvM block '{display}': {error}");
            }
        }

        return builder.Build();
    }
}
