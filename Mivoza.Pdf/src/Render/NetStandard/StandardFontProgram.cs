using System.Collections.Generic;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
namespace Mivoza.Pdf.Render.NetStandard
{
    internal partial class StandardFontProgram : FontProgram
    {
        /// <summary>
        /// These static tables are shared by every StandardFontProgram instance and are filled once by
        /// the static constructor in StandardFontProgram.Data.cs.
        /// </summary>
        private static Dictionary<string, int> namesPosition;
        private static ushort[] uriCollection;
        private static byte[][] wrapper;
        private static Dictionary<string, int> versionCollection;
        private static ushort[] pathLength;
        private static byte[][] queryInitialized;
        private static Dictionary<string, int> lockHandle;
        private static ushort[] syncObjectHeader;
        private static byte[][] rootWrapper;
        private static Dictionary<string, int> dataHandle;
        private static ushort[] valuesHeader;
        private static byte[][] activeOptions;
        private static string[][] managerLength;
        /// <summary>
        /// Unlike the static tables around them, these three fields belong to each instance. Every
        /// StandardFontProgram therefore keeps its own name map, byte sequences and TrueType encoding
        /// records, and a change to one instance's fields does not affect another instance.
        /// </summary>
        private Dictionary<string, int> parentId;
        private byte[][] keywordsID;
        private EncodingRecord[] rootHandler;
        private static Dictionary<string, int> parentAddress;
        private static ushort[] pathInstance;
        private static byte[][] nextCaption;
        private static Dictionary<string, int> previousUrl;
        private static ushort[] dataList;
        private static byte[][] outputCount;
        private static Dictionary<string, int> addressSet;
        private static ushort[] timerToken;
        private static byte[][] generatorHeader;
        private static Dictionary<string, int> optionsPosition;
        private static ushort[] wrapperMap;
        private static byte[][] wrapperCount;
        private static Dictionary<string, int> previousOptions;
        private static ushort[] nextNames;
        private static byte[][] nodeHandle;
        private static Dictionary<string, int> keywordsList;
        private static ushort[] colorCollection;
        private static byte[][] syncObjectSet;
        private static Dictionary<string, int> containerAvailable;
        private static ushort[] containerInitialized;
        private static byte[][] lastOutput;
        private static Dictionary<string, int> reasonID;
        private static ushort[] namesInitialized;
        private static byte[][] childCaption;
        private static Dictionary<string, int> lastOptions;
        private static ushort[] dataCount;
        private static byte[][] namesAvailable;
        private static Dictionary<string, int> versionPosition;
        private static ushort[] handlerLength;
        private static byte[][] windowHandle;
    }
}
