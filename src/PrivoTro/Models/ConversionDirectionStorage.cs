/*
 * Maps ConversionDirection values to and from the stored strings "dbc_to_arxml" and "arxml_to_dbc"
 * through one shared codec, which is also given a legacy parser for older spellings.
 */
using System;

namespace PrivoTro.Models;

public static class ConversionDirectionStorage {
    public const string DbcToArxml = "dbc_to_arxml";
    public const string ArxmlToDbc = "arxml_to_dbc";

    public static readonly PrivoTro.Custom.CustomCodec<ConversionDirection> Codec = PrivoTro.Custom.CustomCodec<ConversionDirection>
        .Create(ConversionDirection.DbcToArxml)
        .With(DbcToArxml, ConversionDirection.DbcToArxml)
        .With(ArxmlToDbc, ConversionDirection.ArxmlToDbc)
        .With(new Func<string, object?>(ParseLegacy))
        .Build();

    public static string ToStored(ConversionDirection direction) => Codec.Encode(direction);

    public static ConversionDirection FromStored(string stored) => Codec.Decode(stored);

    private static object? ParseLegacy(string r) {
        // Enum names match ignoring case first, so "arxmltodbc" parses directly.
        if (Enum.TryParse<ConversionDirection>(r, true, out var p)) return p;
        // Replace is case-sensitive and runs before lowercasing, so "DbcToArxmlToTool" becomes
        // "dbctoarxml" and maps to DbcToArxml, while any unmatched text yields null.
        return r.Replace("ToTool", string.Empty).ToLowerInvariant() switch {
            "dbctoarxml" => ConversionDirection.DbcToArxml,
            "arxmltodbc" => ConversionDirection.ArxmlToDbc,
            _ => null,
        };
    }
}
