/*
 * Pairs a LinNetwork with a read-only list of warning strings, compared by value as a record.
 */
using System.Collections.Generic;
using PrivoTro.Models.Lin;

namespace Configuration;

internal sealed record NetworkReadResult(LinNetwork Network, IReadOnlyList<string> Warnings);
