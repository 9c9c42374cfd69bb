/*
 * Plain state holder with two fixed 32-slot coefficient arrays, counters and size values, and no
 * logic of its own.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    internal class ClientQueue
    {
        /// <summary>
        /// Both arrays start zero-filled at length 32, and nothing here resizes them.
        /// </summary>
        internal double[] coefficient = new double[32];
        internal double[] coefficientHandled = new double[32];
        internal int cWin;
        internal int cRow;
        internal int cCount;
        internal int mUnvisible;
        internal double originG;
        internal double sizeG;
        internal double sizeB;
        internal double sizeA;
        internal ClientQueue()
        {
        }
    }
}
