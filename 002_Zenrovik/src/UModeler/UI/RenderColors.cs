/*
 * Holds the fixed palette for UI drawing, where each entry is a ThemeColor built from two
 * three-number tuples, grouped into nested static classes by control kind and then by state such
 * as hover, pressed, focused or disabled. Every entry is a get-only auto-property with an
 * initializer, so it is created once when its class is first touched and each read returns that
 * same value. Nested classes initialize independently of one another. The one cross-reference is
 * Item.BackgroundFocused, which reads AccentColor.
 */
using MessagePack;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
	public static class RenderColors
	{
		#region Common

		/// <summary>
		/// Shared highlight color; Item.BackgroundFocused reuses this exact value rather than
		/// repeating its numbers.
		/// </summary>
		public static ThemeColor AccentColor { get; } = new ThemeColor((44, 93, 135), (58, 114, 176));

		public static class Window
		{
			public static ThemeColor Background { get; } = new ThemeColor((56, 56, 56), (200, 200, 200));

			public static ThemeColor Border { get; } = new ThemeColor((48, 48, 48), (178, 178, 178));
			/// <summary>
			/// Repeats AccentColor's numbers as its own instance, so editing AccentColor's tuples
			/// does not move the active window border with it.
			/// </summary>
			public static ThemeColor BorderActive { get; } = new ThemeColor((44, 93, 135), (58, 114, 176));
		}

		public static class Control
		{
			public static ThemeColor Background { get; } = new ThemeColor((66, 66, 66), (225, 225, 225));
			public static ThemeColor BackgroundHover { get; } = new ThemeColor((88, 88, 88), (210, 210, 210));
			public static ThemeColor BackgroundPressed { get; } = new ThemeColor((46, 46, 46), (186, 186, 186));
			public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (138, 138, 138));

			/// <summary>
			/// Here the first tuple has high components and the second low ones, the reverse of
			/// Background above, so the two entries need to be changed together.
			/// </summary>
			public static ThemeColor Foreground { get; } = new ThemeColor((210, 210, 210), (2, 2, 2));
			public static ThemeColor ForegroundDisabled { get; } = new ThemeColor((158, 158, 158), (118, 118, 118));
		}

		public static class Item
		{
			/// <summary>
			/// Applies to alternating rows; the class defines no matching even-row color.
			/// </summary>
			public static ThemeColor BackgroundOdd { get; } = new ThemeColor((63, 63, 63), (190, 190, 190));

			public static ThemeColor BackgroundSelected { get; } = new ThemeColor((87, 87, 87), (174, 174, 174));
			public static ThemeColor BackgroundHover { get; } = new ThemeColor((77, 77, 77), (178, 178, 178));
			/// <summary>
			/// Reading AccentColor runs RenderColors' own static initializer first, so the value is
			/// already set when Item initializes.
			/// </summary>
			public static ThemeColor BackgroundFocused { get; } = RenderColors.AccentColor;
			public static ThemeColor ForegroundSelected { get; } = new ThemeColor((210, 210, 210), (255, 255, 255));
			/// <summary>
			/// Equal in numbers to ForegroundSelected but a separate instance.
			/// </summary>
			public static ThemeColor ForegroundFocused { get; } = new ThemeColor((210, 210, 210), (255, 255, 255));

			public static ThemeColor Border { get; } = new ThemeColor((56, 56, 56), (215, 215, 215));
		}

		public static class Label
		{
			public static ThemeColor ForegroundFocused { get; } = new ThemeColor((131, 170, 234), (31, 78, 135));
			/// <summary>
			/// Same numbers as Control, Button and TextBox ForegroundDisabled, each kept as its own
			/// instance, so a change has to be made in every place.
			/// </summary>
			public static ThemeColor ForegroundDisabled { get; } = new ThemeColor((158, 158, 158), (118, 118, 118));
		}

		public static class Button
		{
			public static ThemeColor Background { get; } = new ThemeColor((88, 88, 88), (228, 228, 228));
			public static ThemeColor BackgroundHover { get; } = new ThemeColor((103, 103, 103), (236, 236, 236));
			public static ThemeColor BackgroundPressed { get; } = new ThemeColor((53, 53, 53), (177, 177, 177));
			public static ThemeColor BackgroundDisabled { get; } = new ThemeColor((77, 77, 77), (227, 227, 227));

			public static ThemeColor ForegroundDisabled { get; } = new ThemeColor((158, 158, 158), (118, 118, 118));

			public static ThemeColor Border { get; } = new ThemeColor((48, 48, 48), (178, 178, 178));
			/// <summary>
			/// BorderHover equals Border, so the border does not change on hover and only
			/// BackgroundHover alters the hovered look.
			/// </summary>
			public static ThemeColor BorderHover { get; } = new ThemeColor((48, 48, 48), (178, 178, 178));
			public static ThemeColor BorderPressed { get; } = new ThemeColor((36, 36, 36), (147, 147, 147));
			public static ThemeColor BorderDisabled { get; } = new ThemeColor((62, 62, 62), (118, 118, 118));
		}

		public static class TextBox
		{
			public static ThemeColor Background { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));
			/// <summary>
			/// Background, BackgroundHover and BackgroundFocused match, so hover and focus show
			/// only through the border entries below.
			/// </summary>
			public static ThemeColor BackgroundHover { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));
			public static ThemeColor BackgroundFocused { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));

			public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (183, 183, 183));
			public static ThemeColor BorderHover { get; } = new ThemeColor((101, 101, 101), (108, 108, 108));
			public static ThemeColor BorderFocused { get; } = new ThemeColor((72, 121, 182), (31, 78, 135));
			public static ThemeColor ForegroundDisabled { get; } = new ThemeColor((158, 158, 158), (118, 118, 118));
		}

		/// <summary>
		/// Mirrors TextBox entry for entry but has no ForegroundDisabled.
		/// </summary>
		public static class PasswordBox
		{
			public static ThemeColor Background { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));
			public static ThemeColor BackgroundHover { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));
			public static ThemeColor BackgroundFocused { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));

			public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (183, 183, 183));
			public static ThemeColor BorderHover { get; } = new ThemeColor((101, 101, 101), (108, 108, 108));
			public static ThemeColor BorderFocused { get; } = new ThemeColor((72, 121, 182), (31, 78, 135));
		}

		public static class ListBox
		{
			/// <summary>
			/// ListBox and TreeView use the same numbers as the TextBox background and border.
			/// </summary>
			public static ThemeColor Background { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));
			public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (183, 183, 183));
		}

		public static class TreeView
		{
			public static ThemeColor Background { get; } = new ThemeColor((42, 42, 42), (240, 240, 240));
			public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (183, 183, 183));
		}

		public static class GroupBox
		{
			public static ThemeColor Background { get; } = new ThemeColor((40, 40, 40), (165, 165, 165));
			public static ThemeColor Border { get; } = new ThemeColor((30, 30, 30), (138, 138, 138));

			public static class Content
			{
				/// <summary>
				/// Fill for the area inside a group box; its numbers match Control.Background and
				/// Control.Border.
				/// </summary>
				public static ThemeColor Background { get; } = new ThemeColor((66, 66, 66), (225, 225, 225));
				public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (138, 138, 138));
			}
		}

		public static class ContextMenu
		{
			public static ThemeColor Background { get; } = new ThemeColor((56, 56, 56), (225, 225, 225));
			public static ThemeColor Border { get; } = new ThemeColor((33, 33, 33), (138, 138, 138));
			/// <summary>
			/// Shares Border's numbers, so menu dividers match the menu outline.
			/// </summary>
			public static ThemeColor Separator { get; } = new ThemeColor((33, 33, 33), (138, 138, 138));
		}

		public static class Separator
		{
			public static ThemeColor Foreground { get; } = new ThemeColor((56, 56, 56), (215, 215, 215));
		}

		public static class GridSplitter
		{
			public static ThemeColor Foreground { get; } = new ThemeColor((101, 95, 97), (165, 165, 165));
		}

		public static class ScrollViewer
		{
			/// <summary>
			/// Only the first tuple differs among Background, BackgroundThumb and
			/// BackgroundThumbHover; the second is the same in all three.
			/// </summary>
			public static ThemeColor Background { get; } = new ThemeColor((43, 43, 43), (43, 43, 43));

			public static ThemeColor BackgroundThumb { get; } = new ThemeColor((76, 76, 76), (43, 43, 43));
			public static ThemeColor BackgroundThumbHover { get; } = new ThemeColor((83, 83, 83), (43, 43, 43));
		}

		#endregion
	}
}
