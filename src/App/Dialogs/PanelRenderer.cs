using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PrineTec.Auth.Utilities;

namespace App.Dialogs;

internal static class PanelRenderer
{
	/// <summary>
	/// Radius zero or below gives a plain rectangle. Arcs go clockwise from top-left; a radius over
	/// half the width or height makes corner arcs overlap.
	/// </summary>
	public static GraphicsPath CreateRoundedPath(Rectangle bounds, int radius)
	{
		GraphicsPath graphicsPath = new GraphicsPath();
		if (radius <= 0)
		{
			graphicsPath.AddRectangle(bounds);
			return graphicsPath;
		}
		int num = radius * 2;
		Rectangle rect = new Rectangle(bounds.Location, new Size(num, num));
		graphicsPath.AddArc(rect, 180f, 90f);
		rect.X = bounds.Right - num;
		graphicsPath.AddArc(rect, 270f, 90f);
		rect.Y = bounds.Bottom - num;
		graphicsPath.AddArc(rect, 0f, 90f);
		rect.X = bounds.Left;
		graphicsPath.AddArc(rect, 90f, 90f);
		graphicsPath.CloseFigure();
		return graphicsPath;
	}

	public static void ApplyRoundedRegion(Form form, int radius)
	{
		// Skipped for a zero-size client area, where a region would be empty and hide the form.
		if (radius <= 0 || form.ClientSize.Width <= 0 || form.ClientSize.Height <= 0)
		{
			return;
		}
		Rectangle bounds = new Rectangle(Point.Empty, form.ClientSize);
		using GraphicsPath graphicsPath = CreateRoundedPath(bounds, radius);
		// The old region is disposed before it is replaced, so regions do not pile up on repeated
		// resizes.
		form.Region?.Dispose();
		form.Region = new Region(graphicsPath);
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
		card.Inflate(-margin, -margin);
		// Shrunk by one pixel so the right and bottom outline strokes land inside bounds.
		card.Width--;
		card.Height--;
		// Shadow is drawn first so the card body paints over its inner part.
		DrawShadow(graphics, card, radius, margin);
		using GraphicsPath graphicsPath = CreateRoundedPath(card, radius);
		Color color = Blend(palette.PanelBackground, Color.White, 0.24f);
		Color panelBackground = palette.PanelBackground;
		Color color2 = Blend(palette.PanelBackground, Color.Black, 0.32f);
		using (LinearGradientBrush linearGradientBrush = new LinearGradientBrush(card, color, color2, LinearGradientMode.Vertical))
		{
			// Light top, plain panel colour at 45 percent, dark bottom gives the raised look.
			linearGradientBrush.InterpolationColors = new ColorBlend(3)
			{
				Positions = new float[3] { 0f, 0.45f, 1f },
				Colors = new Color[3] { color, panelBackground, color2 }
			};
			graphics.FillPath(linearGradientBrush, graphicsPath);
		}
		DrawGloss(graphics, card, radius, graphicsPath);
		// Accent strip is at least 3 pixels even at low DPI scaling.
		int num = Math.Max(3, UiSpacing.S(4));
		// The path is extended by the radius so only its top corners are rounded; clipping to the
		// card then cuts the rest.
		using (GraphicsPath graphicsPath2 = CreateRoundedPath(new Rectangle(card.X, card.Y, card.Width, num + radius), radius))
		{
			using LinearGradientBrush brush2 = new LinearGradientBrush(new Rectangle(card.X, card.Y, card.Width, num), Color.FromArgb(255, palette.Accent), Color.FromArgb(180, palette.Accent), LinearGradientMode.Horizontal);
			GraphicsState state = graphics.Save();
			graphics.SetClip(graphicsPath);
			graphics.FillPath(brush2, graphicsPath2);
			graphics.Restore(state);
		}
		DrawBevel(graphics, card, radius, graphicsPath, palette);
		using Pen pen = new Pen(Blend(palette.Border, Color.Black, 0.35f), 1.5f);
		graphics.DrawPath(pen, graphicsPath);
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

	/// <summary>
	/// Paints layers from the widest and faintest inward. With depth 8, layer 8 has alpha 107,
	/// offset (4,7) and grows by 4; layer 1 has alpha 23 and offset (1,1).
	/// </summary>
	private static void DrawShadow(Graphics graphics, Rectangle bounds, int radius, int depth)
	{
		// At least four layers, so a small margin still casts a visible shadow.
		int num = Math.Max(4, depth);
		for (int num2 = num; num2 >= 1; num2--)
		{
			float num3 = (float)num2 / (float)num;
			int alpha = (int)(12f + num3 * 95f);
			int num4 = (int)Math.Round((float)num2 * 0.55f);
			int num5 = (int)Math.Round((float)num2 * 0.85f);
			int num6 = num2 / 2;
			Rectangle shadow = bounds;
			shadow.Offset(num4, num5);
			shadow.Inflate(num6, num6);
			using GraphicsPath graphicsPath = CreateRoundedPath(shadow, radius + num6);
			using SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, 0, 0, 0));
			graphics.FillPath(brush, graphicsPath);
		}
	}

	private static void DrawGloss(Graphics graphics, Rectangle bounds, int radius, GraphicsPath clipPath)
	{
		Rectangle rect = bounds;
		// Gloss covers the top half but is never shorter than one corner diameter, so its rounded
		// top stays whole.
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
		using GraphicsPath graphicsPath = CreateRoundedPath(inner, Math.Max(1, radius - 1));
		GraphicsState state = graphics.Save();
		graphics.SetClip(clipPath);
		// The upper half gets a white highlight, the lower half a dark edge; the two clip bands
		// overlap by a few pixels so no gap shows at the middle.
		using (Region region = new Region(new Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height / 2 + 1)))
		{
			graphics.SetClip(region, CombineMode.Intersect);
			using Pen pen = new Pen(Color.FromArgb(200, 255, 255, 255), 2f);
			pen.LineJoin = LineJoin.Round;
			graphics.DrawPath(pen, graphicsPath);
		}
		graphics.SetClip(clipPath);
		using (Region region2 = new Region(new Rectangle(bounds.Left, bounds.Top + bounds.Height / 2 - 1, bounds.Width, bounds.Height / 2 + 2)))
		{
			graphics.SetClip(region2, CombineMode.Intersect);
			Color color = Blend(palette.Border, Color.Black, 0.65f);
			using Pen pen2 = new Pen(Color.FromArgb(190, color), 2.5f);
			pen2.LineJoin = LineJoin.Round;
			graphics.DrawPath(pen2, graphicsPath);
		}
		graphics.Restore(state);
		Rectangle lower = bounds;
		lower.Y += Math.Max(2, UiSpacing.S(2));
		lower.Height -= Math.Max(2, UiSpacing.S(2));
		using GraphicsPath graphicsPath2 = CreateRoundedPath(lower, radius);
		using Pen pen3 = new Pen(Color.FromArgb(70, 0, 0, 0));
		graphics.DrawPath(pen3, graphicsPath2);
	}

	private static Color Blend(Color from, Color to, float amount)
	{
		// Amount is clamped to 0..1; alpha of the first colour is kept. Example: 200 blended with
		// black at 0.18 gives 164.
		amount = Math.Clamp(amount, 0f, 1f);
		float num = 1f - amount;
		return Color.FromArgb((int)from.A, (int)((float)(int)from.R * num + (float)(int)to.R * amount), (int)((float)(int)from.G * num + (float)(int)to.G * amount), (int)((float)(int)from.B * num + (float)(int)to.B * amount));
	}
}
