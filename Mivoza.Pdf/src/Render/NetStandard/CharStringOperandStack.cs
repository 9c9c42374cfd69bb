/*
 * Holds doubles in a growable array that is read from both ends. Pushes and pops use the top
 * index, bottom reads advance a second index, and the indexer counts from that bottom. The live
 * count is top minus bottom plus one. When a pop or a bottom read empties the stack, both indices
 * reset, so the array is reused from slot 0.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class CharStringOperandStack
	{
		bool currentCancel;
		double[] previousManager;
		int activeNode;
		int namesInstance;

		/// <summary>
		/// The default room is 128 values. ExitForm adds 128 more whenever the next slot would fall
		/// outside the array.
		/// </summary>
		internal CharStringOperandStack()
			: this(128)
		{
		}

		internal CharStringOperandStack(int currentCancel)
			: this(currentCancel, false)
		{
		}

		internal CharStringOperandStack(int currentCancel, bool previousManager)
		{
			this.previousManager = new double[currentCancel];
			this.activeNode = -1;
			this.namesInstance = 0;
			this.currentCancel = previousManager;

		}

		internal int SplitControl
		{
			get
			{
				return activeNode - namesInstance + 1;
			}
		}

		internal void ExitForm(double currentCancel)
		{
			if (activeNode + 1 >= previousManager.Length)
			{
				double[] nodes = new double[previousManager.Length + 128];
				Array.Copy(previousManager, 0, nodes, 0, previousManager.Length);
				this.previousManager = nodes;
			}
			activeNode++;
			this.previousManager[activeNode] = currentCancel;
		}

		internal double EditEditor()
		{
			// An empty stack reads as 0.0 here and in both removal methods, rather than throwing.
			if (SplitControl == 0)
			{
				return 0.0;
			}

			return previousManager[activeNode];
		}

		internal double HidePane()
		{
            if (SplitControl == 0)
            {
                return 0.0;
            }
            double result = previousManager[activeNode];
            activeNode--;
            
			if (SplitControl == 0)
            {
                ConnectDirectory();
            }

            return result;
        }

		internal double SortOutline()
		{
            if (SplitControl == 0)
            {
                return 0.0;
            }
            // Takes the oldest entry, so pushes of 1, 2 and 3 come back as 1, 2 and 3.
            double result = previousManager[namesInstance];
            namesInstance++;
            
			if (SplitControl == 0)
            {
                ConnectDirectory();
            }

            return result;
        }

		internal void ConnectDirectory()
		{
			activeNode = -1;
			namesInstance = 0;
		}

		[System.Runtime.CompilerServices.IndexerName("ResolveProcess")]
		internal double this[int currentCancel]
		{
			get
			{				
				return previousManager[currentCancel + namesInstance];
			}
		}

		/// <summary>
		/// Rotates the top currentCancel entries by previousManager places. With top entries a, b,
		/// c (c topmost), a shift of 1 gives c, a, b and a shift of -1 gives b, c, a. A count of 0,
		/// a shift of 0, or a shift that is a multiple of the count changes nothing.
		/// </summary>
		internal void ChangeVector(int currentCancel, int previousManager)
		{
			if (currentCancel == 0 || previousManager == 0 || (previousManager % currentCancel) == 0)
			{
				return;
			}

			previousManager = previousManager % currentCancel;
			double[] nodes = new double[currentCancel];

			if (previousManager > 0)
			{
				int index = previousManager;
				for (int i = 0; i < currentCancel; i++)
				{
					nodes[index] = this.previousManager[activeNode - currentCancel + 1 + i];
					index++;
					if (index >= nodes.Length)
					{
						index = 0;
					}
				}
			}
			else
			{
				int index = nodes.Length + previousManager - 1;
				for (int i = currentCancel - 1; i >= 0; i--)
				{
					nodes[index] = this.previousManager[activeNode - (currentCancel - 1 - i)];
					index--;
					if (index < 0)
					{
						index = nodes.Length - 1;
					}
				}
			}

			Array.Copy(nodes, 0, this.previousManager, activeNode - nodes.Length + 1, nodes.Length);
		}
	}
}
