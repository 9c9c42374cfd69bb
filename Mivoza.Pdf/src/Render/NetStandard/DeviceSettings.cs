/*
 * Builds a fixed grid of state: four 32-value coefficient rows and a 4-by-4 table of
 * MenuItemSettings.
 */
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class DeviceSettings
	{

		internal MenuItemSettings[][] mDispW;
		internal double[][] coefficient;

		internal DeviceSettings()
		{
			int i;

			coefficient = new double[4][];
			for (i = 0; i < 4; i++)
			{
				coefficient[i] = new double[32];
			}

			mDispW = new MenuItemSettings[4][];
			for (i = 0; i < mDispW.Length; i++)
			{
				mDispW[i] = new MenuItemSettings[4];
				for (int j = 0; j < mDispW[i].Length; j++)
				{
					// The constructor fills every cell, so no slot is left at its default.
					mDispW[i][j] = new MenuItemSettings();
				}
			}
		}
	}
}
