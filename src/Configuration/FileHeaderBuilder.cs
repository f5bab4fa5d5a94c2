/*
 * Builds the text header placed at the top of generated source files and picks a comment-style
 * label for a file from its name. FileHeaderInjector passes the result of GetCommentStyle into
 * BuildHeader and prepends the finished header to any file it finds without one.
 */
using System.Text;
using App.Localization;

namespace Configuration
{
    internal static class FileHeaderBuilder
    {
        private const string ApplicationName = "SemSAR Studio — CAN / CAN FD Signal Access C Framework";

        /// <summary>
        /// The header has one line per AppendLine and ends with a blank line, which separates it
        /// from the content appended after it. The file name is inserted as given; only the comment
        /// style is escaped.
        /// </summary>
        public static string BuildHeader(string fileName, string commentStyle)
        {
            StringBuilder builder = new();
            builder.AppendLine(StringTable.HeaderLine1());
            // FileHeaderInjector finds an existing header by this exact tag text. If the spacing
            // here changes without a matching change to its FileTag, every file looks header-less
            // and gets a second header.
            builder.AppendLine($" * @file    {fileName}");
            builder.AppendLine($"{StringTable.HeaderCommentLabel()}{EscapeComment(commentStyle)}");
            builder.AppendLine(StringTable.HeaderLine2());
            builder.AppendLine(StringTable.HeaderLine3());
            builder.AppendLine(StringTable.HeaderLine4());
            builder.AppendLine(StringTable.HeaderLine5());
            builder.AppendLine(StringTable.HeaderLine6());
            builder.AppendLine(StringTable.HeaderLine7());
            builder.AppendLine();
            return builder.ToString();
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: four suffixes, then two exact
        /// whole-name matches, then three more suffixes, all case-insensitive. DefaultCommentStyle
        /// is the fallback. A later suffix that itself ends with an earlier one can never be
        /// chosen, and a null name throws NullReferenceException.
        /// </summary>
        public static string GetCommentStyle(string fileName)
        {
            if (fileName.EndsWith(StringTable.StyleExtension1(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle1();
            }

            if (fileName.EndsWith(StringTable.StyleExtension2(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle2();
            }

            if (fileName.EndsWith(StringTable.StyleExtension3(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle3();
            }

            if (fileName.EndsWith(StringTable.StyleExtension4(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle4();
            }

            if (fileName.Equals(StringTable.StyleFileName1(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle5();
            }

            if (fileName.Equals(StringTable.StyleFileName2(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle6();
            }

            if (fileName.EndsWith(StringTable.SourceExtension1(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle7();
            }

            if (fileName.EndsWith(StringTable.SourceExtension2(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle8();
            }

            if (fileName.EndsWith(StringTable.SourceExtension3(), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.CommentStyle9();
            }

            return StringTable.DefaultCommentStyle();
        }

        private static string EscapeComment(string value)
        {
            // A null value becomes empty, and every occurrence of the CommentTerminator text is
            // replaced by its escaped form before the value goes into the header.
            return (value ?? string.Empty).Replace(StringTable.CommentTerminator(), StringTable.EscapedCommentTerminator());
        }
    }
}
