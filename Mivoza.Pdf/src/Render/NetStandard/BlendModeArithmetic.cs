/*
 * Integer fixed-point blending of 8-bit colour channels, with static methods and no shared state.
 * Channels run 0 to 255 with 255 as 1.0; scales run 0 to 256 and are applied by multiplying and
 * shifting right by 8; colour ratios are 16.16. The channel methods build on ExitForm, and the
 * colour methods combine ReduceReference and EnableOutline, using luminance weights 77, 151 and
 * 28, which sum to 256.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class BlendModeArithmetic
	{

		#region Methods

		#region Channel operations

		/// <summary>
		/// Makes 255 scale by exactly 1.0: 255 gives 256, while 127 stays 127.
		/// </summary>
		internal static int BatchBuildAddin(int value)
		{
			return (value + (value >> 7));
		}

		internal static int FreeReference(int value, int scale)
		{
			return ((value * scale) >> 8);
		}

		internal static int BatchBuildTextFile(int value1, int scale1, int value2, int scale2)
		{
			return ((value1 * scale1) >> 8) + ((value2 * scale2) >> 8);
		}

		/// <summary>
		/// Each byte of the packed colour is blended separately, and the byte cast keeps only its
		/// low 8 bits; ViewForm computes the same.
		/// </summary>
		internal static int DeletePage(int colour1, int scale1, int colour2, int scale2)
		{
			byte r = (byte)(((((colour1 >> 24) & 255) * scale1) >> 8) + ((((colour2 >> 24) & 255) * scale2) >> 8));
			byte g = (byte)(((((colour1 >> 16) & 255) * scale1) >> 8) + ((((colour2 >> 16) & 255) * scale2) >> 8));
			byte bc = (byte)(((((colour1 >> 8) & 255) * scale1) >> 8) + ((((colour2 >> 8) & 255) * scale2) >> 8));
			byte alp = (byte)(((((colour1) & 255) * scale1) >> 8) + ((((colour2) & 255) * scale2) >> 8));
			return (((r << 24) + (g << 16) + (bc << 8) + (alp)));
		}

		internal static int ViewForm(int colour1, int scale1, int colour2, int scale2)
		{
			byte r = (byte)(((((colour1 >> 24) & 255) * scale1) >> 8) + ((((colour2 >> 24) & 255) * scale2) >> 8));
			byte g = (byte)(((((colour1 >> 16) & 255) * scale1) >> 8) + ((((colour2 >> 16) & 255) * scale2) >> 8));
			byte bc = (byte)(((((colour1 >> 8) & 255) * scale1) >> 8) + ((((colour2 >> 8) & 255) * scale2) >> 8));
			byte alp = (byte)(((((colour1) & 255) * scale1) >> 8) + ((((colour2) & 255) * scale2) >> 8));
			return (((r << 24) + (g << 16) + (bc << 8) + (alp)));
		}

		/// <summary>
		/// Moves baseValue toward value by weight/256: base 100, value 200 and weight 128 give
		/// (12800 + 25600) &gt;&gt; 8 = 150.
		/// </summary>
		internal static int SplitControl(int value, int baseValue, int weight)
		{
			return (((value - baseValue) * weight) + (baseValue << 8)) >> 8;
		}

		/// <summary>
		/// Rounded first*second/255: 255*255 gives 65153, then (65153 + 254) &gt;&gt; 8 = 255.
		/// </summary>
		internal static int ExitForm(int first, int second)
		{
			int product = (first * second) + 0x00000080;
			return (product + (product >> 8)) >> 8;
		}
		internal static int EditEditor(int first, int second)
		{
			return first + second - ExitForm(first, second);
		}
		/// <summary>
		/// Hard light doubles the source, then screens it minus 255 above 127 and multiplies it at
		/// or below 127; a source of 200 screens with 145.
		/// </summary>
		internal static int HidePane(int backdrop, int source)
		{
			int doubledSource = source << 1;
			if (source > 0x7F)
				return EditEditor(backdrop, doubledSource - 0xFF);
			else
				return ExitForm(backdrop, doubledSource);
		}
		/// <summary>
		/// Rounded fc*255/(255 - bc), clamped to 255: fc 50 and bc 155 give (25500 + 100) / 200 =
		/// 128.
		/// </summary>
		internal static int SortOutline(int fc, int bc)
		{
			bc = 0xff - bc;
			if (fc == 0)
				return 0;

			if (fc >= bc)
				return 0xFF;

			return (((fc * 510) + bc) / ((bc) << 1));
		}
		/// <summary>
		/// 255 minus rounded (255 - fc)*255/bc, clamped to 0: fc 205 and bc 100 give 255 - 128 =
		/// 127.
		/// </summary>
		internal static int ConnectDirectory(int fc, int bc)
		{
			fc = 0xff - fc;
			if (fc == 0)
				return 0xFF;

			if (fc >= bc)
				return 0;

			return 0xff - (((fc * 510) + bc) / ((bc) << 1));
		}
		/// <summary>
		/// At a source of 128 or more, the backdrop moves toward curve: backdrop 64 and source 255
		/// give curve 127 and 64 + 63 = 127.
		/// </summary>
		internal static int ResolveProcess(int backdrop, int source)
		{
			if (source < 0x80)
				return backdrop - ExitForm(ExitForm(0xff - (source << 1), backdrop), 0xff - backdrop);
			else
			{
				int curve;
				// Below 64 the curve is ((16b - 12)b + 4)b in units of 255, built from nested
				// ExitForm calls.
				if (backdrop < 0x40)
					curve = ExitForm(ExitForm((backdrop << 4) - 12 * 0xff, backdrop) + 4 * 0xff, backdrop);
				else
					curve = (int)System.Math.Sqrt((double)(0xff * backdrop));

				return backdrop + ExitForm((source << 1) - 0xff, curve - backdrop);
			}

		}
		#endregion
		#region Colour operations

		/// <summary>
		/// The destination goes first, so its channel differences stay and the source's luminosity
		/// is taken.
		/// </summary>
		internal static void ChangeVector(int srcR, int srcG, int srcB, int dstR, int dstG, int dstB, out int r, out int g, out int b)
		{
			ReduceReference(dstR, dstG, dstB, srcR, srcG, srcB, out r, out g, out b);
		}

		/// <summary>
		/// It then rescales the channel spread to the source's, so the destination keeps only the
		/// direction of its channel differences.
		/// </summary>
		internal static void GenerateBookmark(int srcR, int srcG, int srcB, int dstR, int dstG, int dstB, out int r, out int g, out int b)
		{
			int r0, g0, b0;


			ReduceReference(dstR, dstG, dstB, srcR, srcG, srcB, out r0, out g0, out b0);
			EnableOutline(r0, g0, b0, srcR, srcG, srcB, out r, out g, out b);
		}

		/// <summary>
		/// Adds d's luminosity minus s's to each channel. A channel that leaves 0 to 255 sets bit
		/// 0x100, and then all channels are pulled toward l: s (250, 0, 0) with d gray 200 gives
		/// red 375, scaled back to 255.
		/// </summary>
		internal static void ReduceReference(int sr, int sg, int sb, int dr, int dg, int db, out int r, out int g, out int b)
		{
			int dl = (((dr - sr) * 77) + ((dg - sg) * 151) + ((db - sb) * 28) + 128) >> 8;

			int f;
			r = sr + dl;
			g = sg + dl;
			b = sb + dl;

			if (((r | g | b) & 0x100) != 0)
			{
				int l = (((dr * 77) + (dg * 151) + (db * 28) + 128)) >> 8;
				if (dl > 0)
				{
					int max = System.Math.Max(r, System.Math.Max(g, b));
					f = ((255 - l) << 16) / (max - l);
				}
				else
				{
					int min = System.Math.Min(r, System.Math.Min(g, b));
					f = ((l) << 16) / (l - min);
				}

				r = l + (((r - l) * f + (1 << 15)) >> 16);
				g = l + (((g - l) * f + (1 << 15)) >> 16);
				b = l + (((b - l) * f + (1 << 15)) >> 16);
			}
		}

		/// <summary>
		/// k is d's max-minus-min over s's: s (200, 100, 100) and d (150, 100, 100) give k 0.5, l
		/// 130 and (165, 115, 115). A gray s returns its green channel in all three.
		/// </summary>
		internal static void EnableOutline(int sr, int sg, int sb, int dr, int dg, int db, out int r, out int g, out int b)
		{
			int rgbMin = System.Math.Min(sr, System.Math.Min(sg, sb));
			int rgbMax = System.Math.Max(sr, System.Math.Max(sg, sb));

			if (rgbMin == rgbMax)
			{
				r = sg;
				g = sg;
				b = sg;
				return;
			}

			int dmin = System.Math.Min(dr, System.Math.Min(dg, db));
			int dmax = System.Math.Max(dr, System.Math.Max(dg, db));
			int k;
			k = ((dmax - dmin) << 16) / (rgbMax - rgbMin);

			int l;
			l = ((sr * 77) + (sg * 151) + (sb * 28) + 128) >> 8;
			r = l + (((sr - l) * k + (1 << 15)) >> 16);
			g = l + (((sg - l) * k + (1 << 15)) >> 16);
			b = l + (((sb - l) * k + (1 << 15)) >> 16);

			// First k shrinks so the minimum stays at or above 0, then, if needed, so the maximum
			// stays at or below 255.
			if (((r | g | b) & 0x100) != 0)
			{
				int mixMin = System.Math.Min(r, System.Math.Min(g, b));
				int mixMax = System.Math.Max(r, System.Math.Max(g, b));
				if (mixMin < 0)
					k = ((l) << 16) / (l - mixMin);
				else
					k = 0x00010000;

				if (mixMax > 0xFF)
					k = System.Math.Min(k, ((255 - l) << 16) / (mixMax - l));

				r = l + (((r - l) * k + (1 << 15)) >> 16);
				g = l + (((g - l) * k + (1 << 15)) >> 16);
				b = l + (((b - l) * k + (1 << 15)) >> 16);
			}
		}
		#endregion
		#endregion
	}
}
