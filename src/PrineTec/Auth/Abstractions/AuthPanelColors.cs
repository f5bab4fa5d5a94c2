using System;
using System.Collections.Generic;
using System.Drawing;

namespace PrineTec.Auth.Abstractions
{
    /// <summary>
    /// Represents a Auth panel colors.
    /// </summary>
    public readonly struct AuthPanelColors : IEquatable<AuthPanelColors>
    {
        /// <summary>
        /// Initializes a new AuthPanelColors with the given background and foreground.
        /// </summary>
        public AuthPanelColors(Color background, Color foreground)
        {
            // The init accessors also let a with-expression replace one colour and keep the other.
            Background = background;
            Foreground = foreground;
        }

        /// <summary>
        /// background.
        /// </summary>
        public Color Background { get; init; }
        /// <summary>
        /// foreground.
        /// </summary>
        public Color Foreground { get; init; }

        /// <summary>
        /// Returns a string representation of this instance.
        /// @return A string that contains AuthPanelColors, Background, Foreground values.
        /// </summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
builder.Append(App.Localization.StringTable.CachedText305());
builder.Append(App.Localization.StringTable.CachedText306());
// PrintMembers always returns true, so a space always precedes the closing brace.
if (PrintMembers(builder))
{
builder.Append(' ');
}

builder.Append('}');

return builder.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append(App.Localization.StringTable.CachedText307());
builder.Append(Background.ToString());
builder.Append(App.Localization.StringTable.CachedText308());
builder.Append(Foreground.ToString());
return true;
        }

        public static bool operator !=(AuthPanelColors left, AuthPanelColors right)
        {
            // Defined through == so both operators always agree.
            return !(left == right);
        }

        public static bool operator ==(AuthPanelColors left, AuthPanelColors right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Returns the hash code.
        /// @return The int value.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines both hashes in order, so swapping background and foreground usually changes
            // the hash; overflow wraps in the default unchecked context.
            return EqualityComparer<Color>.Default.GetHashCode(Background) * -1521134295 + EqualityComparer<Color>.Default.GetHashCode(Foreground);
        }

        /// <summary>
        /// Determines whether this instance equals the specified object.
        /// @param {object?} obj `Object?` The obj.
        /// @return `true` if the operation succeeds; otherwise `false`.
        /// </summary>
        public override bool Equals(object? obj)
        {
            // Null or any other type returns false.
            return obj is AuthPanelColors && Equals((AuthPanelColors)obj);
        }

        /// <summary>
        /// Determines whether this instance equals the specified value.
        /// @param {AuthPanelColors} other `AuthPanelColors` The other.
        /// @return `true` if the operation succeeds; otherwise `false`.
        /// </summary>
        public bool Equals(AuthPanelColors other)
        {
            // Uses the same comparer as GetHashCode, so equal values always hash alike; Color
            // equality also compares how the colour was made, not only ARGB.
            return EqualityComparer<Color>.Default.Equals(Background, other.Background) && EqualityComparer<Color>.Default.Equals(Foreground, other.Foreground);
        }

        /// <summary>
        /// Deconstructs this instance into its background and foreground colors.
        /// @param {Color} background `Color` The background.
        /// @param {Color} foreground `Color` The foreground.
        /// </summary>
        public void Deconstruct(out Color background, out Color foreground)
        {
            // Enables var (background, foreground) = colors.
            background = Background;
            foreground = Foreground;
        }
    }
}
