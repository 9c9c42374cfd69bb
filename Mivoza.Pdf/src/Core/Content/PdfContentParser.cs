/*
 * Runs a lexer over one decoded content stream, gathering operands until an operator keyword
 * arrives, then passes the operator to the virtual HandleOperator for subclasses to act on. The
 * base handler keeps a stack of graphics states for q, Q and cm. It also tracks the stroking and
 * non-stroking colour spaces and colours, resolving space names against the resources of the
 * Context container and caching them per parser. IsValidOperator checks each operand list before
 * any state changes. Inline images after BI are read straight from the lexer's byte array, either
 * by the handler through HandleInlineImage or, if the handler did not, by ParseContent to step
 * over them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Parses a content stream and hands every operator with its operands to
    /// <see cref="HandleOperator"/>. Numeric operands are passed in <c>doubleOperands</c> from index 1
    /// on, index 0 holds their count; all other operands (names, strings, arrays, dictionaries,
    /// booleans) are passed in order in <c>objectOperands</c>.
    /// </summary>
    public abstract class PdfContentParser
    {
        /// <summary>
        /// Maps each operator keyword as it appears in content ("T*", "'", "BT") to its enum
        /// member. CreateOperatorMap builds it once from the enum names.
        /// </summary>
        private static readonly Dictionary<string, PdfContentStreamOperatorType> operators = CreateOperatorMap();

        /// <summary>
        /// The graphics state stack; it starts with one state.
        /// </summary>
        protected Stack<PdfGraphicsState> graphicsState;

        /// <summary>
        /// What owns the content: a <see cref="PdfContentStreamContainer"/> (page, form, Type 3 font).
        /// </summary>
        protected object context;

        /// <summary>
        /// The lexer over the content now being parsed. It is null outside any ParseContent call,
        /// and ReadInlineImage then returns null without reading.
        /// </summary>
        private PdfContentLexer lexer;
        /// <summary>
        /// Set by ReadInlineImage and cleared before each operator, so ParseContent can tell after
        /// BI whether the handler already consumed the image.
        /// </summary>
        private bool inlineImageRead;
        /// <summary>
        /// Volatile so that a Stop call from another thread is seen by the parsing loop; nothing
        /// clears it.
        /// </summary>
        private volatile bool stopRequested;
        /// <summary>
        /// Colour spaces built from /ColorSpace resource objects, keyed by the resource object, so
        /// each resource is converted at most once per parser. A resource that yields null is
        /// cached as null too.
        /// </summary>
        private readonly Dictionary<PdfCosObject, PdfColorSpace> colorSpaces = new Dictionary<PdfCosObject, PdfColorSpace>();

        /// <summary>
        /// Starts with one default state, so Peek always has a state to return.
        /// </summary>
        protected PdfContentParser()
        {
            this.graphicsState = new Stack<PdfGraphicsState>();
            this.graphicsState.Push(new PdfGraphicsState());
        }

        /// <summary>
        /// Starts from a copy of <paramref name="initialState"/>.
        /// </summary>
        protected PdfContentParser(PdfGraphicsState initialState)
        {
            this.graphicsState = new Stack<PdfGraphicsState>();
            this.graphicsState.Push(new PdfGraphicsState(initialState));
        }

        /// <summary>
        /// The owner of the content whose resources the operators name.
        /// </summary>
        public object Context
        {
            get { return this.context; }
            set { this.context = value; }
        }

        /// <summary>
        /// Parses the content of <paramref name="stream"/> up to its end or until <see cref="Stop"/>.
        /// Operators that are not PDF operators are skipped with their operands.
        /// </summary>
        /// <param name="stream">The decoded content stream.</param>
        /// <param name="fromStart">Parse from position 0 rather than from the current position.</param>
        /// <param name="endParsing">Call <see cref="HandleEndParsing"/> when done.</param>
        public void ParseContent(PdfStream stream, bool fromStart, bool endParsing)
        {
            // Without fromStart the copy begins at the stream's current position.
            if (fromStart)
            {
                stream.Position = 0;
            }
            // The stream is copied into memory because the lexer works on a byte array and inline
            // image reading indexes that array directly.
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);

            // Saved and restored in finally, so that a handler calling ParseContent for nested
            // content comes back to this lexer at the position where it stopped.
            PdfContentLexer outerLexer = this.lexer;
            this.lexer = new PdfContentLexer(buffer.ToArray());
            try
            {
                // The array is reused for every operator, so a handler must copy any values it
                // keeps.
                double[] doubleOperands = new double[16];
                // A fresh list is made after each operator, so a handler may keep the list it
                // received.
                List<PdfCosObject> objectOperands = new List<PdfCosObject>();
                int numberCount = 0;

                while (!this.stopRequested)
                {
                    string keyword;
                    PdfCosObject operand = this.lexer.Next(out keyword);
                    if (operand != null)
                    {
                        PdfCosNumber number = operand as PdfCosNumber;
                        if (number != null)
                        {
                            // Grows before it overflows. With 16 slots and 15 numbers stored, a
                            // 16th number doubles the array to 32 slots and goes to index 16.
                            if (numberCount + 1 >= doubleOperands.Length)
                            {
                                Array.Resize(ref doubleOperands, doubleOperands.Length * 2);
                            }
                            doubleOperands[++numberCount] = number.Value;
                        }
                        else
                        {
                            objectOperands.Add(operand);
                        }
                        continue;
                    }
                    // No operand and no keyword means the data is exhausted.
                    if (keyword == null)
                    {
                        break;
                    }

                    PdfContentStreamOperatorType op;
                    // Keywords not in the map fall through, and the operands gathered for them are
                    // discarded.
                    if (operators.TryGetValue(keyword, out op))
                    {
                        // The count is written only now, because numbers keep arriving until the
                        // keyword.
                        doubleOperands[0] = numberCount;
                        this.inlineImageRead = false;

                        this.HandleOperator(op, doubleOperands, objectOperands);

                        // Without this step the raw image bytes after ID would be lexed as
                        // operands and keywords.
                        if (op == PdfContentStreamOperatorType.BI && !this.inlineImageRead)
                        {
                            // The handler did not read the image; step over it.
                            this.ReadInlineImage(this.context as PdfContentStreamContainer, false);
                        }
                    }

                    // Operands are dropped after every keyword, handled or not, so none carry over
                    // to the next operator.
                    numberCount = 0;
                    objectOperands = new List<PdfCosObject>();
                }
            }
            finally
            {
                this.lexer = outerLexer;
            }

            // HandleEndParsing also runs after Stop, but not when parsing throws, because the
            // exception leaves before this point.
            if (endParsing)
            {
                this.HandleEndParsing();
            }
        }

        /// <summary>
        /// Ends the parsing after the operator being handled. It may be called from another thread,
        /// also before <see cref="ParseContent"/> starts; a stopped parser parses nothing more.
        /// </summary>
        public void Stop()
        {
            this.stopRequested = true;
        }

        /// <summary>
        /// Handles one operator. The default keeps the graphics state: q, Q, cm and the colour
        /// operators.
        /// </summary>
        public virtual void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Operators with the wrong count or kind of operands are ignored entirely, so the
            // indexing below can assume the checked shapes.
            if (!this.IsValidOperator(op, doubleOperands, objectOperands))
            {
                return;
            }

            // Changes below are made in place on the top state. q pushes a copy of it, so the
            // matching Q discards them.
            PdfGraphicsState state = this.graphicsState.Peek();
            switch (op)
            {
                case PdfContentStreamOperatorType.q:
                    this.graphicsState.Push(new PdfGraphicsState(state));
                    break;
                case PdfContentStreamOperatorType.Q:
                    // The bottom state is never popped, so an unbalanced Q leaves the stack at one
                    // state.
                    if (this.graphicsState.Count > 1)
                    {
                        this.graphicsState.Pop();
                    }
                    break;
                case PdfContentStreamOperatorType.cm:
                    state.CTM.Multiply(new PdfMatrix(doubleOperands[1], doubleOperands[2], doubleOperands[3], doubleOperands[4], doubleOperands[5], doubleOperands[6]), false);
                    break;
                case PdfContentStreamOperatorType.CS:
                    this.DeleteDomain(objectOperands[0] as PdfCosName);
                    break;
                case PdfContentStreamOperatorType.cs:
                    this.ListView(objectOperands[0] as PdfCosName);
                    break;
                case PdfContentStreamOperatorType.G:
                    // G/g, RG/rg and K/k first set the device space the same way CS and cs do,
                    // then overwrite its initial colour with the operand values.
                    this.DeleteDomain(PdfNames.DeviceGray);
                    state.StrokeColor = CopyComponents(doubleOperands, 1);
                    break;
                case PdfContentStreamOperatorType.g:
                    this.ListView(PdfNames.DeviceGray);
                    state.FillColor = CopyComponents(doubleOperands, 1);
                    break;
                case PdfContentStreamOperatorType.RG:
                    this.DeleteDomain(PdfNames.DeviceRGB);
                    state.StrokeColor = CopyComponents(doubleOperands, 3);
                    break;
                case PdfContentStreamOperatorType.rg:
                    this.ListView(PdfNames.DeviceRGB);
                    state.FillColor = CopyComponents(doubleOperands, 3);
                    break;
                case PdfContentStreamOperatorType.K:
                    this.DeleteDomain(PdfNames.DeviceCMYK);
                    state.StrokeColor = CopyComponents(doubleOperands, 4);
                    break;
                case PdfContentStreamOperatorType.k:
                    this.ListView(PdfNames.DeviceCMYK);
                    state.FillColor = CopyComponents(doubleOperands, 4);
                    break;
                case PdfContentStreamOperatorType.SC:
                case PdfContentStreamOperatorType.SCN:
                    // Here and in the non-stroking case below, a Pattern space stores the first
                    // object operand as the colour space ID and leaves the components unchanged.
                    // Otherwise as many numbers as the space has components are copied.
                    if (state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        state.StrokeColorSpaceID = objectOperands[0].ToString();
                    }
                    else
                    {
                        state.StrokeColor = CopyComponents(doubleOperands, state.StrokeColorSpace.ColorComponentCount);
                    }
                    break;
                case PdfContentStreamOperatorType.sc:
                case PdfContentStreamOperatorType.scn:
                    if (state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        state.FillColorSpaceID = objectOperands[0].ToString();
                    }
                    else
                    {
                        state.FillColor = CopyComponents(doubleOperands, state.FillColorSpace.ColorComponentCount);
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the parsing has ended.
        /// </summary>
        public virtual void HandleEndParsing()
        {
        }

        /// <summary>
        /// Checks that an operator has the operands it needs: the count of numbers and the kinds of
        /// the other operands. Colour components are counted against the current colour space.
        /// </summary>
        protected bool IsValidOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            int numbers = (int)doubleOperands[0];
            int objects = objectOperands.Count;
            // The current state is read because SC, sc, SCN and scn are checked against the active
            // colour spaces.
            PdfGraphicsState state = this.graphicsState.Peek();

            switch (op)
            {
                case PdfContentStreamOperatorType.b:
                case PdfContentStreamOperatorType.B:
                case PdfContentStreamOperatorType.b_Asterisk:
                case PdfContentStreamOperatorType.B_Asterisk:
                case PdfContentStreamOperatorType.BI:
                case PdfContentStreamOperatorType.BT:
                case PdfContentStreamOperatorType.BX:
                case PdfContentStreamOperatorType.EMC:
                case PdfContentStreamOperatorType.ET:
                case PdfContentStreamOperatorType.EX:
                case PdfContentStreamOperatorType.f:
                case PdfContentStreamOperatorType.F:
                case PdfContentStreamOperatorType.f_Asterisk:
                case PdfContentStreamOperatorType.h:
                case PdfContentStreamOperatorType.n:
                case PdfContentStreamOperatorType.q:
                case PdfContentStreamOperatorType.Q:
                case PdfContentStreamOperatorType.s:
                case PdfContentStreamOperatorType.S:
                case PdfContentStreamOperatorType.T_Asterisk:
                case PdfContentStreamOperatorType.W:
                case PdfContentStreamOperatorType.W_Asterisk:
                    // Operators that take no operands at all.
                    return numbers == 0 && objects == 0;

                case PdfContentStreamOperatorType.w:
                case PdfContentStreamOperatorType.j:
                case PdfContentStreamOperatorType.J:
                case PdfContentStreamOperatorType.M:
                case PdfContentStreamOperatorType.i:
                case PdfContentStreamOperatorType.Tc:
                case PdfContentStreamOperatorType.Tw:
                case PdfContentStreamOperatorType.Tz:
                case PdfContentStreamOperatorType.TL:
                case PdfContentStreamOperatorType.Tr:
                case PdfContentStreamOperatorType.Ts:
                case PdfContentStreamOperatorType.G:
                case PdfContentStreamOperatorType.g:
                    return numbers == 1 && objects == 0;

                case PdfContentStreamOperatorType.m:
                case PdfContentStreamOperatorType.l:
                case PdfContentStreamOperatorType.Td:
                case PdfContentStreamOperatorType.TD:
                case PdfContentStreamOperatorType.d0:
                    return numbers == 2 && objects == 0;

                case PdfContentStreamOperatorType.RG:
                case PdfContentStreamOperatorType.rg:
                    return numbers == 3 && objects == 0;

                case PdfContentStreamOperatorType.re:
                case PdfContentStreamOperatorType.v:
                case PdfContentStreamOperatorType.y:
                case PdfContentStreamOperatorType.K:
                case PdfContentStreamOperatorType.k:
                    return numbers == 4 && objects == 0;

                case PdfContentStreamOperatorType.c:
                case PdfContentStreamOperatorType.cm:
                case PdfContentStreamOperatorType.Tm:
                case PdfContentStreamOperatorType.d1:
                    return numbers == 6 && objects == 0;

                // Only counts and kinds are checked, not order, because numbers and other operands
                // arrive in separate lists. d needs one array and one number.
                case PdfContentStreamOperatorType.d:
                    return numbers == 1 && objects == 1 && objectOperands[0] is PdfCosArray;

                case PdfContentStreamOperatorType.ri:
                case PdfContentStreamOperatorType.gs:
                case PdfContentStreamOperatorType.CS:
                case PdfContentStreamOperatorType.cs:
                case PdfContentStreamOperatorType.sh:
                case PdfContentStreamOperatorType.Do:
                case PdfContentStreamOperatorType.BMC:
                case PdfContentStreamOperatorType.MP:
                    return numbers == 0 && objects == 1 && objectOperands[0] is PdfCosName;

                case PdfContentStreamOperatorType.BDC:
                case PdfContentStreamOperatorType.DP:
                    // The property list may be an inline dictionary or a name.
                    return numbers == 0 && objects == 2 && objectOperands[0] is PdfCosName && (objectOperands[1] is PdfCosName || objectOperands[1] is PdfCosDictionary);

                case PdfContentStreamOperatorType.Tf:
                    return numbers == 1 && objects == 1 && objectOperands[0] is PdfCosName;

                case PdfContentStreamOperatorType.Tj:
                case PdfContentStreamOperatorType.Quote:
                    return numbers == 0 && objects == 1 && objectOperands[0] is PdfCosString;

                case PdfContentStreamOperatorType.Quote_Quote:
                    // The two numbers are the word and character spacing, counted with the other
                    // numbers.
                    return numbers == 2 && objects == 1 && objectOperands[0] is PdfCosString;

                case PdfContentStreamOperatorType.TJ:
                    return numbers == 0 && objects == 1 && objectOperands[0] is PdfCosArray;

                case PdfContentStreamOperatorType.SC:
                    // Fails while no colour space is set, and whenever the number count differs
                    // from the space's component count.
                    return state.StrokeColorSpace != null && numbers == state.StrokeColorSpace.ColorComponentCount && objects == 0;

                case PdfContentStreamOperatorType.sc:
                    return state.FillColorSpace != null && numbers == state.FillColorSpace.ColorComponentCount && objects == 0;

                case PdfContentStreamOperatorType.SCN:
                    return IsValidColor(state.StrokeColorSpace, numbers, objectOperands);

                case PdfContentStreamOperatorType.scn:
                    return IsValidColor(state.FillColorSpace, numbers, objectOperands);

                // Every operator not listed above is invalid, so the base HandleOperator ignores
                // it.
                default:
                    return false;
            }
        }

        /// <summary>
        /// scn/SCN: a pattern name (with the components of an uncoloured pattern before it) in a
        /// Pattern space, else exactly the components of the space.
        /// </summary>
        private static bool IsValidColor(PdfColorSpace colorSpace, int numbers, List<PdfCosObject> objectOperands)
        {
            if (colorSpace == null)
            {
                return false;
            }
            // In a Pattern space only a single name is required. Numbers before it are not
            // counted, so any number of components passes.
            if (colorSpace.Type == PdfColorSpaceType.Pattern)
            {
                return objectOperands.Count == 1 && objectOperands[0] is PdfCosName;
            }
            // Outside Pattern, any non-number operand fails and the component count must match
            // exactly, e.g. three numbers for an RGB space.
            return objectOperands.Count == 0 && numbers == colorSpace.ColorComponentCount;
        }

        /// <summary>
        /// Sets the stroking colour space (CS) by name: a device family, /Pattern, or a /ColorSpace
        /// resource of the context. The stroking colour becomes the initial colour of the space.
        /// A name that cannot be resolved leaves the state unchanged.
        /// </summary>
        internal void DeleteDomain(PdfCosName name)
        {
            PdfColorSpace colorSpace = this.ResolveColorSpace(name, this.context as PdfContentStreamContainer);
            if (colorSpace == null)
            {
                return;
            }
            PdfGraphicsState state = this.graphicsState.Peek();
            state.StrokeColorSpace = colorSpace;
            // For names read from content, the ID keeps the leading '/' that the lexer puts in
            // Value.
            state.StrokeColorSpaceID = name.Value;
            // Setting the space always resets the colour, so a later SC or SCN only needs to
            // supply components.
            state.StrokeColor = InitialColor(colorSpace);
        }

        /// <summary>
        /// Sets the non-stroking colour space (cs) by name, like <see cref="DeleteDomain"/>.
        /// </summary>
        internal void ListView(PdfCosName name)
        {
            PdfColorSpace colorSpace = this.ResolveColorSpace(name, this.context as PdfContentStreamContainer);
            if (colorSpace == null)
            {
                return;
            }
            PdfGraphicsState state = this.graphicsState.Peek();
            state.FillColorSpace = colorSpace;
            state.FillColorSpaceID = name.Value;
            state.FillColor = InitialColor(colorSpace);
        }

        /// <summary>
        /// Reads the inline image that follows BI (its dictionary, ID, the data and EI) and returns it.
        /// </summary>
        /// <param name="container">Where colour space names of the image are looked up.</param>
        /// <param name="decoderContext">Reserved for image codec settings; the generic filters need none.</param>
        /// <param name="decode">Decode the samples; otherwise <see cref="PdfVisualImage.ImageStream"/>
        /// holds the data as it is in the content.</param>
        protected PdfVisualImage HandleInlineImage(PdfContentStreamContainer container, object decoderContext, bool decode)
        {
            // Uses the same reader as ParseContent's fallback. That reader sets inlineImageRead,
            // so the fallback does not read the image a second time.
            return this.ReadInlineImage(container, decode);
        }

        private PdfVisualImage ReadInlineImage(PdfContentStreamContainer container, bool decode)
        {
            // Marked as read before anything else, so even a failed read keeps ParseContent from
            // reading again for the same BI.
            this.inlineImageRead = true;
            if (this.lexer == null)
            {
                return null;
            }

            // Dictionary entries up to ID, with abbreviated keys expanded.
            PdfCosDictionary dictionary = new PdfCosDictionary();
            // Holds a name that is waiting for its value. A non-name in key position is dropped,
            // and pairing resumes with the next item.
            PdfCosName key = null;
            while (true)
            {
                string keyword;
                PdfCosObject item = this.lexer.Next(out keyword);
                if (item == null)
                {
                    // Reaching the end of the data, or EI, before ID means there is no image data.
                    // Null is returned with the lexer past that point.
                    if (keyword == null || keyword == "EI")
                    {
                        return null;
                    }
                    if (keyword == "ID")
                    {
                        break;
                    }
                    // Other keywords before ID are ignored.
                    continue;
                }
                if (key == null)
                {
                    key = item as PdfCosName;
                }
                else
                {
                    dictionary[ExpandKey(key.Value)] = item;
                    key = null;
                }
            }

            // From here bytes are read directly, because image data cannot be tokenised. The lexer
            // stands just after ID.
            byte[] data = this.lexer.Data;
            int start = this.lexer.Position;
            // The single white-space byte after ID separates it from the data and is skipped.
            if (start < data.Length && PdfContentLexer.IsWhitespace(data[start]))
            {
                start++;
            }

            PdfColorSpace colorSpace = null;
            PdfCosBoolean imageMask = dictionary[PdfNames.ImageMask] as PdfCosBoolean;
            bool isMask = imageMask != null && imageMask.Value;
            if (!isMask)
            {
                PdfCosObject cs = dictionary[PdfNames.ColorSpace];
                // A named space is resolved like one given to cs, through the container's
                // resources. Any other object is converted directly.
                colorSpace = cs is PdfCosName ? this.ResolveColorSpace((PdfCosName)cs, container) : PdfColorSpace.CreateFromCosColorSpace(cs);
            }

            // Unfiltered data has a known length; otherwise EI is searched for.
            int end = -1;
            if (dictionary[PdfNames.Filter] == null && (isMask || colorSpace != null))
            {
                int components = isMask ? 1 : colorSpace.ColorComponentCount;
                int bpc = isMask ? 1 : (int)dictionary.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 8);
                // Rows are padded to whole bytes. Width 10 with 3 components of 8 bits gives (240
                // + 7) / 8 = 30 bytes per row, so Height 2 gives 60 bytes. A mask of Width 10
                // gives 2 bytes per row.
                long length = ((long)dictionary.GetKeyValueAsNumber(PdfNames.Width, 0) * components * bpc + 7) / 8 * (long)dictionary.GetKeyValueAsNumber(PdfNames.Height, 0);
                // The computed length is used only if EI follows it; otherwise the search below
                // finds the end.
                if (start + length <= data.Length && IsEndImage(data, (int)(start + length)))
                {
                    end = (int)(start + length);
                }
            }
            int next;
            if (end >= 0)
            {
                next = end;
                while (next < data.Length && PdfContentLexer.IsWhitespace(data[next]))
                {
                    next++;
                }
                // Skips the two letters of EI that follow the white space.
                next += 2;
            }
            else
            {
                // The white space before EI separates it from the data and is not part of it.
                end = FindEndImage(data, start);
                // Skips the white-space byte and the two letters EI. When no EI was found, end is
                // the data length and next stops there.
                next = Math.Min(data.Length, end + 3);
            }

            byte[] raw = new byte[Math.Max(0, end - start)];
            Array.Copy(data, start, raw, 0, raw.Length);
            // The lexer is moved past EI before any early return, so parsing resumes after the
            // image even when the image cannot be built.
            this.lexer.Position = Math.Min(next, data.Length);

            // A non-mask image whose colour space could not be resolved yields null.
            if (!isMask && colorSpace == null)
            {
                return null;
            }
            return PdfVisualImage.Create(dictionary, raw, colorSpace, decode);
        }

        /// <summary>
        /// True when, after optional white space at <paramref name="index"/>, "EI" follows as a word.
        /// </summary>
        private static bool IsEndImage(byte[] data, int index)
        {
            while (index < data.Length && PdfContentLexer.IsWhitespace(data[index]))
            {
                index++;
            }
            // EI must be followed by white space, a delimiter or the end of the data, so data
            // bytes such as "EIx" do not match.
            return index + 1 < data.Length && data[index] == 'E' && data[index + 1] == 'I' && (index + 2 == data.Length || PdfContentLexer.IsWhitespace(data[index + 2]) || PdfContentLexer.IsDelimiter(data[index + 2]));
        }

        /// <summary>
        /// Finds the white space that precedes the EI word ending the image data (the index of that
        /// white space), or the end of the data.
        /// </summary>
        private static int FindEndImage(byte[] data, int start)
        {
            // Scans forward from start for white space, then E and I, then a word boundary.
            for (int i = start; i + 2 < data.Length; i++)
            {
                if (PdfContentLexer.IsWhitespace(data[i]) && data[i + 1] == 'E' && data[i + 2] == 'I' && (i + 3 == data.Length || PdfContentLexer.IsWhitespace(data[i + 3]) || PdfContentLexer.IsDelimiter(data[i + 3])))
                {
                    return i;
                }
            }
            return data.Length;
        }

        /// <summary>
        /// Expands the inline-image abbreviations to full keys, e.g. "/BPC" to "/BitsPerComponent".
        /// Keys carry the leading '/' as the lexer returns them, and any other key, including a
        /// full name, is returned unchanged.
        /// </summary>
        private static string ExpandKey(string key)
        {
            switch (key)
            {
                case "/BPC":
                    return "/BitsPerComponent";
                case "/CS":
                    return "/ColorSpace";
                case "/D":
                    return "/Decode";
                case "/DP":
                    return "/DecodeParms";
                case "/F":
                    return "/Filter";
                case "/H":
                    return "/Height";
                case "/IM":
                    return "/ImageMask";
                case "/I":
                    return "/Interpolate";
                case "/W":
                    return "/Width";
                default:
                    return key;
            }
        }

        private PdfColorSpace ResolveColorSpace(PdfCosName name, PdfContentStreamContainer container)
        {
            if (name == null)
            {
                return null;
            }
            // A name that CreateFromCosColorSpace resolves by itself is used directly. Only when
            // it gives null is the name looked up in the container's /ColorSpace resources.
            PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(name);
            // Without a container, an unresolved name gives null, and the callers then leave the
            // state unchanged.
            if (colorSpace != null || container == null)
            {
                return colorSpace;
            }

            PdfCosObject resource = container.GetColorSpaceResource(name);
            if (resource == null)
            {
                return null;
            }
            if (!this.colorSpaces.TryGetValue(resource, out colorSpace))
            {
                colorSpace = PdfColorSpace.CreateFromCosColorSpace(resource);
                this.colorSpaces[resource] = colorSpace;
            }
            return colorSpace;
        }

        /// <summary>
        /// The initial colour of a space: 1 for each Separation/DeviceN tint, black for DeviceCMYK,
        /// else 0 for each component (kept inside the component range).
        /// </summary>
        private static double[] InitialColor(PdfColorSpace colorSpace)
        {
            // Max(0, ...) keeps a negative component count from making the allocation throw.
            double[] color = new double[Math.Max(0, colorSpace.ColorComponentCount)];
            for (int i = 0; i < color.Length; i++)
            {
                if (colorSpace.Type == PdfColorSpaceType.Separation || colorSpace.Type == PdfColorSpaceType.DeviceN)
                {
                    color[i] = 1;
                }
                else if (colorSpace.Type == PdfColorSpaceType.DeviceCmyk)
                {
                    // DeviceCMYK starts as 0 0 0 1, which is black.
                    color[i] = i == 3 ? 1 : 0;
                }
                else if (colorSpace.Type != PdfColorSpaceType.Indexed && colorSpace.Type != PdfColorSpaceType.Pattern)
                {
                    double min;
                    double max;
                    colorSpace.GetComponentRange(i, out min, out max);
                    // 0 is clamped into the component range: a range of 0.5 to 1 gives 0.5, while
                    // -100 to 100 keeps 0.
                    color[i] = Math.Max(min, Math.Min(max, 0));
                }
            }
            return color;
        }

        /// <summary>
        /// Copies count components starting at index 1 of the shared operand array, so the state
        /// keeps its own array.
        /// </summary>
        private static double[] CopyComponents(double[] doubleOperands, int count)
        {
            double[] color = new double[count];
            Array.Copy(doubleOperands, 1, color, 0, count);
            return color;
        }

        /// <summary>
        /// Enum names that cannot be operator spellings are mapped: Quote to ', Quote_Quote to ",
        /// and _Asterisk to *, so T_Asterisk becomes "T*". Ordinal comparison keeps case
        /// significant, so "b" and "B" stay different operators.
        /// </summary>
        private static Dictionary<string, PdfContentStreamOperatorType> CreateOperatorMap()
        {
            Dictionary<string, PdfContentStreamOperatorType> map = new Dictionary<string, PdfContentStreamOperatorType>(StringComparer.Ordinal);
            foreach (PdfContentStreamOperatorType op in Enum.GetValues(typeof(PdfContentStreamOperatorType)))
            {
                string name = op.ToString();
                // Unknown has no keyword and is left out of the map.
                if (op == PdfContentStreamOperatorType.Unknown)
                {
                    continue;
                }
                if (op == PdfContentStreamOperatorType.Quote)
                {
                    name = "'";
                }
                else if (op == PdfContentStreamOperatorType.Quote_Quote)
                {
                    name = "\"";
                }
                else
                {
                    name = name.Replace("_Asterisk", "*");
                }
                map[name] = op;
            }
            return map;
        }
    }
}
