using System.Drawing;
using System.Windows.Forms;

namespace PrineTec.Auth.Utilities;

/// <summary>
/// Lengths for paddings, margins, and table insets, scaled by the active font.
/// Call <see cref="UseScaleFont" /> when the form applies its runtime font before measuring or laying out controls.
/// </summary>
public static class UiSpacing
{
    private static readonly Font BaselineFont = new("", 9.75F, FontStyle.Regular, GraphicsUnit.Point);

    private static readonly int BaselineFontHeight = TextRenderer.MeasureText("Mg", BaselineFont).Height;

    /// <summary>
    /// When no font has been supplied, the baseline font is used and the scale factor is 1.
    /// </summary>
    private static Font? _scaleFont;

    public static void UseScaleFont(Font scaleFont) => _scaleFont = scaleFont;

    private static float ScaleFactor
    {
        get
        {
            var font = _scaleFont ?? BaselineFont;
            // Scale is the active font height over the baseline height, never below 0.75. A font
            // twice the baseline height gives 2, so Scale(6) returns 12.
            return Math.Max(0.75F, font.Height / (float)BaselineFontHeight);
        }
    }

    public static int Scale(int value)
    {
        // Zero and negative lengths collapse to 0 instead of scaling.
        if (value <= 0)
        {
            return 0;
        }

        // Any positive length stays at least 1 pixel after rounding, so small insets never vanish.
        return Math.Max(1, (int)Math.Round(value * ScaleFactor));
    }

    public static Point Scale(int width, int height) => new(Scale(width), Scale(height));

    public static Point Square(int size) => Scale(size, size);

    public static Padding Scale(int left, int top, int right, int bottom) =>
        new(Scale(left), Scale(top), Scale(right), Scale(bottom));

    public static Padding Pad(int horizontal, int vertical) => Scale(horizontal, vertical, horizontal, vertical);

    /// <summary>
    /// A non-positive padding gives Padding.Empty rather than a zero-filled padding.
    /// </summary>
    public static Padding Pad(int padding) => padding > 0 ? new Padding(Scale(padding)) : Padding.Empty;
}
