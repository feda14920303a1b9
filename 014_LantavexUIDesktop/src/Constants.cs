/*
 * Shared highlight colour, and a drop shadow of that colour with zero depth, which shows as a
 * 12-unit glow around a control.
 */
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Lantavex.UI.Desktop
{
	static class Constants
	{
		internal static readonly Color BorderColor = Color.FromArgb(0xFF, 0xFF, 0xEE, 0x8A);
		internal static readonly DropShadowEffect ShadowEffect = new DropShadowEffect
		{
			Color = BorderColor,
			BlurRadius = 12,
			ShadowDepth = 0
		};
    }
}
