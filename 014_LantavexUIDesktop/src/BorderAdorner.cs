/*
 * Draws a one-pixel rectangle in the shared highlight colour, with its glow, around an adorned
 * element; UserControlBase uses it to mark edited inputs.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lantavex.UI.Desktop
{
	internal class BorderAdorner: Adorner
	{
		const double borderWidth = 1;

		static readonly Brush _changedBrush = new SolidColorBrush(Constants.BorderColor);
		static readonly Pen _changedPen = new Pen(_changedBrush, borderWidth);

		public BorderAdorner(UIElement adornedElement) : base(adornedElement)
		{
			SnapsToDevicePixels = true;
            Effect = Constants.ShadowEffect;
        }

		protected override void OnRender(DrawingContext drawingContext)
		{
			// The half-pixel offset and the extra pixel of size put the 1-unit pen just outside
			// the element's bounds.
			drawingContext.DrawRectangle(null, _changedPen, new Rect(-0.5, -0.5, ActualWidth + 1, ActualHeight + 1));
		}
	}
}
