/*
 * Turns one glyph of a TrueType font program into outline paths. DeletePage finds the glyph's byte
 * span from entries i and i+1 of ConnectPartition and reads the contour count from the
 * DisconnectPlugin stream. It sends positive counts to ViewForm and all other counts to
 * SplitControl. ViewForm decodes a simple glyph's end points, flags and delta-coded coordinates,
 * then hands them to ExitForm, which emits moves, lines and curves. SplitControl reads a compound
 * glyph's component records and calls ViewForm once per component with that component's matrix.
 * Every read shares the one stream and scratch buffer, and each call moves the stream's position.
 */
using System.Collections.Generic;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class TrueTypeGlyphReader
	{
		/// <summary>
		/// Scratch buffer passed to every multi-byte PdfNumberReader call; it is allocated once
		/// with 32 bytes in the constructor.
		/// </summary>
		private byte[] currentCancel;

		/// <summary>
		/// Font program supplying the glyph stream (DisconnectPlugin), the offset table
		/// (ConnectPartition) and the ChangeMenuItem divisor.
		/// </summary>
		private TrueTypeFontProgram previousManager;

		internal TrueTypeGlyphReader(TrueTypeFontProgram currentCancel)
		{
			this.previousManager = currentCancel;
			this.currentCancel = new byte[32];
		}

		/// <summary>
		/// Returns an empty GlyphDefinition in four cases: index 0 or below, a missing offset
		/// table, the last table entry or beyond (entry index+1 is needed), or a span of 10 bytes
		/// or fewer, which holds at most the contour count and four bounding-box shorts. Any
		/// exception is swallowed, so a damaged glyph yields whatever paths were already added.
		/// </summary>
		internal Rendering.Core.Fonts.GlyphDefinition DeletePage(int currentCancel)
		{
			Rendering.Core.Fonts.GlyphDefinition currentCancel2 = new Rendering.Core.Fonts.GlyphDefinition();
			try
			{
				if (currentCancel <= 0)
				{
					return currentCancel2;
				}
				if (this.previousManager.ConnectPartition == null)
				{
					return currentCancel2;
				}
				if (currentCancel >= this.previousManager.ConnectPartition.Length - 1)
				{
					return currentCancel2;
				}
				int num = this.previousManager.ConnectPartition[currentCancel];
				if ((long)(this.previousManager.ConnectPartition[currentCancel + 1] - num) <= 10L)
				{
					return currentCancel2;
				}
				this.previousManager.DisconnectPlugin.Seek((long)this.previousManager.ConnectPartition[currentCancel], System.IO.SeekOrigin.Begin);
				short num2 = Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
				// Example: with ChangeMenuItem 2048, a point at (1024, 2048) in font units ends up
				// at (0.5, 1.0) once this matrix is applied below.
				Graphics.PdfMatrix activeNode = new Graphics.PdfMatrix(1.0 / (double)this.previousManager.ChangeMenuItem, 0.0, 0.0, 1.0 / (double)this.previousManager.ChangeMenuItem, 0.0, 0.0);
				// Positive counts are simple glyphs, and ViewForm rereads the count itself, hence
				// the two-byte step back. Zero and negative counts go to SplitControl, with the
				// stream left just after the count.
				if ((int)num2 > 0)
				{
					this.previousManager.DisconnectPlugin.Seek(-2L, System.IO.SeekOrigin.Current);
					this.ViewForm(currentCancel, currentCancel2, null);
				}
				else
				{
					this.SplitControl(currentCancel2);
				}
				// This scale runs after every part has been added, so component matrices work in
				// font units and this division comes last.
				for (int i = 0; i < currentCancel2.FreeReference.Count; i++)
				{
					currentCancel2.FreeReference[i].ToggleStore(activeNode);
				}
			}
			catch
			{
			}
			return currentCancel2;
		}

		/// <summary>
		/// Appends one path for a simple glyph and adds nothing for an out-of-range index or a
		/// contour count outside 1..64. That also drops compound glyphs reached as components.
		/// activeNode is null for a top-level glyph and holds the component matrix otherwise.
		/// </summary>
		private void ViewForm(int currentCancel, Rendering.Core.Fonts.GlyphDefinition previousManager, Graphics.PdfMatrix activeNode)
		{
			System.IO.MemoryStream disconnectPlugin = this.previousManager.DisconnectPlugin;
			if (currentCancel < 0 || currentCancel >= this.previousManager.ConnectPartition.Length)
			{
				return;
			}
			this.previousManager.DisconnectPlugin.Seek((long)this.previousManager.ConnectPartition[currentCancel], System.IO.SeekOrigin.Begin);
			short num = Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			if (num <= 0 || (int)num > 64)
			{
				return;
			}
			// Skips the four bounding-box shorts.
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			// Four extra default points are appended after the real ones, which is why the point
			// and flag arrays below are sized num3 + 4.
			Graphics.PdfPoint[] templateBytes = new Graphics.PdfPoint[]
			{
				new Graphics.PdfPoint(),
				new Graphics.PdfPoint(),
				new Graphics.PdfPoint(),
				new Graphics.PdfPoint()
			};
			int i = 0;
			// End-point index of each contour, in contour order.
			ushort[] array = new ushort[(int)num];
			for (i = 0; i < (int)num; i++)
			{
				array[i] = Services.PdfNumberReader.ReadUShort(disconnectPlugin, this.currentCancel);
			}
			// Instruction byte count; the instructions themselves are skipped, not read.
			int num2 = (int)Services.PdfNumberReader.ReadUShort(disconnectPlugin, this.currentCancel);
			disconnectPlugin.Seek((long)num2, System.IO.SeekOrigin.Current);
			// Point count is the last contour's end index plus one; for example, end points {3, 7}
			// give 8 points.
			int num3 = (int)(array[array.Length - 1] + 1);
			Graphics.PdfPoint[] currentManager = new Graphics.PdfPoint[num3 + 4];
			byte[] array2 = new byte[num3 + 4];
			i = 0;
			while (i < num3)
			{
				byte activeNode2 = (byte)Services.PdfNumberReader.ReadByte(disconnectPlugin);
				array2[i] = activeNode2;
				currentManager[i] = new Graphics.PdfPoint();
				// Bit 8 means the next byte repeats this flag that many more times, so flag 0x09
				// followed by 2 fills three entries. The inner loop stops at num3, so a large
				// repeat count cannot overrun the arrays.
				if ((array2[i] & 8) == 8)
				{
					byte b = (byte)Services.PdfNumberReader.ReadByte(disconnectPlugin);
					while (b > 0)
					{
						i++;
						if (i >= num3)
						{
							break;
						}
						array2[i] = activeNode2;
						currentManager[i] = new Graphics.PdfPoint();
						b -= 1;
					}
				}
				i++;
			}
			int num4 = 0;
			int num5 = 0;
			for (i = 0; i < num3; i++)
			{
				num4 = 0;
				// X deltas work as follows. Bit 2 reads one unsigned byte, which is positive when
				// bit 16 is set. Without bit 2, bit 16 means a delta of zero (same X as before);
				// otherwise a signed short follows. The running sum num5 turns deltas into
				// positions, so deltas +5 and -3 give X values 5 and 2.
				if ((array2[i] & 2) != 0)
				{
					num4 = (int)Services.PdfNumberReader.ReadByte(disconnectPlugin);
					if ((array2[i] & 16) == 0)
					{
						num4 = -num4;
					}
				}
				else if ((array2[i] & 16) == 0)
				{
					num4 = (int)Services.PdfNumberReader.ReadShort(disconnectPlugin, this.currentCancel);
				}
				num5 += num4;
				currentManager[i].X = (double)num5;
				// Mask 237 clears bits 2 and 16; bits 1, 4 and 32 survive for the Y pass and for
				// ExitForm.
				array2[i] = (byte)(array2[i] & 237);
			}
			num4 = 0;
			num5 = 0;
			for (i = 0; i < num3; i++)
			{
				num4 = 0;
				// Same scheme for Y, using bits 4 and 32.
				if ((array2[i] & 4) != 0)
				{
					num4 = (int)Services.PdfNumberReader.ReadByte(disconnectPlugin);
					if ((array2[i] & 32) == 0)
					{
						num4 = -num4;
					}
				}
				else if ((array2[i] & 32) == 0)
				{
					num4 = (int)Services.PdfNumberReader.ReadShort(disconnectPlugin, this.currentCancel);
				}
				num5 += num4;
				currentManager[i].Y = (double)num5;
				array2[i] = (byte)(array2[i] & 237);
			}
			System.Array.Copy(templateBytes, 0, currentManager, num3, 4);
			num3 += 4;
			// Shifts every X so that the first appended point lands at X 0.
			if (templateBytes[0].X != 0.0)
			{
				double x = templateBytes[0].X;
				for (i = 0; i < num3; i++)
				{
					currentManager[i].X -= x;
				}
			}
			// The component matrix is applied in font units, before DeletePage's final scale.
			if (activeNode != null)
			{
				activeNode.TransformPoints(currentManager);
			}
			// A throw from ExitForm just drops this part's path.
			try
			{
				Rendering.Core.GraphicPath item = this.ExitForm(array, currentManager, array2);
				previousManager.FreeReference.Add(item);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads a compound glyph and needs the stream to sit just after the contour count, which
		/// DeletePage leaves by not seeking back. Components nested below one level are not
		/// expanded, since ViewForm ignores non-positive contour counts.
		/// </summary>
		private void SplitControl(Rendering.Core.Fonts.GlyphDefinition currentCancel)
		{
			System.IO.MemoryStream disconnectPlugin = this.previousManager.DisconnectPlugin;
			Graphics.Fonts.TrueType.CompositeGlyph compositeGlyph = null;
			ushort num = 0;
			List<Graphics.Fonts.TrueType.CompositeGlyph> list = new List<Graphics.Fonts.TrueType.CompositeGlyph>();
			// Skips the four bounding-box shorts.
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			Services.PdfNumberReader.ReadShort(this.previousManager.DisconnectPlugin, this.currentCancel);
			// Each record holds flags and a glyph index, then arguments: two shorts when bit 1 is
			// set, or two signed bytes otherwise. Optional F2Dot14 scales follow: one shared value
			// for bit 8, separate X and Y values for bit 64, or a full 2x2 for bit 128. Bit 32
			// means another record follows.
			do
			{
				compositeGlyph = new Graphics.Fonts.TrueType.CompositeGlyph();
				list.Add(compositeGlyph);
				num = Services.PdfNumberReader.ReadUShort(disconnectPlugin, this.currentCancel);
				compositeGlyph.Flags = num;
				compositeGlyph.GlyphIndex = Services.PdfNumberReader.ReadUShort(disconnectPlugin, this.currentCancel);
				compositeGlyph.XScale = 1.0;
				compositeGlyph.YScale = 1.0;
				if ((num & 1) == 1)
				{
					compositeGlyph.Argument1 = Services.PdfNumberReader.ReadShort(disconnectPlugin, this.currentCancel);
					compositeGlyph.Argument2 = Services.PdfNumberReader.ReadShort(disconnectPlugin, this.currentCancel);
				}
				else
				{
					compositeGlyph.Argument1 = (sbyte)Services.PdfNumberReader.ReadByte(disconnectPlugin);
					compositeGlyph.Argument2 = (sbyte)Services.PdfNumberReader.ReadByte(disconnectPlugin);
				}
				if ((num & 8) == 8)
				{
					compositeGlyph.XScale = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
					compositeGlyph.YScale = compositeGlyph.XScale;
				}
				else if ((num & 64) == 64)
				{
					compositeGlyph.XScale = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
					compositeGlyph.YScale = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
				}
				else if ((num & 128) == 128 || num == 4367)
				{
					compositeGlyph.XScale = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
					compositeGlyph.Scale01 = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
					compositeGlyph.Scale10 = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
					compositeGlyph.YScale = Services.PdfNumberReader.ReadF2Dot14(disconnectPlugin, this.currentCancel);
				}
			}
			while ((num & 32) != 0);
			// These values are reset for each component, so a component without scale or offset
			// flags uses the identity transform.
			double xScale = 1.0;
			double num2 = 0.0;
			double num3 = 0.0;
			double yScale = 1.0;
			double argument = 0.0;
			double argument2 = 0.0;
			// Arguments become an offset only when bit 2 is set; otherwise they stay zero. For
			// example, bit 2 with arguments (100, -50) and no scale gives matrix (1, 0, 0, 1, 100,
			// -50). The 2x2 branch takes the arguments as offsets regardless of bit 2.
			for (int i = 0; i < list.Count; i++)
			{
				compositeGlyph = list[i];
				xScale = 1.0;
				num2 = 0.0;
				num3 = 0.0;
				yScale = 1.0;
				argument = 0.0;
				argument2 = 0.0;
				if ((compositeGlyph.Flags & 2) == 2)
				{
					argument = (double)compositeGlyph.Argument1;
					argument2 = (double)compositeGlyph.Argument2;
				}
				if ((compositeGlyph.Flags & 8) == 8 || (compositeGlyph.Flags & 64) == 64)
				{
					xScale = compositeGlyph.XScale;
					yScale = compositeGlyph.YScale;
				}
				if ((compositeGlyph.Flags & 128) == 128 || (int)compositeGlyph.Flags == 4367)
				{
					argument = (double)compositeGlyph.Argument1;
					argument2 = (double)compositeGlyph.Argument2;
					xScale = compositeGlyph.XScale;
					num2 = compositeGlyph.Scale01;
					num3 = compositeGlyph.Scale10;
					yScale = compositeGlyph.YScale;
				}
				Graphics.PdfMatrix activeNode = new Graphics.PdfMatrix(xScale, num2, num3, yScale, argument, argument2);
				// Each call seeks to the component's own offset, so the stream position left by
				// the record loop does not matter.
				this.ViewForm((int)compositeGlyph.GlyphIndex, currentCancel, activeNode);
			}
		}

		/// <summary>
		/// Builds the outline from end-point indices, points and flags, where flag &amp; 3 equal to
		/// 1 marks an on-curve point and 0 an off-curve point. Each contour gets a closing line
		/// unless it already closed with a curve. Returns null on a flag pattern it cannot place.
		/// </summary>
		private Rendering.Core.GraphicPath ExitForm(ushort[] currentCancel, Graphics.PdfPoint[] previousManager, byte[] activeNode)
		{
			Rendering.Core.GraphicPath graphicPath = new Rendering.Core.GraphicPath(new Rendering.Core.GraphicPathItem
			{
				ItemCommand = 255,
				Points = new double[0]
			});
			int num = 0;
			// num is the contour's first point index and num2 its last.
			for (int i = 0; i < currentCancel.Length; i++)
			{
				bool flag = true;
				int num2 = (int)currentCancel[i];
				double num3 = previousManager[num].X;
				double num4 = previousManager[num].Y;
				double num5 = previousManager[num2].X;
				double num6 = previousManager[num2].Y;
				byte b = (byte)(activeNode[num] & 3);
				if (b == 2)
				{
					return null;
				}
				// For an off-curve start, the contour begins at the last point if that point is
				// on-curve, and num2 drops by one so it is not visited again. Otherwise it begins
				// at the midpoint of the two, so (0,0) and (10,0) give (5,0). num steps back so
				// the loop revisits the first point.
				if (b == 0)
				{
					if ((byte)(activeNode[num2] & 3) == 1)
					{
						num3 = num5;
						num4 = num6;
						num2--;
					}
					else
					{
						num3 = (num3 + num5) / 2.0;
						num4 = (num4 + num6) / 2.0;
						num5 = num3;
						num6 = num4;
					}
					num--;
				}
				graphicPath.ChangeOutline(num3, num4);
				while (num < num2)
				{
					num++;
					b = (byte)(activeNode[num] & 3);
					if (b == 1)
					{
						graphicPath.AllocateConnection(previousManager[num].X, previousManager[num].Y);
					}
					else
					{
						// Flag value 2 or 3 needs a value-2 point right after it. The two then act
						// as controls of a cubic to the next point, or back to the start if the
						// contour ends there.
						if (b != 0)
						{
							if (num + 1 > num2)
							{
								return null;
							}
							if ((byte)(activeNode[num + 1] & 3) != 2)
							{
								return null;
							}
							num += 2;
							double x2 = previousManager[num - 2].X;
							double y2 = previousManager[num - 2].Y;
							double x3 = previousManager[num - 1].X;
							double y3 = previousManager[num - 1].Y;
							if (num <= num2)
							{
								double x4 = previousManager[num].X;
								double y4 = previousManager[num].Y;
								graphicPath.DisconnectBookmark(x2, y2, x3, y3, x4, y4);
								continue;
							}
							graphicPath.DisconnectBookmark(x2, y2, x3, y3, num3, num4);
							flag = false;
							break;
						}
						// In a run of off-curve points, each adjacent pair implies an on-curve
						// midpoint; controls (0,10) and (10,10) give a quadratic ending at (5,10).
						// The run ends at the next on-curve point or curves back to the start
						// point.
						double num7 = previousManager[num].X;
						double num8 = previousManager[num].Y;
						bool reachedOnCurve = false;
						while (num < num2)
						{
							num++;
							b = (byte)(activeNode[num] & 3);
							double x5 = previousManager[num].X;
							double y5 = previousManager[num].Y;
							if (b == 1)
							{
								graphicPath.UnregisterProcess(num7, num8, x5, y5);
								reachedOnCurve = true;
								break;
							}
							if (b != 0)
							{
								return null;
							}
							double num9 = (num7 + x5) / 2.0;
							double num10 = (num8 + y5) / 2.0;
							graphicPath.UnregisterProcess(num7, num8, num9, num10);
							num7 = x5;
							num8 = y5;
						}
						if (!reachedOnCurve)
						{
							graphicPath.UnregisterProcess(num7, num8, num3, num4);
							flag = false;
							break;
						}
					}
				}
				// Closing line back to the contour's start point.
				if (flag)
				{
					graphicPath.AllocateConnection(num3, num4);
				}
				// The next contour starts after the original end index, not after the adjusted
				// num2.
				num = (int)currentCancel[i] + 1;
			}
			graphicPath.EnableOutline();
			graphicPath.GenerateBookmark();
			return graphicPath;
		}
	}
}
