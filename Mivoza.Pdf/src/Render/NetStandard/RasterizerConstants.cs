/*
 * Holds compile-time numeric constants for the rasterizer: a symmetric integer range, the double
 * machine epsilon (2^-52), the square root of two, pi narrowed to float, and several plain counts.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard {
    /// <summary>
    /// Shared numeric constants for the rasterizer.
    /// </summary>
    internal class RasterizerConstants {
        internal const int MinLimit = -1048576; 
        internal const int MaxLimit = 1048576;  
        internal const double DoubleEpsilon = 2.220446049250313E-16; 
        internal const double SquareRootOfTwo = 1.4142135623730951;
        internal const int Count32 = 32; 
        internal const float Pi = (float)Math.PI; 
        internal const int Count17 = 17; 
        internal const int Count15 = 15; 
        internal const int Count256 = 256;
    }
}
