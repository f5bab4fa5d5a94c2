/*
 * Returns the text between the first and last double quotes, or null when there are fewer than
 * two.
 */
namespace Configuration
{
    internal static class QuotedTextExtractor
    {
        internal static string ExtractQuotedText(string text)
        {
            int firstQuote = text.IndexOf('"');
            if (firstQuote < 0) { return null; }
            int lastQuote = text.LastIndexOf('"');
            // A lone quote gives equal indexes.
            if (lastQuote <= firstQuote) { return null; }
            int start = firstQuote + 1;
            return text.Substring(start, lastQuote - start);
        }
    }
}
