/*
 * Turns one glyph's charstring bytes from a CffFontProgram into an outline. ViewForm resolves the
 * glyph code, fetches the bytes and runs them through the SplitControl loop into a GraphicPath,
 * then applies the font matrix and adds the path to a GlyphDefinition. SplitControl decodes
 * numbers onto a CharStringOperandStack and sends each operator byte to a small routine. That
 * routine pops operands and then emits moves, lines or curves, counts hint stems, or does stack
 * arithmetic. Subroutine calls and accented glyphs re-enter SplitControl through RunNested,
 * sharing the same stack, path and stem count. The activeNode store is never reset, so values
 * written while one glyph runs can still be read by the next glyph on the same instance.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{

	/// <summary>
	/// Built once per font program. Each ViewForm call starts with a fresh operand stack, path and
	/// stem count, but reuses the instance fields.
	/// </summary>
	internal class CffCharStringInterpreter
	{
		private byte[] currentCancel;

		/// <summary>
		/// Source of glyph charstrings, subroutines, the code mapping and the font matrices; every
		/// lookup in this class goes through it.
		/// </summary>
		private CffFontProgram previousManager;

		/// <summary>
		/// Holds values for the store and load escape operators. Its fixed 64 slots limit the
		/// indexes those operators accept.
		/// </summary>
		private double[] activeNode;

		/// <summary>
		/// Current nesting level of RunNested. It returns to zero after each outermost call because
		/// the decrement sits in a finally block.
		/// </summary>
		private int callDepth;

		/// <summary>
		/// Only keeps the font program and allocates the arrays; nothing is parsed until ViewForm
		/// runs.
		/// </summary>
		internal CffCharStringInterpreter(CffFontProgram currentCancel)
		{
			this.previousManager = currentCancel;
			this.currentCancel = new byte[32];
			this.activeNode = new double[64];
		}

		/// <summary>
		/// Never returns null. The definition stays empty when the code cannot be resolved, has no
		/// charstring, or interpretation throws; otherwise it holds one transformed path.
		/// </summary>
		internal GlyphDefinition ViewForm(int currentCancel)
		{
			GlyphDefinition glyphDefinition = new GlyphDefinition();
			// When AttachGroup.currentUserData is not 65535 and ExtractFile.activeNode is present,
			// a nonzero code is mapped through ExtractFile.SplitControl, and a mapped result of
			// zero gives the empty glyph. Code zero passes through unmapped. Otherwise the code
			// must be below SaveTemplate.
			if (this.previousManager.AttachGroup.currentUserData != 65535u && this.previousManager.ExtractFile.activeNode != null)
			{
				if (currentCancel != 0)
				{
					// The cast keeps only the low 16 bits, so a code of 70000 is looked up as
					// 4464.
					currentCancel = this.previousManager.ExtractFile.SplitControl((ushort)currentCancel);
					if (currentCancel == 0)
					{
						return glyphDefinition;
					}
				}
			}
			else if (currentCancel >= this.previousManager.SaveTemplate)
			{
				return glyphDefinition;
			}
			// A null charstring leaves the definition empty.
			byte[] array = this.previousManager.DisposeDevice(currentCancel);
			if (array != null)
			{
				// This value is not used for decoding here. It is forwarded through every nested
				// call to the subroutine lookup in ResolveMethod.
				int start = this.previousManager.JoinDomain(currentCancel);
				int namesInstance = 0;
				// The path is seeded with one item of command 1 whose two coordinates stay at zero
				// from the new array.
				GraphicPathItem previousManager = new GraphicPathItem();
				previousManager.ItemCommand = 1;
				previousManager.Points = new double[2];
				GraphicPath graphicPath = new GraphicPath(previousManager);
				// One stack and one stem counter serve the whole glyph, including every nested
				// subroutine and accent part.
				CharStringOperandStack activeNode = new CharStringOperandStack();
				try
				{
					this.SplitControl(array, start, activeNode, ref namesInstance, graphicPath);
					// The AttachGroup matrix is replaced by the first font dict's matrix only when
					// that matrix exists and its M11 or M22 differs from 1.0; the other terms are
					// not checked.
					PdfMatrix pdfMatrix = this.previousManager.AttachGroup.nextOptions;
					if (this.previousManager.InsertStub != null && this.previousManager.InsertStub.Count > 0)
					{
						CffFontDict chartValidationResults = this.previousManager.InsertStub[0];
						if (chartValidationResults != null && chartValidationResults.nextOptions != null && (chartValidationResults.nextOptions.M11 != 1.0 || chartValidationResults.nextOptions.M22 != 1.0))
						{
							pdfMatrix = chartValidationResults.nextOptions;
						}
					}
					// ToggleStore receives a new PdfMatrix built from the chosen matrix, not the
					// font's own instance.
					PdfMatrix pdfMatrix2 = new PdfMatrix(pdfMatrix);
					graphicPath.ToggleStore(pdfMatrix2);
					// The path is added only after the whole program and the transform succeed. An
					// exception at any step lands in the empty catch, and the glyph comes back
					// without the path.
					glyphDefinition.FreeReference.Add(graphicPath);
				}
				catch
				{
				}
			}
			return glyphDefinition;
		}

		/// <summary>
		/// Decodes one charstring and is re-entered by RunNested for subroutines and accent parts.
		/// previousManager is only forwarded to subroutine lookups; activeNode and namesInstance
		/// are the caller's stack and stem count, shared across all levels.
		/// </summary>
		private void SplitControl(byte[] currentCancel, int previousManager, CharStringOperandStack activeNode, ref int namesInstance, GraphicPath outputInstance)
		{
			// The pending-width flag starts true on each entry, nested ones included. It is
			// cleared only by a hint or move routine that actually removes a width; a routine that
			// finds none leaves it true for the next.
			bool bitmap = true;
			int num = 0;
			double num2 = 0.0;
			// Operands are read from the byte stream and pushed; operators pop them, and unknown
			// operator bytes are skipped without touching the stack.
			for (int i = 0; i < currentCancel.Length; i++)
			{
				num = currentCancel[i];
				// Single-byte integers cover -107..107: byte 32 gives -107, 139 gives 0, 246 gives
				// 107.
				if (num >= 32 && num <= 246)
				{
					num2 = (double)(num - 139);
					activeNode.ExitForm(num2);
					continue;
				}
				if (num >= 247 && num <= 250)
				{
					// A truncated operand at the end of the data ends the whole program rather
					// than reading past the array.
					if (i + 1 >= currentCancel.Length)
					{
						return;
					}
					int num3 = currentCancel[i + 1];
					// Two-byte positive form covers 108..1131: bytes 247,0 give 108 and 250,255
					// give 3*256+255+108 = 1131.
					num2 = (double)((num - 247) * 256 + num3 + 108);
					activeNode.ExitForm(num2);
					// The loop's own increment then steps past the second byte, so each two-byte
					// number advances i by two in total.
					i++;
					continue;
				}
				if (num >= 251 && num <= 254)
				{
					if (i + 1 >= currentCancel.Length)
					{
						return;
					}
					int num3 = currentCancel[i + 1];
					// Two-byte negative form mirrors the positive one: bytes 251,0 give -108 and
					// 254,255 give -1131.
					num2 = (double)(-(num - 251) * 256 - num3 - 108);
					activeNode.ExitForm(num2);
					i++;
					continue;
				}
				// Operator bytes with no case here, such as 0, 2, 9, 11, 13 and 15 to 17, do
				// nothing. Their operands stay on the stack for the next operator.
				switch (num)
				{
				case 255:
				{
					// Five bytes are needed in all, so decoding stops when fewer than four follow
					// the prefix.
					if (i + 4 >= currentCancel.Length)
					{
						return;
					}
					// 16.16 fixed point: the high word is signed, the low word is the fraction, so
					// FF FE 80 00 reads as -2 + 0.5 = -1.5.
					short num4 = (short)((currentCancel[i + 1] << 8) + currentCancel[i + 2]);
					int num5 = (int)((currentCancel[i + 3] << 8) + currentCancel[i + 4]);
					// The fraction is divided as a float, so it has float precision before
					// widening to double.
					num2 = num4 + num5 / 65536f;
					activeNode.ExitForm(num2);
					i += 4;
					break;
				}
				case 28:
					if (i + 2 >= currentCancel.Length)
					{
						return;
					}
					// Three-byte form is a signed 16-bit big-endian integer, so bytes 28,FF,FF
					// push -1.
					num2 = (double)((short)((currentCancel[i + 1] << 8) + currentCancel[i + 2]));
					activeNode.ExitForm(num2);
					i += 2;
					break;
				case 1:
					// Hint operators only count stem pairs into namesInstance and clear the stack;
					// no hint data reaches the outline.
					this.ExitForm(activeNode, ref namesInstance, ref bitmap);
					break;
				// Byte 3 shares EditEditor with byte 23. Both count stem pairs the same way bytes
				// 1 and 18 do.
				case 3:
					this.EditEditor(activeNode, ref namesInstance, ref bitmap);
					break;
				// Bytes 4, 21 and 22 are the moves: ChangeVector takes one y offset,
				// ConnectDirectory an x and y pair, and ResolveProcess one x offset.
				case 4:
					this.ChangeVector(activeNode, outputInstance, ref bitmap);
					break;
				case 5:
					this.GenerateBookmark(activeNode, outputInstance);
					break;
				case 6:
					this.ReduceReference(activeNode, outputInstance);
					break;
				case 7:
					this.EnableOutline(activeNode, outputInstance);
					break;
				case 8:
					this.UnregisterServer(activeNode, outputInstance);
					break;
				// The subroutine's bytes run through RunNested. When that run ends, decoding
				// resumes here with whatever the subroutine left on the stack.
				case 10:
					this.ResolveMethod(previousManager, activeNode, ref namesInstance, outputInstance);
					break;
				case 12:
					if (i + 1 >= currentCancel.Length)
					{
						return;
					}
					// Escape byte 12 selects a second operator table; the following byte is always
					// consumed, even when it matches no case.
					switch (currentCancel[i + 1])
					{
					case 3:
						this.AttachMenu(activeNode);
						break;
					case 4:
						this.SelectToolbar(activeNode);
						break;
					case 5:
						this.DisposeActivity(activeNode);
						break;
					case 9:
						this.RemoveIcon(activeNode);
						break;
					case 10:
						this.BatchBuildDialog(activeNode);
						break;
					case 11:
						this.OrderImage(activeNode);
						break;
					case 12:
						this.ViewBuilder(activeNode);
						break;
					case 14:
						this.ListPartition(activeNode);
						break;
					case 15:
						this.CheckPlugin(activeNode);
						break;
					case 18:
						this.EditMenuItem(activeNode);
						break;
					case 20:
						this.Uncheck(activeNode);
						break;
					case 21:
						this.GenerateTextFile(activeNode);
						break;
					case 22:
						this.DisableSolution(activeNode);
						break;
					case 23:
						this.ExitAspect(activeNode);
						break;
					case 24:
						this.RebuildIcon(activeNode);
						break;
					case 26:
						this.SplitWindow(activeNode);
						break;
					case 27:
						this.ResolvePane(activeNode);
						break;
					case 28:
						this.ReduceXmlFile(activeNode);
						break;
					case 29:
						this.CloneView(activeNode);
						break;
					case 30:
						this.SortBuilder(activeNode);
						break;
					case 34:
						// Escape codes 34 to 37 draw curves; the other escape codes work only on
						// the stack or the store.
						this.UnregisterProcess(activeNode, outputInstance);
						break;
					case 35:
						this.OpenPath(activeNode, outputInstance);
						break;
					case 36:
						this.TestAddin(activeNode, outputInstance);
						break;
					case 37:
						this.ToggleStore(activeNode, outputInstance);
						break;
					}
					i++;
					break;
				// An accented glyph is drawn only when at least four operands are waiting.
				// Otherwise nothing happens, and the loop goes on with any bytes that follow.
				case 14:
					this.OrderStub(previousManager, activeNode, ref namesInstance, outputInstance);
					break;
				case 18:
					this.ExitForm(activeNode, ref namesInstance, ref bitmap);
					break;
				case 19:
					// Mask operators return how many mask bytes follow so the loop can step over
					// them.
					i += this.HidePane(activeNode, ref namesInstance, ref bitmap);
					break;
				case 20:
					i += this.SortOutline(activeNode, ref namesInstance, ref bitmap);
					break;
				case 21:
					this.ConnectDirectory(activeNode, outputInstance, ref bitmap);
					break;
				case 22:
					this.ResolveProcess(activeNode, outputInstance, ref bitmap);
					break;
				case 23:
					this.EditEditor(activeNode, ref namesInstance, ref bitmap);
					break;
				case 24:
					this.TestEditor(activeNode, outputInstance);
					break;
				case 25:
					this.ChangeOutline(activeNode, outputInstance);
					break;
				case 26:
					this.AllocateDomain(activeNode, outputInstance);
					break;
				case 27:
					this.AllocateConnection(activeNode, outputInstance);
					break;
				// Differs from byte 10 only in the lookup: UnregisterCommand gets the popped
				// number without the value from JoinDomain.
				case 29:
					this.EditOptions(previousManager, activeNode, ref namesInstance, outputInstance);
					break;
				case 30:
					this.BuildDomain(activeNode, outputInstance);
					break;
				case 31:
					this.DisconnectBookmark(activeNode, outputInstance);
					break;
				}
			}
		}

		/// <summary>
		/// Serves bytes 1 and 18. namesInstance ends up holding the total stem count, which later
		/// sizes the hint masks. Example: with the flag set and 5 operands, one width is removed
		/// and two stems are counted.
		/// </summary>
		private void ExitForm(CharStringOperandStack currentCancel, ref int previousManager, ref bool activeNode)
		{
			// The first stack-clearing operator may carry a leading width value; an odd operand
			// count means it is there, and it is discarded once.
			if (activeNode && currentCancel.SplitControl % 2 == 1)
			{
				// The removed width value is not kept.
				currentCancel.SortOutline();
				activeNode = false;
			}
			// Operands are consumed in pairs, each pair counting one stem toward namesInstance.
			while (currentCancel.SplitControl > 0)
			{
				previousManager++;
				currentCancel.HidePane();
				currentCancel.HidePane();
			}
		}

		/// <summary>
		/// Same steps as ExitForm. It serves bytes 3 and 23 and the stems left before a mask, so
		/// all these counts add into the same namesInstance total.
		/// </summary>
		private void EditEditor(CharStringOperandStack currentCancel, ref int previousManager, ref bool activeNode)
		{
			if (activeNode && currentCancel.SplitControl % 2 == 1)
			{
				currentCancel.SortOutline();
				activeNode = false;
			}
			while (currentCancel.SplitControl > 0)
			{
				previousManager++;
				currentCancel.HidePane();
				currentCancel.HidePane();
			}
		}

		/// <summary>
		/// Returns how many mask bytes follow the operator byte. SplitControl adds this to i, so
		/// those bytes are never decoded as numbers or operators.
		/// </summary>
		private int HidePane(CharStringOperandStack currentCancel, ref int previousManager, ref bool activeNode)
		{
			int num = 0;
			if (currentCancel.SplitControl > 0)
			{
				// Operands still on the stack at a mask are more stem pairs, and they are counted
				// before the mask size is worked out.
				this.EditEditor(currentCancel, ref previousManager, ref activeNode);
			}
			// With no stems counted the result stays 0 and no bytes are skipped.
			if (previousManager > 0)
			{
				// Mask length is one bit per stem rounded up to whole bytes: 9 stems need
				// (9-1)/8+1 = 2 bytes.
				num = (previousManager - 1) / 8 + 1;
			}
			currentCancel.ConnectDirectory();
			return num;
		}

		/// <summary>
		/// Same steps as HidePane, for byte 20; its mask bytes are skipped the same way.
		/// </summary>
		private int SortOutline(CharStringOperandStack currentCancel, ref int previousManager, ref bool activeNode)
		{
			int num = 0;
			if (currentCancel.SplitControl > 0)
			{
				this.EditEditor(currentCancel, ref previousManager, ref activeNode);
			}
			if (previousManager > 0)
			{
				num = (previousManager - 1) / 8 + 1;
			}
			currentCancel.ConnectDirectory();
			return num;
		}

		/// <summary>
		/// Moves by an x and a y offset taken in turn. Example: three operands with the flag set
		/// give a width, then dx, then dy.
		/// </summary>
		private void ConnectDirectory(CharStringOperandStack currentCancel, GraphicPath previousManager, ref bool activeNode)
		{
			// With two coordinates expected, an extra leading operand is the width; the
			// one-coordinate moves below test for an even count instead.
			if (activeNode && currentCancel.SplitControl % 2 == 1)
			{
				double num = currentCancel.SortOutline();
				activeNode = false;
			}
			double num2 = currentCancel.SortOutline();
			double num3 = currentCancel.SortOutline();
			previousManager.AllocateDomain(num2, num3);
			// Any operands beyond the pair are dropped by this clear.
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Horizontal move by one offset. Two operands with the flag set mean the first is the
		/// width.
		/// </summary>
		private void ResolveProcess(CharStringOperandStack currentCancel, GraphicPath previousManager, ref bool activeNode)
		{
			if (activeNode && currentCancel.SplitControl % 2 == 0)
			{
				double num = currentCancel.SortOutline();
				activeNode = false;
			}
			double num2 = currentCancel.SortOutline();
			previousManager.AllocateDomain(num2, 0.0);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Vertical move, mirroring ResolveProcess with the offset on y.
		/// </summary>
		private void ChangeVector(CharStringOperandStack currentCancel, GraphicPath previousManager, ref bool activeNode)
		{
			if (activeNode && currentCancel.SplitControl % 2 == 0)
			{
				currentCancel.SortOutline();
				activeNode = false;
			}
			double num = currentCancel.SortOutline();
			previousManager.AllocateDomain(0.0, num);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Draws one line per operand pair. With 5 operands, two lines are drawn and the last
		/// operand is dropped by the clear.
		/// </summary>
		private void GenerateBookmark(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			while (currentCancel.SplitControl >= 2)
			{
				double num = currentCancel.SortOutline();
				double num2 = currentCancel.SortOutline();
				previousManager.BuildDomain(num, num2);
			}
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Three operands a, b, c draw a by 0, then 0 by b, then c by 0. Each branch takes operands
		/// until the stack is empty, so no clear follows.
		/// </summary>
		private void ReduceReference(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			// Alternating lines: an odd count starts with a horizontal segment, an even count
			// pairs horizontal then vertical.
			if (currentCancel.SplitControl % 2 == 1)
			{
				double num = currentCancel.SortOutline();
				previousManager.BuildDomain(num, 0.0);
				while (currentCancel.SplitControl > 0)
				{
					double num2 = currentCancel.SortOutline();
					previousManager.BuildDomain(0.0, num2);
					num = currentCancel.SortOutline();
					previousManager.BuildDomain(num, 0.0);
				}
				return;
			}
			while (currentCancel.SplitControl > 0)
			{
				double num = currentCancel.SortOutline();
				previousManager.BuildDomain(num, 0.0);
				double num3 = currentCancel.SortOutline();
				previousManager.BuildDomain(0.0, num3);
			}
		}

		/// <summary>
		/// Three operands a, b, c draw 0 by a, then b by 0, then 0 by c. Like ReduceReference, it
		/// empties the stack by itself.
		/// </summary>
		private void EnableOutline(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			// Same as the previous routine with vertical and horizontal swapped.
			if (currentCancel.SplitControl % 2 == 1)
			{
				double num = currentCancel.SortOutline();
				previousManager.BuildDomain(0.0, num);
				while (currentCancel.SplitControl > 0)
				{
					double num2 = currentCancel.SortOutline();
					previousManager.BuildDomain(num2, 0.0);
					num = currentCancel.SortOutline();
					previousManager.BuildDomain(0.0, num);
				}
				return;
			}
			while (currentCancel.SplitControl > 0)
			{
				double num = currentCancel.SortOutline();
				previousManager.BuildDomain(0.0, num);
				double num4 = currentCancel.SortOutline();
				previousManager.BuildDomain(num4, 0.0);
			}
		}

		/// <summary>
		/// Each group of six goes to OpenPath in the order taken, so 12 operands draw two curves.
		/// </summary>
		private void UnregisterServer(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			// Each curve uses six operands; leftovers below six are dropped by the clear.
			while (currentCancel.SplitControl >= 6)
			{
				double previousManager2 = currentCancel.SortOutline();
				double activeNode = currentCancel.SortOutline();
				double namesInstance = currentCancel.SortOutline();
				double outputInstance = currentCancel.SortOutline();
				double containerMap = currentCancel.SortOutline();
				double keywordsToken = currentCancel.SortOutline();
				previousManager.OpenPath(previousManager2, activeNode, namesInstance, outputInstance, containerMap, keywordsToken);
			}
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Example: 14 operands draw two curves from twelve, and the remaining two form the line.
		/// </summary>
		private void TestEditor(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			// Curves are drawn while at least eight operands remain, so the last two always form a
			// closing line.
			while (currentCancel.SplitControl >= 8)
			{
				double previousManager2 = currentCancel.SortOutline();
				double activeNode = currentCancel.SortOutline();
				double namesInstance = currentCancel.SortOutline();
				double outputInstance = currentCancel.SortOutline();
				double containerMap = currentCancel.SortOutline();
				double keywordsToken = currentCancel.SortOutline();
				previousManager.OpenPath(previousManager2, activeNode, namesInstance, outputInstance, containerMap, keywordsToken);
			}
			double width = currentCancel.SortOutline();
			double height = currentCancel.SortOutline();
			previousManager.BuildDomain(width, height);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Example: 10 operands draw two lines, and the last six form the curve.
		/// </summary>
		private void ChangeOutline(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			// Lines are drawn while eight or more remain, leaving exactly six for the final curve.
			while (currentCancel.SplitControl >= 8)
			{
				double activeNode = currentCancel.SortOutline();
				double namesInstance = currentCancel.SortOutline();
				previousManager.BuildDomain(activeNode, namesInstance);
			}
			double previousManager2 = currentCancel.SortOutline();
			double activeNode2 = currentCancel.SortOutline();
			double namesInstance2 = currentCancel.SortOutline();
			double outputInstance = currentCancel.SortOutline();
			double containerMap = currentCancel.SortOutline();
			double keywordsToken = currentCancel.SortOutline();
			previousManager.OpenPath(previousManager2, activeNode2, namesInstance2, outputInstance, containerMap, keywordsToken);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Each curve takes four operands and passes them as x0, a, b, c, 0, d, so its end has no x
		/// offset. Example: five operands e, a, b, c, d draw one curve e, a, b, c, 0, d. Leftovers
		/// below four are cleared.
		/// </summary>
		private void AllocateDomain(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			double x0 = 0.0;
			// An odd count supplies an extra first-curve offset used only for that curve and reset
			// to zero afterwards.
			if (currentCancel.SplitControl % 2 == 1)
			{
				x0 = currentCancel.SortOutline();
			}
			while (currentCancel.SplitControl >= 4)
			{
				double previousManager2 = currentCancel.SortOutline();
				double activeNode = currentCancel.SortOutline();
				double namesInstance = currentCancel.SortOutline();
				double outputInstance = currentCancel.SortOutline();
				previousManager.OpenPath(x0, previousManager2, activeNode, namesInstance, 0.0, outputInstance);
				x0 = 0.0;
			}
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Counterpart of AllocateDomain with the axes swapped. Each curve is a, y0, b, c, d, 0,
		/// and an odd count supplies y0 for the first curve only.
		/// </summary>
		private void AllocateConnection(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			double containerMap = 0.0;
			if (currentCancel.SplitControl % 2 == 1)
			{
				containerMap = currentCancel.SortOutline();
			}
			while (currentCancel.SplitControl >= 4)
			{
				double previousManager2 = currentCancel.SortOutline();
				double activeNode = currentCancel.SortOutline();
				double namesInstance = currentCancel.SortOutline();
				double outputInstance = currentCancel.SortOutline();
				previousManager.OpenPath(previousManager2, containerMap, activeNode, namesInstance, outputInstance, 0.0);
				containerMap = 0.0;
			}
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Curves alternate between vertical and horizontal starts. Example: 13 operands take the
		/// first branch. One curve uses four, the loop draws one more from four, then it finds
		/// exactly five left, takes the extra and ends with a curve from the last four.
		/// </summary>
		private void BuildDomain(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			int splitControl = currentCancel.SplitControl;
			// Counts of 4 or 5 modulo 8 start with a vertical tangent; counts of 0 or 1 modulo 8
			// start horizontally. A count of 5 adds a final extra offset.
			if ((splitControl - 4) % 8 == 0 || (splitControl - 4) % 8 == 1)
			{
				double height = 0.0;
				if (splitControl == 5)
				{
					// The extra is removed with HidePane, not SortOutline, before the four curve
					// operands are taken.
					height = currentCancel.HidePane();
				}
				previousManager.OpenPath(0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), height);
				while (currentCancel.SplitControl >= 8)
				{
					previousManager.OpenPath(currentCancel.SortOutline(), 0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), 0.0, currentCancel.SortOutline());
					height = ((currentCancel.SplitControl == 5) ? currentCancel.HidePane() : 0.0);
					previousManager.OpenPath(0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), height);
				}
			}
			else if (splitControl % 8 == 0 || splitControl % 8 == 1)
			{
				while (currentCancel.SplitControl >= 8)
				{
					previousManager.OpenPath(0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), 0.0);
					double height2 = (currentCancel.SplitControl == 5) ? currentCancel.HidePane() : 0.0;
					previousManager.OpenPath(currentCancel.SortOutline(), 0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), height2, currentCancel.SortOutline());
				}
			}
			// Counts that fit neither branch, such as 2, 3, 6 or 7, draw nothing and are just
			// cleared here.
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Mirror of BuildDomain. The first branch starts with a horizontal tangent and the
		/// modulo-8 branch with a vertical one, and the extra value becomes the final x offset
		/// instead of y.
		/// </summary>
		private void DisconnectBookmark(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			int splitControl = currentCancel.SplitControl;
			if ((splitControl - 4) % 8 == 0 || (splitControl - 4) % 8 == 1)
			{
				double height = 0.0;
				if (splitControl == 5)
				{
					height = currentCancel.HidePane();
				}
				previousManager.OpenPath(currentCancel.SortOutline(), 0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), height, currentCancel.SortOutline());
				while (currentCancel.SplitControl >= 8)
				{
					previousManager.OpenPath(0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), 0.0);
					height = ((currentCancel.SplitControl == 5) ? currentCancel.HidePane() : 0.0);
					previousManager.OpenPath(currentCancel.SortOutline(), 0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), height, currentCancel.SortOutline());
				}
			}
			else if (splitControl % 8 == 0 || splitControl % 8 == 1)
			{
				while (currentCancel.SplitControl >= 8)
				{
					previousManager.OpenPath(currentCancel.SortOutline(), 0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), 0.0, currentCancel.SortOutline());
					double height2 = (currentCancel.SplitControl == 5) ? currentCancel.HidePane() : 0.0;
					previousManager.OpenPath(0.0, currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), currentCancel.SortOutline(), height2);
				}
			}
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Draws two six-value curves from twelve operands. A thirteenth operand, if present, is
		/// left for the clear and does not affect the path.
		/// </summary>
		private void OpenPath(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			double previousManager2 = currentCancel.SortOutline();
			double activeNode = currentCancel.SortOutline();
			double namesInstance = currentCancel.SortOutline();
			double outputInstance = currentCancel.SortOutline();
			double containerMap = currentCancel.SortOutline();
			double keywordsToken = currentCancel.SortOutline();
			previousManager.OpenPath(previousManager2, activeNode, namesInstance, outputInstance, containerMap, keywordsToken);
			previousManager2 = currentCancel.SortOutline();
			activeNode = currentCancel.SortOutline();
			namesInstance = currentCancel.SortOutline();
			outputInstance = currentCancel.SortOutline();
			containerMap = currentCancel.SortOutline();
			keywordsToken = currentCancel.SortOutline();
			previousManager.OpenPath(previousManager2, activeNode, namesInstance, outputInstance, containerMap, keywordsToken);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Seven operands give two curves whose start and end offsets are all horizontal. The
		/// second curve's middle y offset is the negative of the first's, so a rise of 10 is undone
		/// by -10 and the path ends at its starting height.
		/// </summary>
		private void UnregisterProcess(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			double previousManager2 = currentCancel.SortOutline();
			double activeNode = currentCancel.SortOutline();
			double namesInstance = currentCancel.SortOutline();
			double outputInstance = currentCancel.SortOutline();
			double containerMap = currentCancel.SortOutline();
			double keywordsToken = currentCancel.SortOutline();
			double childHandler = currentCancel.SortOutline();
			previousManager.OpenPath(previousManager2, 0.0, activeNode, namesInstance, outputInstance, 0.0);
			previousManager.OpenPath(containerMap, 0.0, keywordsToken, -namesInstance, childHandler, 0.0);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Example: x offsets summing to 30 and y offsets to 5 make the last operand an x offset
		/// and set y to -5, bringing the end back to the start height.
		/// </summary>
		private void ToggleStore(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			double previousManager2 = currentCancel.SortOutline();
			double num = currentCancel.SortOutline();
			double activeNode = currentCancel.SortOutline();
			double num2 = currentCancel.SortOutline();
			double namesInstance = currentCancel.SortOutline();
			double outputInstance = currentCancel.SortOutline();
			double containerMap = currentCancel.SortOutline();
			double num3 = currentCancel.SortOutline();
			double keywordsToken = currentCancel.SortOutline();
			double childHandler = currentCancel.SortOutline();
			// Sums of the five x and five y offsets decide whether the last single operand moves
			// along x or y, whichever axis moved further.
			double num4 = previousManager2 + activeNode + namesInstance + containerMap + keywordsToken;
			double num5 = num + num2 + outputInstance + num3 + childHandler;
			double num6 = currentCancel.SortOutline();
			double num7 = 0.0;
			double num8 = 0.0;
			if (Math.Abs(num4) > Math.Abs(num5))
			{
				num7 = num6;
				num8 = -num5;
			}
			else
			{
				num7 = -num4;
				num8 = num6;
			}
			previousManager.OpenPath(previousManager2, num, activeNode, num2, namesInstance, outputInstance);
			previousManager.OpenPath(containerMap, num3, keywordsToken, childHandler, num7, num8);
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// Nine operands. The second curve's final y offset is minus the sum of the three y offsets
		/// drawn before it, so the path ends at its starting height.
		/// </summary>
		private void TestAddin(CharStringOperandStack currentCancel, GraphicPath previousManager)
		{
			double previousManager2 = currentCancel.SortOutline();
			double num = currentCancel.SortOutline();
			double activeNode = currentCancel.SortOutline();
			double num2 = currentCancel.SortOutline();
			double namesInstance = currentCancel.SortOutline();
			double num3 = currentCancel.SortOutline();
			double outputInstance = currentCancel.SortOutline();
			double containerMap = currentCancel.SortOutline();
			double keywordsToken = currentCancel.SortOutline();
			previousManager.OpenPath(previousManager2, num, activeNode, num2, namesInstance, 0.0);
			previousManager.OpenPath(num3, 0.0, outputInstance, containerMap, keywordsToken, -(num + num2 + containerMap));
			currentCancel.ConnectDirectory();
		}

		/// <summary>
		/// currentCancel is the value from JoinDomain. It is forwarded so that subroutine calls
		/// inside either part use the same lookup.
		/// </summary>
		private void OrderStub(int currentCancel, CharStringOperandStack previousManager, ref int activeNode, GraphicPath namesInstance)
		{
			byte[] array = null;
			byte[] array2 = null;
			double width = 0.0;
			double height = 0.0;
			// Accented glyph: four trailing operands give the accent offset and two codes that are
			// mapped to glyph programs.
			this.ClearBitmap(previousManager, out array, out array2, out width, out height);
			if (array != null && array2 != null)
			{
				// The base glyph is drawn first, then the path is offset and the stem count reset
				// before the accent is run.
				this.RunNested(array2, currentCancel, previousManager, ref activeNode, namesInstance);
				namesInstance.ChangeOutline(width, height);
				activeNode = 0;
				this.RunNested(array, currentCancel, previousManager, ref activeNode, namesInstance);
			}
		}

		private void RunNested(byte[] currentCancel, int previousManager, CharStringOperandStack activeNode, ref int namesInstance, GraphicPath outputInstance)
		{
			// Nesting is capped at ten levels so self-referencing subroutines cannot recurse
			// without end.
			if (this.callDepth >= 10)
			{
				// Calls beyond the cap return without running, leaving the stack as it was.
				return;
			}
			this.callDepth++;
			try
			{
				this.SplitControl(currentCancel, previousManager, activeNode, ref namesInstance, outputInstance);
			}
			finally
			{
				// Because this runs in finally, an exception deep inside a subroutine still
				// unwinds the count.
				this.callDepth--;
			}
		}

		private void ClearBitmap(CharStringOperandStack currentCancel, out byte[] previousManager, out byte[] activeNode, out double namesInstance, out double outputInstance)
		{
			int num = 0;
			int num2 = 0;
			// Both arrays start null and both offsets zero, so with fewer than four operands the
			// caller finds null arrays and draws nothing.
			previousManager = (activeNode = null);
			namesInstance = (outputInstance = 0.0);
			if (currentCancel.SplitControl >= 4)
			{
				// Anything beyond the last four operands is discarded, so a leading width does not
				// shift the codes.
				while (currentCancel.SplitControl >= 5)
				{
					double containerMap = currentCancel.SortOutline();
				}
				namesInstance = currentCancel.SortOutline();
				outputInstance = currentCancel.SortOutline();
				// Of the last four operands, the first two are the offset. The third becomes the
				// base code and the fourth the accent code. Each is truncated to int and mapped
				// through FindStore before its bytes are fetched.
				num2 = (int)currentCancel.SortOutline();
				num = (int)currentCancel.SortOutline();
				num = this.previousManager.FindStore(num);
				previousManager = this.previousManager.DisposeDevice(num);
				num2 = this.previousManager.FindStore(num2);
				activeNode = this.previousManager.DisposeDevice(num2);
			}
		}

		/// <summary>
		/// The popped value is truncated to int. If AllocateMenu returns null nothing runs, but the
		/// number has still been consumed.
		/// </summary>
		private void ResolveMethod(int currentCancel, CharStringOperandStack previousManager, ref int activeNode, GraphicPath namesInstance)
		{
			// The subroutine number comes off the stack and is passed to the lookup along with the
			// local or global choice.
			int globalSubrBias = (int)previousManager.HidePane();
			byte[] array = this.previousManager.AllocateMenu(currentCancel, globalSubrBias, true);
			if (array != null)
			{
				this.RunNested(array, currentCancel, previousManager, ref activeNode, namesInstance);
			}
		}

		/// <summary>
		/// Same as ResolveMethod, except that the lookup is UnregisterCommand.
		/// </summary>
		private void EditOptions(int currentCancel, CharStringOperandStack previousManager, ref int activeNode, GraphicPath namesInstance)
		{
			int globalSubrBias = (int)previousManager.HidePane();
			byte[] array = this.previousManager.UnregisterCommand(globalSubrBias, true);
			if (array != null)
			{
				this.RunNested(array, currentCancel, previousManager, ref activeNode, namesInstance);
			}
		}

		/// <summary>
		/// Pushes 1 only when both popped values are nonzero, and 0 otherwise.
		/// </summary>
		private void AttachMenu(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			// Both operands are popped before testing so the stack stays balanced whichever branch
			// runs.
			if (currentCancel.HidePane() != 0.0 && num != 0.0)
			{
				currentCancel.ExitForm(1.0);
			}
			else
			{
				currentCancel.ExitForm(0.0);
			}
		}

		/// <summary>
		/// Pushes 1 when either popped value is nonzero; only two zeros give 0.
		/// </summary>
		private void SelectToolbar(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			if (currentCancel.HidePane() != 0.0 || num != 0.0)
			{
				currentCancel.ExitForm(1.0);
			}
			else
			{
				currentCancel.ExitForm(0.0);
			}
		}

		/// <summary>
		/// A zero operand pushes 1; any other value pushes 0.
		/// </summary>
		private void DisposeActivity(CharStringOperandStack currentCancel)
		{
			if (currentCancel.HidePane() != 0.0)
			{
				currentCancel.ExitForm(0.0);
			}
			else
			{
				currentCancel.ExitForm(1.0);
			}
		}

		/// <summary>
		/// Uses exact double equality, so 0.5 and 0.5000001 compare unequal and push 0.
		/// </summary>
		private void CheckPlugin(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			if (currentCancel.HidePane() == num)
			{
				currentCancel.ExitForm(1.0);
			}
			else
			{
				currentCancel.ExitForm(0.0);
			}
		}

		/// <summary>
		/// Always pops four values and pushes one, shrinking the stack by three.
		/// </summary>
		private void DisableSolution(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			double num2 = currentCancel.HidePane();
			double num3 = currentCancel.HidePane();
			double num4 = currentCancel.HidePane();
			// The second pop is the first pushed operand, so the comparison is first <= second;
			// the result picks the third or fourth pushed value.
			if (num2 <= num)
			{
				currentCancel.ExitForm(num4);
			}
			else
			{
				currentCancel.ExitForm(num3);
			}
		}

		/// <summary>
		/// The index is popped first, then the value. An index of 64 or more is dropped, because
		/// the slots run from 0 to 63.
		/// </summary>
		private void Uncheck(CharStringOperandStack currentCancel)
		{
			int num = (int)currentCancel.HidePane();
			double x = currentCancel.HidePane();
			// Indexes outside the 64-slot store are ignored; the popped value is lost.
			if (num >= 0 && num < this.activeNode.Length)
			{
				this.activeNode[num] = x;
			}
		}

		/// <summary>
		/// Slots never written read as 0, the value the array holds from its creation.
		/// </summary>
		private void GenerateTextFile(CharStringOperandStack currentCancel)
		{
			int num = (int)currentCancel.HidePane();
			// An out-of-range index pushes nothing, so the stack is one shorter than expected.
			if (num >= 0 && num < this.activeNode.Length)
			{
				currentCancel.ExitForm(this.activeNode[num]);
			}
		}

		/// <summary>
		/// Absolute value, so -3 becomes 3.
		/// </summary>
		private void RemoveIcon(CharStringOperandStack currentCancel)
		{
			double x = currentCancel.HidePane();
			currentCancel.ExitForm(Math.Abs(x));
		}

		/// <summary>
		/// Pushes the sum of the two popped values.
		/// </summary>
		private void BatchBuildDialog(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			double num2 = currentCancel.HidePane();
			currentCancel.ExitForm(num2 + num);
		}

		/// <summary>
		/// Pushes the value popped second minus the value popped first. With 7 under 2 on top, the
		/// result is 5.
		/// </summary>
		private void OrderImage(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			double num2 = currentCancel.HidePane();
			currentCancel.ExitForm(num2 - num);
		}

		/// <summary>
		/// The dividend is the value popped second and the divisor the value popped first.
		/// </summary>
		private void ViewBuilder(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			double num2 = currentCancel.HidePane();
			// Division by zero yields zero instead of infinity or NaN.
			if (num == 0.0)
			{
				currentCancel.ExitForm(0.0);
			}
			else
			{
				currentCancel.ExitForm(num2 / num);
			}
		}

		/// <summary>
		/// Pushes the negated value.
		/// </summary>
		private void ListPartition(CharStringOperandStack currentCancel)
		{
			double x = currentCancel.HidePane();
			currentCancel.ExitForm(-x);
		}

		/// <summary>
		/// A new Random is created on each call, and the value is narrowed to float before it is
		/// pushed.
		/// </summary>
		private void ExitAspect(CharStringOperandStack currentCancel)
		{
			// Zero is replaced by one so the result always lies in (0, 1].
			double glyphDefinition = (float)new Random().NextDouble();
			if (glyphDefinition == 0.0)
			{
				glyphDefinition = 1.0;
			}
			currentCancel.ExitForm(glyphDefinition);
		}

		/// <summary>
		/// Pushes the product of the two popped values.
		/// </summary>
		private void RebuildIcon(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			double num2 = currentCancel.HidePane();
			currentCancel.ExitForm(num2 * num);
		}

		/// <summary>
		/// The root is narrowed to float, so the square root of 2 is pushed with float precision.
		/// </summary>
		private void SplitWindow(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			// Negative inputs are clamped to zero before the square root.
			if (num < 0.0)
			{
				num = 0.0;
			}
			currentCancel.ExitForm((float)Math.Sqrt(num));
		}

		/// <summary>
		/// Pops one value and discards it.
		/// </summary>
		private void EditMenuItem(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
		}

		/// <summary>
		/// Pushing the two values back in the order they were popped reverses them, which swaps the
		/// top two entries.
		/// </summary>
		private void ReduceXmlFile(CharStringOperandStack currentCancel)
		{
			double num = currentCancel.HidePane();
			double num2 = currentCancel.HidePane();
			currentCancel.ExitForm(num);
			currentCancel.ExitForm(num2);
		}

		/// <summary>
		/// The popped index is truncated to int, and index 0 reads position SplitControl minus 1.
		/// With three values left and index 2, position 0 is copied.
		/// </summary>
		private void CloneView(CharStringOperandStack currentCancel)
		{
			int num = (int)currentCancel.HidePane();
			// Out-of-range indexes copy the top element instead.
			if (num < 0 || num >= currentCancel.SplitControl)
			{
				num = 0;
			}
			currentCancel.ExitForm(currentCancel[currentCancel.SplitControl - num - 1]);
		}

		/// <summary>
		/// The value popped second is passed first, and it must be positive for ChangeVector to be
		/// called.
		/// </summary>
		private void SortBuilder(CharStringOperandStack currentCancel)
		{
			int num = (int)currentCancel.HidePane();
			int num2 = (int)currentCancel.HidePane();
			// A non-positive count leaves the stack untouched after both operands are popped.
			if (num2 > 0)
			{
				currentCancel.ChangeVector(num2, num);
			}
		}

		private void ResolvePane(CharStringOperandStack currentCancel)
		{
			currentCancel.ExitForm(currentCancel.EditEditor());
		}
	}
}
