/*
 * Interprets a glyph's Type 1 charstring bytes and builds its outline as a GraphicPath, which is
 * then scaled and stored in a GlyphDefinition. SortOutline fetches the charstring from the
 * Type1FontProgram, resets the per-glyph state and passes the bytes to ExecuteCharString.
 * ExecuteCharString decodes numbers onto an operand stack and sends each operator byte to a
 * private method, which takes its arguments from that stack and adds moves, lines and curves to
 * the path. Subroutine calls and accented characters re-enter ExecuteCharString with the same
 * stacks and path, so operands left by one charstring are seen by the next. Flex sequences are
 * gathered across several operators through the inFlex, flexPointIndex and flexPoints fields and
 * are drawn as two curves when the sequence ends.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// All mutable state lives in fields shared by every call on one instance, so an instance must
    /// not interpret two glyphs at once. SortOutline resets the flex, accent and subroutine state
    /// for each glyph, while transientArray keeps its values from glyph to glyph.
    /// </summary>
    internal class Type1CharStringInterpreter
    {
        private byte[] workBuffer;
        /// <summary>
        /// Set between the flex-start and flex-end cases of CallOtherSubroutine. While it is set,
        /// the three move-to methods record their offsets into flexPoints instead of moving the
        /// path.
        /// </summary>
        private bool inFlex;
        /// <summary>
        /// Slot in flexPoints that the next move-to fills. Case 2 of CallOtherSubroutine advances
        /// it, and the flex-end case draws curves only when it has reached 7.
        /// </summary>
        private int flexPointIndex;
        /// <summary>
        /// Numbers of the subroutines currently running, each stored as both key and value.
        /// CallSubroutine skips any number already present, so a running subroutine is not entered
        /// again.
        /// </summary>
        private Dictionary<int, int> activeSubroutines;
        /// <summary>
        /// Seven offsets collected during a flex. Slot 0 is added to slot 1 to form the first
        /// control point, slots 2 and 3 finish the first curve, and slots 4 to 6 form the second
        /// curve.
        /// </summary>
        private Mivoza.Pdf.Graphics.PdfPoint[] flexPoints;
        /// <summary>
        /// Nesting count for AccentedCharacter; any call made while the count is 8 or more draws
        /// nothing.
        /// </summary>
        private int accentDepth;
        /// <summary>
        /// Supplies charstrings by glyph code (DisposeDevice), subroutine bytes (ConnectVector) and
        /// the scale divisor (ChangeMenuItem).
        /// </summary>
        private Type1FontProgram fontProgram;
        /// <summary>
        /// Storage used by Put and Get, with 64 slots at indices 0 to 63; SortOutline does not
        /// clear it.
        /// </summary>
        private double[] transientArray;

        internal Type1CharStringInterpreter(Type1FontProgram fontProgram)
        {
            this.fontProgram = fontProgram;
            this.workBuffer = new byte[32];
            this.transientArray = new double[64];
            this.flexPoints = new Mivoza.Pdf.Graphics.PdfPoint[7];
            this.activeSubroutines = new Dictionary<int, int>();
        }

        /// <summary>
        /// A code of 256 or more, or a code for which DisposeDevice returns null, yields an empty
        /// GlyphDefinition with no path.
        /// </summary>
        internal GlyphDefinition SortOutline(int code)
        {
            GlyphDefinition glyph = new GlyphDefinition();
            if (code >= 256)
            {
                return glyph;
            }
            byte[] charString = this.fontProgram.DisposeDevice(code);
            if (charString != null)
            {
                // Resetting this state before each glyph keeps a flex or accent left open by the
                // previous glyph from affecting this one.
                this.activeSubroutines.Clear();
                this.accentDepth = 0;
                this.inFlex = false;
                this.flexPointIndex = 0;
                // The path starts from a single item with ItemCommand 1 and a two-element zero
                // point array; outline commands are appended after it.
                GraphicPathItem startItem = new GraphicPathItem();
                startItem.ItemCommand = 1;
                startItem.Points = new double[2];
                GraphicPath path = new GraphicPath(startItem);
                // The operand stack and the separate stack that CallOtherSubroutine fills and Pop
                // reads are created fresh for each glyph. Both are shared by every nested
                // charstring of that glyph.
                CharStringOperandStack operands = new CharStringOperandStack();
                CharStringOperandStack postScriptStack = new CharStringOperandStack();
                ExecuteCharString(charString, 0, operands, postScriptStack, path, this.activeSubroutines);
                // Divides both axes by ChangeMenuItem with no translation; for example, a
                // ChangeMenuItem of 1000 turns a coordinate of 500 into 0.5.
                PdfMatrix scaleMatrix = new PdfMatrix(1.0 / this.fontProgram.ChangeMenuItem, 0, 0, 1.0 / this.fontProgram.ChangeMenuItem, 0, 0);
                path.ToggleStore(scaleMatrix);
                glyph.FreeReference.Add(path);
            }
            return glyph;
        }

        /// <summary>
        /// Walks the bytes once from left to right. Bytes 32 to 254, and bytes 28 and 255 together
        /// with their following bytes, are numbers pushed with ExitForm. Every other byte is an
        /// operator whose method reads its arguments from operands and usually ends with
        /// ConnectDirectory. Bytes that belong to a number or an escape are skipped by advancing i.
        /// Only a one-byte prefix at the very end returns early; otherwise the loop ends when the
        /// bytes run out, because no operator, endchar and return included, breaks out of it.
        /// </summary>
        private void ExecuteCharString(byte[] charString, int depth, CharStringOperandStack operands, CharStringOperandStack postScriptStack, 
            GraphicPath path, Dictionary<int, int> activeSubroutines)
        {
            bool flag = true;
            int num = 0;
            double number = 0;
            for (int i = 0; i < charString.Length; i++)
            {
                num = charString[i];
                // A single byte from 32 to 246 encodes the byte minus 139, giving -107 to 107; for
                // example, 139 gives 0 and 246 gives 107.
                if (num >= 32 && num <= 246)
                {
                    number = num - 139;
                    operands.ExitForm(number);
                }
                else if (num >= 247 && num <= 250)
                {
                    // Bytes 247 to 250 take one more byte and compute (b0 - 247) * 256 + b1 + 108.
                    // So 247 10 gives 118 and 250 255 gives 1131, covering 108 to 1131.
                    if ((i + 1) < charString.Length)
                    {
                        int num3 = charString[i + 1];
                        number = (((num - 247) * 256) + num3) + 108;
                        operands.ExitForm(number);
                        i++;
                    }
                    else
                    {
                        // A prefix with no following byte calls ConnectDirectory and ends this
                        // charstring, returning control to any caller such as CallSubroutine.
                        operands.ConnectDirectory();
                        return;
                    }
                }
                else if (num >= 251 && num <= 254)
                {
                    // Bytes 251 to 254 mirror the positive range with -(b0 - 251) * 256 - b1 -
                    // 108. So 251 10 gives -118 and 254 255 gives -1131.
                    if ((i + 1) < charString.Length)
                    {
                        int num4 = charString[i + 1];
                        number = ((-(num - 251) * 0x100) - num4) - 108;
                        operands.ExitForm(number);
                        i++;
                    }
                    else
                    {
                        operands.ConnectDirectory();
                        return;
                    }
                }
                else
                {
                    switch (num)
                    {
                        // These operator bytes are consumed with no effect and leave any operands
                        // on the stack for the next operator.
                        case 0:
                        case 2:
                        case 15:
                        case 0x10:
                        case 0x11:
                        case 0x13:
                        case 0x14:
                        case 0x17:
                        case 0x18:
                        case 0x19:
                        case 0x1a:
                        case 0x1b:
                        case 0x1d:
                        {
                            break;
                        }
                        // Stem operators, here and for bytes 3 and 18, only consume their values
                        // and clear the stack; they do not change the path.
                        case 1:
                            {
                                this.HorizontalStem(operands);
                                break;
                            }
                        case 3:
                            {
                                this.VerticalStem(operands);
                                break;
                            }
                        case 4:
                            {
                                this.VerticalMoveTo(operands, path, ref flag);
                                break;
                            }
                        case 5:
                            {
                                this.RelativeLineTo(operands, path);
                                break;
                            }
                        case 6:
                            {
                                this.HorizontalLineTo(operands, path);
                                break;
                            }
                        case 7:
                            {
                                this.VerticalLineTo(operands, path);
                                break;
                            }
                        case 8:
                            {
                                this.RelativeCurveTo(operands, path);
                                break;
                            }
                        case 9:
                            {
                                this.ClosePath(operands, path);
                                break;
                            }
                        case 10:
                            {
                                // A nested subroutine call reuses the same depth value, the same
                                // two stacks and the same path.
                                this.CallSubroutine(depth, operands, postScriptStack, path, activeSubroutines);
                                break;
                            }
                        case 11:
                            {
                                // Return does nothing: a subroutine ends when its bytes run out,
                                // and control then comes back to CallSubroutine.
                                this.Return();
                                break;
                            }
                        case 12:
                            {
                                // Byte 12 is an escape whose next byte selects the operator. The
                                // i++ below always skips that selector byte, even when it matches
                                // no case.
                                if ((i + 1) < charString.Length)
                                {
                                    switch (charString[i + 1])
                                    {
                                        case 1:
                                            {
                                                this.VerticalStem3(operands);
                                                break;
                                            }
                                        case 2:
                                            {
                                                this.HorizontalStem3(operands);
                                                break;
                                            }
                                        case 6:
                                            {
                                                this.AccentedCharacter(operands, postScriptStack, path, activeSubroutines);
                                                break;
                                            }
                                        case 7:
                                            {
                                                this.SidebearingWidth(operands, path);
                                                break;
                                            }
                                        case 12:
                                            {
                                                // Divide lets a charstring build values outside the
                                                // ranges the number encodings can hold directly.
                                                this.Divide(operands);
                                                break;
                                            }
                                        case 0x10:
                                            {
                                                this.CallOtherSubroutine(operands, postScriptStack, path);
                                                break;
                                            }
                                        case 0x11:
                                            {
                                                this.Pop(operands, postScriptStack);
                                                break;
                                            }
                                        case 33:
                                            {
                                                this.SetCurrentPoint(operands, path);
                                                break;
                                            }
                                    }
                                    i++;
                                }
                                else
                                {
                                    // When the escape byte is the last byte, the stack is cleared
                                    // and the loop ends, because no bytes remain.
                                    operands.ConnectDirectory();
                                }
                                break;
                            }
                        case 13:
                            {
                                this.HorizontalSidebearingWidth(operands, path);
                                break;
                            }
                        case 14:
                            {
                                // EndCharacter does not leave the loop, so any bytes after it are
                                // still interpreted.
                                this.EndCharacter(operands, path);
                                break;
                            }
                        case 0x12:
                            {
                                this.HorizontalStem(operands);
                                break;
                            }
                        case 0x15:
                            {
                                this.RelativeMoveTo(operands, path, ref flag);
                                break;
                            }
                        case 0x16:
                            {
                                this.HorizontalMoveTo(operands, path, ref flag);
                                break;
                            }
                        case 30:
                            {
                                this.VerticalHorizontalCurveTo(operands, path);
                                break;
                            }
                        case 0x1f:
                            {
                                this.HorizontalVerticalCurveTo(operands, path);
                                break;
                            }
                        case 0x1c:
                            {
                                // Byte 28 takes two more bytes, read big-endian as a signed 16-bit
                                // value; for example, 0xFF 0x38 gives -200.
                                if ((i + 2) < charString.Length)
                                {
                                    number = (short)((charString[i + 1] << 8) + charString[i + 2]);
                                    operands.ExitForm(number);
                                    i += 2;
                                }
                                else
                                {
                                    // Unlike the one-byte prefixes, a truncated value here does
                                    // not return, so the loop goes on with any remaining byte.
                                    operands.ConnectDirectory();
                                }
                                break;
                            }
                        case 0xff:
                            {
                                // Byte 255 takes four bytes, read big-endian as a signed 32-bit
                                // integer. The shifts by 32 leave an int unchanged, because C#
                                // masks int shift counts to five bits. For example, 00 00 01 F4
                                // gives 500 and FF FF FF 38 gives -200.
                                if ((i + 4) >= charString.Length)
                                {
                                    operands.ConnectDirectory();
                                }
                                else
                                {
                                    number = (((((charString[i + 1] << 0x18) + (charString[i + 2] << 0x10)) + (charString[i + 3] << 8)) + charString[i + 4]) << 32) >> 32;
                                    operands.ExitForm(number);
                                    i += 4;
                                }
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Takes two values with HidePane and discards them before ConnectDirectory, so this stem
        /// never reaches the path.
        /// </summary>
        private void HorizontalStem(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Works like HorizontalStem but reads and drops six values instead of two.
        /// </summary>
        private void HorizontalStem3(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            double num3 = operands.HidePane();
            double num4 = operands.HidePane();
            double num5 = operands.HidePane();
            double num6 = operands.HidePane();
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Also called by HintMask and CounterMask to consume pending values before they compute
        /// their byte count.
        /// </summary>
        private void VerticalStem(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Reads and drops six values, as HorizontalStem3 does.
        /// </summary>
        private void VerticalStem3(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            double num3 = operands.HidePane();
            double num4 = operands.HidePane();
            double num5 = operands.HidePane();
            double num6 = operands.HidePane();
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Returns how many mask bytes hintCount needs, one per eight hints rounded up: 8 hints
        /// give 1, 9 give 2 and 0 gives 0. Any operands present are first consumed through
        /// VerticalStem, and isFirstMove is left unchanged.
        /// </summary>
        private int HintMask(CharStringOperandStack operands, ref int hintCount, ref bool isFirstMove)
        {
            int num = 0;
            if (operands.SplitControl > 0)
            {
                this.VerticalStem(operands);
            }
            if (hintCount > 0)
            {
                num = ((hintCount - 1) / 8) + 1;
            }
            operands.ConnectDirectory();
            return num;
        }

        /// <summary>
        /// Computes the same byte count as HintMask; for example, 17 hints give 3.
        /// </summary>
        private int CounterMask(CharStringOperandStack operands, ref int hintCount, ref bool isFirstMove)
        {
            int num = 0;
            if (operands.SplitControl > 0)
            {
                this.VerticalStem(operands);
            }
            if (hintCount > 0)
            {
                num = ((hintCount - 1) / 8) + 1;
            }
            operands.ConnectDirectory();
            return num;
        }

        /// <summary>
        /// Reads two values and clears the stack without changing the path, so the current point
        /// stays where the preceding commands left it.
        /// </summary>
        private void SetCurrentPoint(CharStringOperandStack operands, GraphicPath path)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ConnectDirectory();
        }

        /// <summary>
        /// The first value taken is not passed on. The second becomes TestEditor's first argument,
        /// with 0 as its second.
        /// </summary>
        private void HorizontalSidebearingWidth(CharStringOperandStack operands, GraphicPath path)
        {
            double x = operands.HidePane();
            double y = operands.HidePane();
            path.TestEditor(y, 0);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes four values. The first two are not passed to the path, and TestEditor receives the
        /// fourth value and then the third.
        /// </summary>
        private void SidebearingWidth(CharStringOperandStack operands, GraphicPath path)
        {
            operands.HidePane();
            double num2 = operands.HidePane();
            double y = operands.HidePane();
            double x = operands.HidePane();
            path.TestEditor(x, y);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// The first value taken is y and the second is x. During a flex whose slot index is in 0
        /// to 6, the pair is stored in flexPoints instead of being drawn; otherwise it goes to
        /// AllocateDomain.
        /// </summary>
        private void RelativeMoveTo(CharStringOperandStack operands, GraphicPath path, ref bool isFirstMove)
        {
            double y = operands.HidePane();
            double x = operands.HidePane();
            // The index check keeps a flex that sends more than seven points from writing past the
            // array; those extra points go to AllocateDomain instead.
            if (this.inFlex && ((this.flexPointIndex >= 0) && (this.flexPointIndex < 7)))
            {
                this.flexPoints[this.flexPointIndex] = new Mivoza.Pdf.Graphics.PdfPoint();
                this.flexPoints[this.flexPointIndex].X = x;
                this.flexPoints[this.flexPointIndex].Y = y;
            }
            else
            {
                path.AllocateDomain(x, y);
            }
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes one value as x with a y of 0, and follows the same flex rule as RelativeMoveTo; a
        /// stored x passes through a float cast.
        /// </summary>
        private void HorizontalMoveTo(CharStringOperandStack operands, GraphicPath path, ref bool isFirstMove)
        {
            double x = operands.HidePane();
            if (this.inFlex && ((this.flexPointIndex >= 0) && (this.flexPointIndex < 7)))
            {
                this.flexPoints[this.flexPointIndex] = new Mivoza.Pdf.Graphics.PdfPoint();
                this.flexPoints[this.flexPointIndex].X = (float)x;
                this.flexPoints[this.flexPointIndex].Y = 0;
            }
            else
            {
                path.AllocateDomain(x, 0);
            }
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes one value as y with an x of 0, and follows the same flex rule as RelativeMoveTo.
        /// </summary>
        private void VerticalMoveTo(CharStringOperandStack operands, GraphicPath path, ref bool isFirstMove)
        {
            double y = operands.HidePane();
            if (this.inFlex && ((this.flexPointIndex >= 0) && (this.flexPointIndex < 7)))
            {
                this.flexPoints[this.flexPointIndex] = new Mivoza.Pdf.Graphics.PdfPoint();
                this.flexPoints[this.flexPointIndex].X = 0;
                this.flexPoints[this.flexPointIndex].Y = y;
            }
            else
            {
                path.AllocateDomain(0, y);
            }
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes y first and then x, and passes them to BuildDomain in x, y order.
        /// </summary>
        private void RelativeLineTo(CharStringOperandStack operands, GraphicPath path)
        {
            double y = operands.HidePane();
            double x = operands.HidePane();
            path.BuildDomain(x, y);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes one value as x and uses 0 for y.
        /// </summary>
        private void HorizontalLineTo(CharStringOperandStack operands, GraphicPath path)
        {
            double x = operands.HidePane();
            path.BuildDomain(x, 0);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes one value as y and uses 0 for x. The stack is not cleared here, so any further
        /// values stay for the next operator.
        /// </summary>
        private void VerticalLineTo(CharStringOperandStack operands, GraphicPath path)
        {
            double y = operands.HidePane();
            path.BuildDomain(0, y);
        }

        /// <summary>
        /// Takes six values and passes them to OpenPath in reverse order: the sixth value taken
        /// becomes the first argument and the first taken becomes the last.
        /// </summary>
        private void RelativeCurveTo(CharStringOperandStack operands, GraphicPath path)
        {
            double x = operands.HidePane();
            double y = operands.HidePane();
            double num3 = operands.HidePane();
            double num4 = operands.HidePane();
            double num5 = operands.HidePane();
            double num6 = operands.HidePane();
            path.OpenPath(num6, num5, num4, num3, y, x);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Repeats while SplitControl is at least 8, and each pass takes six values with
        /// SortOutline to draw one curve. The two values taken after the loop draw a final line.
        /// </summary>
        private void RelativeCurveLine(CharStringOperandStack operands, GraphicPath path)
        {
            while (operands.SplitControl >= 8)
            {
                double x1 = operands.SortOutline();
                double y1 = operands.SortOutline();
                double x2 = operands.SortOutline();
                double y2 = operands.SortOutline();
                double x3 = operands.SortOutline();
                double y3 = operands.SortOutline();
                path.OpenPath(x1, y1, x2, y2, x3, y3);
            }

            double x = operands.SortOutline(); ;
            double y = operands.SortOutline();
            path.BuildDomain(x, y);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Mirrors RelativeCurveLine: it draws two-value lines while SplitControl is at least 8,
        /// then takes six values for one closing curve.
        /// </summary>
        private void RelativeLineCurve(CharStringOperandStack operands, GraphicPath path)
        {
            while (operands.SplitControl >= 8)
            {
                double x = operands.SortOutline();
                double y = operands.SortOutline();
                path.BuildDomain(x, y);
            }

            double x1 = operands.SortOutline();
            double y1 = operands.SortOutline();
            double x2 = operands.SortOutline();
            double y2 = operands.SortOutline();
            double x3 = operands.SortOutline();
            double y3 = operands.SortOutline();
            path.OpenPath(x1, y1, x2, y2, x3, y3);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// An odd SplitControl means one leading value, which becomes the x of the first control
        /// point of the first curve only and is reset to 0 after it. Each pass while SplitControl
        /// is at least 4 takes four values and draws a curve whose end x is 0.
        /// </summary>
        private void VerticalVerticalCurveTo(CharStringOperandStack operands, GraphicPath path)
        {
            double num = 0;
            if ((operands.SplitControl % 2) == 1)
            {
                num = operands.SortOutline();
            }
            while (operands.SplitControl >= 4)
            {
                double num2 = operands.SortOutline();
                double num3 = operands.SortOutline();
                double num4 = operands.SortOutline();
                double num5 = operands.SortOutline();
                path.OpenPath(num, num2, num3, num4, 0, num5);
                num = 0;
            }
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Horizontal counterpart of VerticalVerticalCurveTo: an odd leading value becomes the y of
        /// the first curve's first control point, and each four-value curve ends with a y of 0.
        /// </summary>
        private void HorizontalHorizontalCurveTo(CharStringOperandStack operands, GraphicPath path)
        {
            double num = 0;
            if ((operands.SplitControl % 2) == 1)
            {
                num = operands.SortOutline();
            }
            while (operands.SplitControl >= 4)
            {
                double num2 = operands.SortOutline();
                double num3 = operands.SortOutline();
                double num4 = operands.SortOutline();
                double num5 = operands.SortOutline();
                path.OpenPath(num2, num, num3, num4, num5, 0);
                num = 0;
            }
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes four values. For values taken as 5, 4, 3, 2 the call is OpenPath(0, 2, 3, 4, 5,
        /// 0), so the first control point has x 0 and the end point has y 0.
        /// </summary>
        private void VerticalHorizontalCurveTo(CharStringOperandStack operands, GraphicPath path)
        {
            double y = operands.HidePane();
            double num2 = operands.HidePane();
            double num3 = operands.HidePane();
            double num4 = operands.HidePane();
            path.OpenPath(0, num4, num3, num2, y, 0);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Uses the same layout turned: for values taken as 5, 4, 3, 2 the call is OpenPath(2, 0,
        /// 3, 4, 0, 5), so the first control point has y 0 and the end point has x 0.
        /// </summary>
        private void HorizontalVerticalCurveTo(CharStringOperandStack operands, GraphicPath path)
        {
            double y = operands.HidePane();
            double num2 = operands.HidePane();
            double num3 = operands.HidePane();
            double num4 = operands.HidePane();
            path.OpenPath(num4, 0, num3, num2, 0, y);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes twelve values in order with SortOutline and draws two curves of six values each.
        /// </summary>
        private void Flex(CharStringOperandStack operands, GraphicPath path)
        {
            double x1 = operands.SortOutline();
            double y1 = operands.SortOutline();
            double x2 = operands.SortOutline();
            double y2 = operands.SortOutline();
            double x3 = operands.SortOutline();
            double y3 = operands.SortOutline();
            path.OpenPath(x1, y1, x2, y2, x3, y3);
            x1 = operands.SortOutline();
            y1 = operands.SortOutline();
            x2 = operands.SortOutline();
            y2 = operands.SortOutline();
            x3 = operands.SortOutline();
            y3 = operands.SortOutline();
            path.OpenPath(x1, y1, x2, y2, x3, y3);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes seven values and draws two curves. Every y argument is 0 except the first curve's
        /// second control y, which is the third value taken.
        /// </summary>
        private void HorizontalFlex(CharStringOperandStack operands, GraphicPath path)
        {
            double x1 = operands.SortOutline();
            double num2 = operands.SortOutline();
            double x2 = operands.SortOutline();
            double num4 = operands.SortOutline();
            double x3 = operands.SortOutline();
            double num6 = operands.SortOutline();
            double num7 = operands.SortOutline();
            path.OpenPath(x1, 0, num2, x2, num4, 0);
            path.OpenPath(x3, 0, num6, 0, num7, 0);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// The first ten values form the first five points of two curves. Their x and y sums decide
        /// where the eleventh value goes: to the end x when the x sum is larger in magnitude,
        /// otherwise to the end y. For example, sums of 50 and -10 put it in x, and equal
        /// magnitudes put it in y.
        /// </summary>
        private void Flex1(CharStringOperandStack operands, GraphicPath path)
        {
            double num = operands.SortOutline();
            double num2 = operands.SortOutline();
            double num3 = operands.SortOutline();
            double num4 = operands.SortOutline();
            double num5 = operands.SortOutline();
            double num6 = operands.SortOutline();
            double num7 = operands.SortOutline();
            double num8 = operands.SortOutline();
            double num9 = operands.SortOutline();
            double num10 = operands.SortOutline();
            double num11 = ((((num + num3) + num5) + num7) + num9);
            double num12 = ((((num2 + num4) + num6) + num8) + num10);
            double num13 = operands.SortOutline();
            double x = 0;
            double y = 0;
            if (Math.Abs(num11) > Math.Abs(num12))
            {
                x = num13;
            }
            else
            {
                y = num13;
            }
            path.OpenPath(num, num2, num3, num4, num5, num6);
            path.OpenPath(num7, num8, num9, num10, x, y);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// Takes nine values: five for the first curve, whose end y is 0, and four for the second
        /// curve, which has y 0 at its first control point and at its end.
        /// </summary>
        private void HorizontalFlex1(CharStringOperandStack operands, GraphicPath path)
        {
            double x1 = operands.SortOutline();
            double num2 = operands.SortOutline();
            double x2 = operands.SortOutline();
            double num4 = operands.SortOutline();
            double x3 = operands.SortOutline();
            double y1 = operands.SortOutline(); ;
            double y2 = operands.SortOutline(); ;
            double y3 = operands.SortOutline(); ;
            path.OpenPath(x1, num2, x2, num4, x3, 0);
            path.OpenPath(y1, 0, y2, y3, operands.SortOutline(), 0);
            operands.ConnectDirectory();
        }

        /// <summary>
        /// ClosePath and EndCharacter both only call EnableOutline, and operands stay on the stack.
        /// </summary>
        private void ClosePath(CharStringOperandStack operands, GraphicPath path)
        {
            path.EnableOutline();
        }

        private void EndCharacter(CharStringOperandStack operands, GraphicPath path)
        {
            path.EnableOutline();
        }

        /// <summary>
        /// Draws the base charstring, calls ChangeOutline with the accent offset, then draws the
        /// accent charstring into the same path. Nothing is drawn unless both lookups succeed. Each
        /// call raises accentDepth, so nested accents run at most seven levels deep.
        /// </summary>
        private void AccentedCharacter(CharStringOperandStack operands, CharStringOperandStack postScriptStack, GraphicPath path, Dictionary<int, int> activeSubroutines)
        {
            this.accentDepth++;
            // This early return skips the decrement below, so once the limit is reached the count
            // stays high until SortOutline resets it for the next glyph.
            if (this.accentDepth >= 8)
            {
                return;
            }

            byte[] bytes;
            byte[] buffer2;
            double x;
            double y;
            this.ReadAccentedCharacterArguments(operands, out bytes, out buffer2, out x, out y);
            if ((bytes != null) && (buffer2 != null))
            {
                this.ExecuteCharString(buffer2, 0, operands, postScriptStack, path, activeSubroutines);
                path.ChangeOutline(x, y);
                this.ExecuteCharString(bytes, 0, operands, postScriptStack, path, activeSubroutines);
            }
            this.accentDepth--;
        }

        /// <summary>
        /// With fewer than four values on the stack, every output stays null or 0. Otherwise,
        /// values taken while SplitControl is at least 5 are discarded, and the next four give the
        /// accent x, the accent y, the base code and the accent code, in that order. These codes go
        /// straight to DisposeDevice without the 256 limit that SortOutline applies.
        /// </summary>
        private void ReadAccentedCharacterArguments(CharStringOperandStack operands, out byte[] accentCharString, out byte[] baseCharString, out double accentX, out double accentY)
        {
            int num = 0;
            int num2 = 0;
            accentX = accentY = 0;
            accentCharString = baseCharString = null;
            if (operands.SplitControl >= 4)
            {
                while (operands.SplitControl >= 5)
                {
                    double num3 = operands.SortOutline();
                }
                accentX = operands.SortOutline();
                accentY = operands.SortOutline();
                num2 = (int)operands.SortOutline();
                num = (int)operands.SortOutline();
                accentCharString = this.fontProgram.DisposeDevice(num);
                baseCharString = this.fontProgram.DisposeDevice(num2);
            }
        }

        /// <summary>
        /// Empty because ExecuteCharString returns on its own once a charstring's bytes are
        /// exhausted.
        /// </summary>
        private void Return()
        {
        }

        /// <summary>
        /// The number is cast to int and looked up with ConnectVector, and a null result draws
        /// nothing. The number is added to activeSubroutines before the subroutine runs and removed
        /// after it. Recursion back into a running subroutine is therefore skipped, while later,
        /// separate calls to the same number still run.
        /// </summary>
        private void CallSubroutine(int depth, CharStringOperandStack operands, CharStringOperandStack postScriptStack, GraphicPath path, Dictionary<int, int> activeSubroutines)
        {
            int key = (int)operands.HidePane();
            if (!activeSubroutines.ContainsKey(key))
            {
                activeSubroutines[key] = key;
                byte[] bytes = this.fontProgram.ConnectVector(key);
                if (bytes != null)
                {
                    this.ExecuteCharString(bytes, depth, operands, postScriptStack, path, activeSubroutines);
                }
                activeSubroutines.Remove(key);
            }
        }

        /// <summary>
        /// The first value taken selects the case, and the second is read before any case
        /// arguments. Case 1 starts collecting flex points, and case 2 moves to the next slot. Case
        /// 0 draws the flex and pushes two of its three arguments onto postScriptStack for Pop, and
        /// case 3 pushes 3. Any other number does nothing more.
        /// </summary>
        private void CallOtherSubroutine(CharStringOperandStack operands, CharStringOperandStack postScriptStack, GraphicPath path)
        {
            int num = (int)operands.HidePane();
            double num2 = operands.HidePane();
            switch (num)
            {
                case 0:
                    {
                        int num3 = (int)operands.HidePane();
                        int num4 = (int)operands.HidePane();
                        double num5 = operands.HidePane();
                        // Requires all seven stored points; for example, p0 = (10, 0) and p1 = (5,
                        // 20) give a first control point of (15, 20). With fewer points nothing is
                        // drawn, but the flex state is still cleared.
                        if (this.flexPointIndex == 7)
                        {
                            double x = this.flexPoints[0].X;
                            double y = this.flexPoints[0].Y;
                            x += this.flexPoints[1].X;
                            y += this.flexPoints[1].Y;
                            path.OpenPath(x, y, this.flexPoints[2].X, this.flexPoints[2].Y, this.flexPoints[3].X, this.flexPoints[3].Y);
                            x = this.flexPoints[4].X;
                            y = this.flexPoints[4].Y;
                            path.OpenPath(x, y, this.flexPoints[5].X, this.flexPoints[5].Y, this.flexPoints[6].X, this.flexPoints[6].Y);
                        }
                        this.inFlex = false;
                        this.flexPointIndex = 0;
                        postScriptStack.ExitForm(num3);
                        postScriptStack.ExitForm(num4);
                        break;
                    }
                case 1:
                    {
                        // Starting a flex resets the slot index, so a restarted flex overwrites
                        // any earlier points.
                        this.inFlex = true;
                        this.flexPointIndex = 0;
                        break;
                    }
                case 2:
                    {
                        this.flexPointIndex++;
                        break;
                    }
                case 3:
                    {
                        postScriptStack.ExitForm(3);
                        break;
                    }
            }
        }

        /// <summary>
        /// Moves one value from postScriptStack to operands, or pushes 0 when postScriptStack is
        /// empty, so the charstring always has a value to read.
        /// </summary>
        private void Pop(CharStringOperandStack operands, CharStringOperandStack postScriptStack)
        {
            if (postScriptStack.SplitControl > 0)
            {
                double x = postScriptStack.HidePane();
                operands.ExitForm(x);
            }
            else
            {
                operands.ExitForm(0);
            }
        }

        /// <summary>
        /// Pushes 1 when both values taken are nonzero, otherwise 0.
        /// </summary>
        private void And(CharStringOperandStack operands)
        {
            double x = operands.HidePane();
            if ((operands.HidePane() != 0) && (x != 0))
            {
                operands.ExitForm(1);
            }
            else
            {
                operands.ExitForm(0);
            }
        }

        /// <summary>
        /// Pushes 1 when either value taken is nonzero, otherwise 0.
        /// </summary>
        private void Or(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            if ((operands.HidePane() != 0) || (num != 0))
            {
                operands.ExitForm(1);
            }
            else
            {
                operands.ExitForm(0);
            }
        }

        /// <summary>
        /// Pushes 1 for a zero value and 0 for anything else.
        /// </summary>
        private void Not(CharStringOperandStack operands)
        {
            if (operands.HidePane() != 0)
            {
                operands.ExitForm(0);
            }
            else
            {
                operands.ExitForm(1);
            }
        }

        /// <summary>
        /// Pushes 1 when the two values are exactly equal as doubles, otherwise 0.
        /// </summary>
        private void Equal(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            if (operands.HidePane() == num)
            {
                operands.ExitForm(1);
            }
            else
            {
                operands.ExitForm(0);
            }
        }

        /// <summary>
        /// Takes four values: if the second taken is at most the first, it pushes the fourth,
        /// otherwise the third. For values taken as 5, 3, 20, 10 it pushes 10, since 3 &lt;= 5.
        /// </summary>
        private void IfElse(CharStringOperandStack operands)
        {
            double y = operands.HidePane();
            double x = operands.HidePane();
            double num3 = operands.HidePane();
            double num4 = operands.HidePane();
            if (x <= y)
            {
                operands.ExitForm(num4);
            }
            else
            {
                operands.ExitForm(num3);
            }
        }

        /// <summary>
        /// The first value taken is the index and the second is the value to store. An index
        /// outside 0 to 63 is ignored, and the value is dropped.
        /// </summary>
        private void Put(CharStringOperandStack operands)
        {
            int index = (int)operands.HidePane();
            double num2 = operands.HidePane();
            if ((index >= 0) && (index < this.transientArray.Length))
            {
                this.transientArray[index] = num2;
            }
        }

        /// <summary>
        /// An index outside 0 to 63 pushes nothing.
        /// </summary>
        private void Get(CharStringOperandStack operands)
        {
            int index = (int)operands.HidePane();
            if ((index >= 0) && (index < this.transientArray.Length))
            {
                operands.ExitForm(this.transientArray[index]);
            }
        }

        /// <summary>
        /// Pushes the magnitude of the value taken.
        /// </summary>
        private void Abs(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            operands.ExitForm(Math.Abs(num));
        }

        /// <summary>
        /// Pushes the sum of the two values taken.
        /// </summary>
        private void Add(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ExitForm(num2 + num);
        }

        /// <summary>
        /// Pushes the second value taken minus the first; values taken as 2 and then 7 give 5.
        /// </summary>
        private void Subtract(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ExitForm(num2 - num);
        }

        /// <summary>
        /// Pushes the second value taken divided by the first, or 0 when the first is 0; values
        /// taken as 4 and then 10 give 2.5.
        /// </summary>
        private void Divide(CharStringOperandStack operands)
        {
            double x = operands.HidePane();
            double num2 = operands.HidePane();
            if (x != 0)
            {
                operands.ExitForm(num2 / x);
            }
            else
            {
                operands.ExitForm(0);
            }
        }

        /// <summary>
        /// Pushes the value taken with its sign flipped.
        /// </summary>
        private void Negate(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            operands.ExitForm(-num);
        }

        /// <summary>
        /// Creates a new Random on each call and narrows the result to float. A result of 0 becomes
        /// 1, so pushed values lie in (0, 1].
        /// </summary>
        private void RandomNumber(CharStringOperandStack operands)
        {
            double num = (float)new Random().NextDouble();
            if (num == 0)
            {
                num = 1;
            }
            operands.ExitForm(num);
        }

        /// <summary>
        /// Pushes the product of the two values taken.
        /// </summary>
        private void Multiply(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ExitForm(num2 * num);
        }

        /// <summary>
        /// Treats a negative input as 0 and narrows the root to float, so 2 gives about 1.4142135
        /// rather than the full double.
        /// </summary>
        private void SquareRoot(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            if (num < 0)
            {
                num = 0;
            }
            operands.ExitForm((float)Math.Sqrt(num));
        }

        /// <summary>
        /// Takes one value and discards it.
        /// </summary>
        private void Drop(CharStringOperandStack operands)
        {
            double x = operands.HidePane();
        }

        /// <summary>
        /// Pushes back the first value taken before the second, which reverses their order.
        /// </summary>
        private void Exchange(CharStringOperandStack operands)
        {
            double num = operands.HidePane();
            double num2 = operands.HidePane();
            operands.ExitForm(num);
            operands.ExitForm(num2);
        }

        /// <summary>
        /// Pushes the element at index SplitControl - n - 1; an n that is negative or not below
        /// SplitControl is treated as 0. For example, with SplitControl at 5 and n = 1, it reads
        /// index 3.
        /// </summary>
        private void Index(CharStringOperandStack operands)
        {
            int num = (int)operands.HidePane();
            if ((num < 0) || (num >= operands.SplitControl))
            {
                num = 0;
            }
            operands.ExitForm(operands[(operands.SplitControl - num) - 1]);
        }

        /// <summary>
        /// The first value taken becomes ChangeVector's second argument and the second becomes its
        /// first; a count of 0 or less does nothing.
        /// </summary>
        private void Roll(CharStringOperandStack operands)
        {
            int num = (int)operands.HidePane();
            int num2 = (int)operands.HidePane();
            if (num2 > 0)
            {
                operands.ChangeVector(num2, num);
            }
        }

        /// <summary>
        /// Pushes the value that EditEditor returns.
        /// </summary>
        private void Duplicate(CharStringOperandStack operands)
        {
            operands.ExitForm(operands.EditEditor());
        }
    }
}
