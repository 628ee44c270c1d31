/*
 * Scales each channel of a color, alpha included, by the matching channel of a mask color read as
 * a 0–1 fraction. The default all-255 mask leaves colors unchanged. The ITransformer entry point
 * passes any value that is not a Color through untouched.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class ColorTransformer : ITransformer
	{
		private Color _mask = new Color(255, 255, 255, 255);

		public Color Mask
		{
			get { return _mask; }
			set { _mask = value; }
		}

		#region ITransformer Members

		object ITransformer.Transform(object value)
		{
			if (value is Color)
			{
				return Transform((Color)value);
			}
			else
			{
				return value;
			}
		}

		#endregion
		
		public Color Transform(Color color)
		{
			return ColorTransformer.Transform(color, Mask);
		}

		/// <summary>
		/// Both bytes become fractions, are multiplied, then are scaled back and rounded. For
		/// example, component 200 with mask 128 gives 200/255 × 128/255 × 255 ≈ 100.4, which is
		/// stored as 100.
		/// </summary>
		public static byte MaskComponent(byte component, byte mask)
		{
			return (byte)Math.Round(MaskComponent(component / 255F, mask / 255F) * 255F);
		}

		public static float MaskComponent(float component, float mask)
		{
			return component * mask;
		}

		public static Color Transform(Color color, Color mask)
		{
			// Each channel is masked on its own, so a mask with full alpha and zero red removes
			// red but keeps the color opaque.
			return new Color(
				MaskComponent(color.A, mask.A),
				MaskComponent(color.R, mask.R),
				MaskComponent(color.G, mask.G),
				MaskComponent(color.B, mask.B)
			);
		}
	}
}
