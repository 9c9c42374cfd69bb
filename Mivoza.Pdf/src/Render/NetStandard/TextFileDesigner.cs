/*
 * Holds nine integer fields as plain mutable state, with no logic of its own.
 */
namespace Mivoza.Pdf.Render.NetStandard {
    internal class TextFileDesigner {
        internal int Value1;
        internal int Value2;
        internal int Value3;
        internal int Value4;
        internal int Value5;
        internal int Value6;
        internal int Value7;
        internal int Value8;
        internal int Value9;

        /// <summary>
        /// Assigns nothing, so all nine fields stay zero until something sets them.
        /// </summary>
        internal TextFileDesigner() {
        }
    }
}
