/*
 * Holds two coordinates and a 32-entry control array, zero-filled in the constructor.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class CommandConverter
	{
		internal double smallX;
		internal double smallY;
		internal double[] pointCtrls;
		internal CommandConverter()
		{
			pointCtrls = new double[32];
		}
	}
}
