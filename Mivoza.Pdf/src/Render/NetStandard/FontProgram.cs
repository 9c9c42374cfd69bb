/*
 * Base of the font program types. A static factory picks a TrueType, CFF, Type 1, Type 3, standard
 * or substitute program, from the embedded stream or, without one, from the subtype and font name.
 * An instance then maps character codes to glyph ids through one chosen encoding record and builds
 * glyph outlines on demand. NavigatePane picks that record from the abstract ReduceImage list,
 * EditAddin and PrintStore look codes up in it, and TestBookmark keeps each built glyph. Most
 * other members are plain properties over fields that subclasses fill in.
 */
using System;
using System.IO;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class FontProgram
    {
        /// <summary>
        /// Overwritten on every TestBookmark call with the font passed in, and exposed through
        /// UpdatePlugin. It holds only the most recent font.
        /// </summary>
        private PdfRenderingFont previousOutput;

        protected FontProgramFormat versionLength;

        private int pathPosition;
        private int windowID;
        private int captionInstance;
        private int parentName;
        private int childOutput;

        private string activeUserData;
        private string lineToken;

        private int currentUserData;

        protected EncodingRecord colorToken;
        protected string[] childCategory;

        protected Mivoza.Pdf.Rendering.Core.BoundingBox sessionPosition;

        protected ushort captionID;
        protected short captionToken;
        protected short firstUserData;
        protected short dataHeader;
        protected short lastLog;
        protected short addressCollection;
        protected short currentSession;
        protected short optionsAvailable;

        protected Mivoza.Pdf.Graphics.PdfMatrix colorMap;

        /// <summary>
        /// Glyphs built by EditGroup, keyed by code alone. This class only ever adds entries.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, GlyphDefinition> namesHeader;

        internal FontProgram()
        {
            namesHeader = new System.Collections.Generic.Dictionary<int, GlyphDefinition>();
        }

        internal PdfRenderingFont UpdatePlugin { get { return previousOutput; } }

        internal FontProgramFormat FormatRegistry { get { return versionLength; } }

        internal int ViewResource { get { return pathPosition; } set { pathPosition = value; } }

        internal int GeneratePartition { get { return windowID; } set { windowID = value; } }

        internal int ReduceVector { get { return captionInstance; } set { captionInstance = value; } }

        internal int EnableResource { get { return parentName; } set { parentName = value; } }

        internal int SaveTemplate { get { return childOutput; } set { childOutput = value; } }

        internal string LoadView { get { return activeUserData; } set { activeUserData = value; } }

        internal string Reduce { get { return lineToken; } set { lineToken = value; } }

        internal int OrderWindow { get { return currentUserData; } set { currentUserData = value; } }

        internal virtual EncodingRecord DetachMethod { get { return colorToken; } set { colorToken = value; } }

        internal virtual string[] LoadOutline { get { return childCategory; } set { childCategory = value; } }

        internal Mivoza.Pdf.Rendering.Core.BoundingBox ExtractTemplate { get { return sessionPosition; } set { sessionPosition = value; } }

        internal ushort ChangeMenuItem { get { return captionID; } set { captionID = value; } }

        internal short ReplaceAssembly { get { return captionToken; } set { captionToken = value; } }

        internal short AddOutline { get { return firstUserData; } set { firstUserData = value; } }

        internal short LoadFile { get { return dataHeader; } set { dataHeader = value; } }

        internal short Exit { get { return lastLog; } set { lastLog = value; } }

        internal short ConnectMemory { get { return addressCollection; } set { addressCollection = value; } }

        internal short QuoteDeployment { get { return currentSession; } set { currentSession = value; } }

        internal short IncreaseMemory { get { return optionsAvailable; } set { optionsAvailable = value; } }

        internal Mivoza.Pdf.Graphics.PdfMatrix InsertMemory { get { return colorMap; } set { colorMap = value; } }

        /// <summary>
        /// Every stream-based branch rewinds to the saved position first, because a probe may have
        /// moved it. With a stream that no probe or subtype name matches, the result stays null.
        /// Without a stream the result is never null, since the last branch creates a
        /// StandardFontSubstitute.
        /// </summary>
        internal static FontProgram RebuildVector(System.IO.Stream currentCancel, string previousManager, string activeNode, int namesInstance, bool outputInstance, bool containerMap)
        {
            FontProgram feedbackPicture = null;

            if (currentCancel != null)
            {
                // Saved so that each probe and each parser below can start from the same offset.
                long addReference = currentCancel.Position;

                if (TrueTypeFontProgram.ProcessStub(currentCancel))
                {
                    currentCancel.Position = addReference;

                    TrueTypeFontProgram metaItem = new TrueTypeFontProgram();
                    // A null result means the TrueTypeFontProgram data is used as is; a non-null
                    // result is a further font program that is parsed as CFF-style data instead.
                    byte[] encodingAddress = metaItem.NavigateMenu(currentCancel, namesInstance);
                    if (encodingAddress == null)
                    {
                        feedbackPicture = metaItem;
                    }
                    else
                    {
                        MemoryStream accessPermission = new MemoryStream(encodingAddress);

                        CffFontProgram menuSource = new CffFontProgram();
                        menuSource.NavigateMenu(accessPermission, true);
                        feedbackPicture = menuSource;
                    }
                }
                else
                {
                    currentCancel.Position = addReference;

                    if (Type1FontProgram.LoadServer(currentCancel))
                    {
                        currentCancel.Position = addReference;
                        Type1FontProgram outputProperty = new Type1FontProgram();
                        outputProperty.NavigateMenu(currentCancel);
                        feedbackPicture = outputProperty;
                    }
                    else if (previousManager == "/CIDFontType0C" || previousManager == "/Type1C")
                    {
                        currentCancel.Position = addReference;
                        CffFontProgram fieldAction = new CffFontProgram();
                        fieldAction.NavigateMenu(currentCancel, true);
                        feedbackPicture = fieldAction;
                    }
                    else if (previousManager == "/CIDFontType0")
                    {
                        currentCancel.Position = addReference;
                        Type1FontProgram locationRange = new Type1FontProgram();
                        locationRange.NavigateMenu(currentCancel);
                        feedbackPicture = locationRange;
                    }
                }
            }
            else if (previousManager == "/Type3")
            {
                // Reached only when no stream is given, so the Type3 program is created without
                // any parsing.
                feedbackPicture = new Type3FontProgram();
            }
            else if (StandardFontProgram.ResolveDomain(activeNode) && !outputInstance && previousManager != "/TrueType" && containerMap)
            {
                // Reached only when ResolveDomain accepts the name, outputInstance is false, the
                // subtype is not /TrueType and containerMap is true. Failing any of these leads to
                // the substitute.
                StandardFontProgram importSource = new StandardFontProgram();
                importSource.NavigateMenu(activeNode);
                feedbackPicture = importSource;
            }
            else
            {
                StandardFontSubstitute staffAccount = new StandardFontSubstitute();
                staffAccount.NavigateMenu(activeNode);
                feedbackPicture = staffAccount;
            }

            return feedbackPicture;
        }

        /// <summary>
        /// The default answers 0 for any name. Subclasses can override it, since it is virtual.
        /// </summary>
        internal virtual int NavigatePciture(string currentCancel)
        {
            return 0;
        }

        internal int EditAddin(int currentCancel)
        {
            // A code that maps to glyph 0 is retried at 0xF000 plus the code, so code 0x41 falls
            // back to 0xF041. Only code 0x22EF gets a third try, at 0x2026. Throughout, glyph 0
            // counts as not found.
            int actionGlyph = PrintStore(currentCancel);
            if (actionGlyph == 0)
                actionGlyph = PrintStore(0xF000 + currentCancel);

            if (actionGlyph == 0 && currentCancel == 0x22EF)
                actionGlyph = PrintStore(0x2026);

            return actionGlyph;
        }

        /// <summary>
        /// The code is cast to ushort, keeping only its low 16 bits, so 0x1F041 looks up 0xF041. If
        /// no record has been chosen, or the code has no entry, the result is 0.
        /// </summary>
        internal virtual int PrintStore(int currentCancel)
        {
            if (colorToken != null)
            {
                if (colorToken.EncodingMap.ContainsKey((ushort)currentCancel))
                    return colorToken.EncodingMap[(ushort)currentCancel];
            }

            return 0;
        }

        /// <summary>
        /// The key is the code alone, so a glyph cached under one font is returned for any later
        /// font. A null from EditGroup is cached as well and is not rebuilt.
        /// </summary>
        internal GlyphDefinition TestBookmark(int currentCancel, PdfRenderingFont previousManager)
        {
            previousOutput = previousManager;

            if (namesHeader.ContainsKey(currentCancel))
                return namesHeader[currentCancel];

            GlyphDefinition actionGlyph = EditGroup(currentCancel);

            namesHeader[currentCancel] = actionGlyph;

            return actionGlyph;
        }

        /// <summary>
        /// Walks ReduceImage from the last record back, so later records win. The first pass wants
        /// a Symbol-encoded, non-empty record with platform 3 and encoding 10, or platform 0 and
        /// encoding 4. The second pass accepts any Symbol-encoded, non-empty record. If both passes
        /// fail, colorToken keeps its earlier value, which may be null.
        /// </summary>
        internal void NavigatePane()
        {
            if (ReduceImage != null)
            {
                for (int i = ReduceImage.Length - 1; i >= 0; i--)
                {
                    if (ReduceImage[i] != null)
                    {
                        if (ReduceImage[i].Encoding == Mivoza.Pdf.Core.Encodings.PdfFontEncoding.Symbol)
                        {
                            if ((ReduceImage[i].PlatformID == 3 && ReduceImage[i].EncodingID == 10)
                                || (ReduceImage[i].PlatformID == 0 && ReduceImage[i].EncodingID == 4))
                            {
                                // An empty map is skipped, since every lookup in it would give 0.
                                if (ReduceImage[i].EncodingMap.Count > 0)
                                {
                                    colorToken = ReduceImage[i];
                                    return;
                                }
                            }
                        }
                    }
                }

                for (int i = ReduceImage.Length - 1; i >= 0; i--)
                {
                    if (ReduceImage[i] != null)
                    {
                        if (ReduceImage[i].Encoding == Mivoza.Pdf.Core.Encodings.PdfFontEncoding.Symbol)
                        {
                            if (ReduceImage[i].EncodingMap.Count > 0)
                            {
                                colorToken = ReduceImage[i];
                                return;
                            }
                        }
                    }
                }
            }
        }
    }
}
