/*
 * Expands a template in three fixed passes: conditional blocks are resolved, then {{name}}
 * placeholders are replaced, then runs of empty lines are shortened. Each pass matches only a
 * block whose body holds no further {{#if, so nested blocks unwrap from the inside out.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Configuration;

/// <summary>
/// Renders text from templates that use {{variable}} placeholders and
/// {{#if cond}}...{{/if}} blocks.
/// </summary>
internal sealed partial class TemplateRenderer
{
    public string Render(
        string template,
        IReadOnlyDictionary<string, string> variables,
        IReadOnlyDictionary<string, bool> conditions)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentNullException.ThrowIfNull(variables);
        ArgumentNullException.ThrowIfNull(conditions);

        // Blocks are resolved before substitution, so text that a variable inserts is never read
        // as block syntax.
        var result = ProcessIfBlocks(template, conditions);
        result      = SubstituteVariables(result, variables);
        result      = CollapseBlankLines(result);
        return result;
    }

    // ── Private helpers ──────────────────────────────────────────────────────

    private static string ProcessIfBlocks(string text, IReadOnlyDictionary<string, bool> conditions)
    {
        var rx = IfBlockRx();
        // Each pass rewrites one block and rescans from the start; after 1,000 passes any
        // remaining blocks stay in the output as written.
        for (int pass = 0; pass < 1_000; pass++)
        {
            var m = rx.Match(text);
            if (!m.Success) break;

            bool negated  = m.Groups[1].Value == "!";
            string key    = m.Groups[2].Value;
            string body   = m.Groups[3].Value;

            // A key missing from conditions reads as false, so "{{#if !debug}}x{{/if}}" with no
            // debug entry keeps "x".
            conditions.TryGetValue(key, out bool conditionValue);
            bool include  = negated ? !conditionValue : conditionValue;

            string replacement = include ? body : string.Empty;
            text = string.Concat(
                text.Substring(0, m.Index),
                replacement,
                text.Substring(m.Index + m.Length));
        }
        return text;
    }

    /// <summary>
    /// A placeholder whose name has no entry is left as its literal {{name}} text.
    /// </summary>
    private static string SubstituteVariables(string text, IReadOnlyDictionary<string, string> variables)
        => VarRx().Replace(text, m =>
               variables.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);

    /// <summary>
    /// A run of three or more newlines becomes exactly two.
    /// </summary>
    private static string CollapseBlankLines(string text)
        => BlankLinesRx().Replace(text, "\n\n");

    // ── Cached Regex instances ───────────────────────────────────────────────

    private static readonly Regex IfBlockRxInstance = new(@"\{\{#if\s+(!?)\s*(\w+)\s*\}\}((?:(?!\{\{#if).)*?)\{\{/if\}\}", RegexOptions.Singleline);

    private static Regex IfBlockRx() => IfBlockRxInstance;

    private static readonly Regex VarRxInstance = new(@"\{\{(\w+)\}\}");

    private static Regex VarRx() => VarRxInstance;

    private static readonly Regex BlankLinesRxInstance = new(@"\n{3,}");
    private static Regex BlankLinesRx() => BlankLinesRxInstance;
}
