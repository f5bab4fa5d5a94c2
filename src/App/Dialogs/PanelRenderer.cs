/*
 * Paints a raised card look for dialogs and clips forms to rounded shapes with GDI+. DrawCard
 * layers, in order, a darkened backdrop, a stacked drop shadow, a gradient body, a top gloss, an
 * accent strip, a two-tone bevel and a border, so each layer sits over the earlier ones. Rounded
 * shapes come from CreateRoundedPath. Clipped layers save and restore the Graphics state so their
 * clip does not carry into later drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PrineTec.Auth.Utilities;

namespace App.Dialogs;

internal static class PanelRenderer
{
	public static GraphicsPath CreateRoundedPath(Rectangle bounds, int radius)
	{
		GraphicsPath path = new GraphicsPath();
		// A non-positive radius gives a plain rectangle; otherwise four quarter arcs of a 2·radius
		// square go clockwise from the top-left corner, and CloseFigure joins them with the
		// straight edges.
		if (radius <= 0)
		{
			path.AddRectangle(bounds);
			return path;
		}
		int diameter = radius * 2;
		Rectangle rect = new Rectangle(bounds.Location, new Size(diameter, diameter));
		path.AddArc(rect, 180f, 90f);
		rect.X = bounds.Right - diameter;
		path.AddArc(rect, 270f, 90f);
		rect.Y = bounds.Bottom - diameter;
		path.AddArc(rect, 0f, 90f);
		rect.X = bounds.Left;
		path.AddArc(rect, 90f, 90f);
		path.CloseFigure();
		return path;
	}

	public static void ApplyRoundedRegion(Form form, int radius)
	{
		// Skipped for a non-positive radius or an empty client area, so the current Region stays.
		if (radius <= 0 || form.ClientSize.Width <= 0 || form.ClientSize.Height <= 0)
		{
			return;
		}
		Rectangle bounds = new Rectangle(Point.Empty, form.ClientSize);
		using GraphicsPath path = CreateRoundedPath(bounds, radius);
		form.Region?.Dispose();
		form.Region = new Region(path);
	}

	public static void DrawCard(Graphics graphics, Rectangle bounds, ColorPalette palette, int radius, int margin)
	{
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
		graphics.CompositingQuality = CompositingQuality.HighQuality;
		using (SolidBrush brush = new SolidBrush(Blend(palette.FormBackground, Color.Black, 0.18f)))
		{
			graphics.FillRectangle(brush, bounds);
		}
		Rectangle card = bounds;
		// The card sits margin pixels inside bounds, leaving room for the shadow, then loses one
		// pixel of width and height; e.g. bounds 200×100 with margin 8 gives a 183×83 card at
		// (8,8).
		card.Inflate(-margin, -margin);
		card.Width--;
		card.Height--;
		DrawShadow(graphics, card, radius, margin);
		using GraphicsPath cardPath = CreateRoundedPath(card, radius);
		Color topColor = Blend(palette.PanelBackground, Color.White, 0.24f);
		Color bottomColor = Blend(palette.PanelBackground, Color.Black, 0.32f);
		using (LinearGradientBrush bodyBrush = new LinearGradientBrush(card, topColor, bottomColor, LinearGradientMode.Vertical))
		{
			// The panel color itself sits at 45% of the height, between the lightened top and the
			// darkened bottom.
			bodyBrush.InterpolationColors = new ColorBlend(3)
			{
				Positions = new float[3] { 0f, 0.45f, 1f },
				Colors = new Color[3] { topColor, palette.PanelBackground, bottomColor }
			};
			graphics.FillPath(bodyBrush, cardPath);
		}
		DrawGloss(graphics, card, radius, cardPath);
		// The strip is at least 3 pixels tall; its path is taller by radius so its top corners
		// follow the card's curve, and clipping to cardPath trims it to the outline.
		int accentHeight = Math.Max(3, UiSpacing.Scale(4));
		using (GraphicsPath accentPath = CreateRoundedPath(new Rectangle(card.X, card.Y, card.Width, accentHeight + radius), radius))
		{
			using LinearGradientBrush accentBrush = new LinearGradientBrush(new Rectangle(card.X, card.Y, card.Width, accentHeight), Color.FromArgb(255, palette.Accent), Color.FromArgb(180, palette.Accent), LinearGradientMode.Horizontal);
			GraphicsState state = graphics.Save();
			graphics.SetClip(cardPath);
			graphics.FillPath(accentBrush, accentPath);
			graphics.Restore(state);
		}
		DrawBevel(graphics, card, radius, cardPath, palette);
		using Pen pen = new Pen(Blend(palette.Border, Color.Black, 0.35f), 1.5f);
		graphics.DrawPath(pen, cardPath);
	}

	public static void MakeChildrenTransparent(Control parent)
	{
		foreach (Control control in parent.Controls)
		{
			if (control is TableLayoutPanel || control is Label || control is PictureBox)
			{
				control.BackColor = Color.Transparent;
			}
			if (control.HasChildren)
			{
				MakeChildrenTransparent(control);
			}
		}
	}

	private static void DrawShadow(Graphics graphics, Rectangle bounds, int radius, int depth)
	{
		// Layers run from layerCount down to 1, and higher layers have larger offset, spread and
		// alpha, so smaller layers paint over them and the darkness builds up where they overlap.
		// E.g. depth 8: layer 8 has alpha 107, offset (4,7), spread 4; layer 1 has alpha 23,
		// offset (1,1), spread 0.
		int layerCount = Math.Max(4, depth);
		for (int layer = layerCount; layer >= 1; layer--)
		{
			float strength = (float)layer / layerCount;
			int alpha = (int)(12f + strength * 95f);
			int offsetX = (int)Math.Round(layer * 0.55f);
			int offsetY = (int)Math.Round(layer * 0.85f);
			int spread = layer / 2;
			Rectangle shadow = bounds;
			shadow.Offset(offsetX, offsetY);
			shadow.Inflate(spread, spread);
			using GraphicsPath path = CreateRoundedPath(shadow, radius + spread);
			using SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, 0, 0, 0));
			graphics.FillPath(brush, path);
		}
	}

	private static void DrawGloss(Graphics graphics, Rectangle bounds, int radius, GraphicsPath clipPath)
	{
		Rectangle rect = bounds;
		// The gloss spans half the card but never less than both corner arcs, and fades from
		// translucent white to transparent.
		rect.Height = Math.Max(radius * 2, bounds.Height / 2);
		using GraphicsPath path = CreateRoundedPath(rect, radius);
		using LinearGradientBrush brush = new LinearGradientBrush(rect, Color.FromArgb(90, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), LinearGradientMode.Vertical);
		GraphicsState state = graphics.Save();
		graphics.SetClip(clipPath);
		graphics.FillPath(brush, path);
		graphics.Restore(state);
	}

	private static void DrawBevel(Graphics graphics, Rectangle bounds, int radius, GraphicsPath clipPath, ColorPalette palette)
	{
		Rectangle inner = bounds;
		inner.Inflate(-1, -1);
		using GraphicsPath innerPath = CreateRoundedPath(inner, Math.Max(1, radius - 1));
		GraphicsState state = graphics.Save();
		graphics.SetClip(clipPath);
		// Both pens stroke the same inset path; the upper band and the lower band overlap by two
		// rows at the middle, so the white highlight and the dark edge meet without a gap.
		using (Region upperBand = new Region(new Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height / 2 + 1)))
		{
			graphics.SetClip(upperBand, CombineMode.Intersect);
			using Pen highlightPen = new Pen(Color.FromArgb(200, 255, 255, 255), 2f);
			highlightPen.LineJoin = LineJoin.Round;
			graphics.DrawPath(highlightPen, innerPath);
		}
		graphics.SetClip(clipPath);
		using (Region lowerBand = new Region(new Rectangle(bounds.Left, bounds.Top + bounds.Height / 2 - 1, bounds.Width, bounds.Height / 2 + 2)))
		{
			graphics.SetClip(lowerBand, CombineMode.Intersect);
			Color edgeColor = Blend(palette.Border, Color.Black, 0.65f);
			using Pen edgePen = new Pen(Color.FromArgb(190, edgeColor), 2.5f);
			edgePen.LineJoin = LineJoin.Round;
			graphics.DrawPath(edgePen, innerPath);
		}
		graphics.Restore(state);
		// With the clip restored, a faint outline is shifted down by at least 2 pixels and
		// shortened by the same amount, so its bottom edge stays on the card's bottom.
		Rectangle lower = bounds;
		lower.Y += Math.Max(2, UiSpacing.Scale(2));
		lower.Height -= Math.Max(2, UiSpacing.Scale(2));
		using GraphicsPath lowerPath = CreateRoundedPath(lower, radius);
		using Pen outlinePen = new Pen(Color.FromArgb(70, 0, 0, 0));
		graphics.DrawPath(outlinePen, lowerPath);
	}

	private static Color Blend(Color from, Color to, float amount)
	{
		// The alpha of from is kept; e.g. blending (100,100,100) 25% toward black gives
		// (75,75,75).
		amount = Math.Clamp(amount, 0f, 1f);
		float inverse = 1f - amount;
		return Color.FromArgb(from.A, (int)(from.R * inverse + to.R * amount), (int)(from.G * inverse + to.G * amount), (int)(from.B * inverse + to.B * amount));
	}
}
