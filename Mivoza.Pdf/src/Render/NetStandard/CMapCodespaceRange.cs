/*
 * Holds three ushort values, set by the constructor and exposed through read-write properties;
 * nothing is derived from them.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class CMapCodespaceRange
	{
		private ushort currentCancel;

		private ushort previousManager;

		private ushort activeNode;

		internal ushort ViewForm
		{
			get
			{
				return currentCancel;
			}
			set
			{
				currentCancel = value;
			}
		}

		internal ushort SplitControl
		{
			get
			{
				return previousManager;
			}
			set
			{
				previousManager = value;
			}
		}

		internal ushort ExitForm
		{
			get
			{
				return activeNode;
			}
			set
			{
				activeNode = value;
			}
		}

		/// <summary>
		/// The arguments fill ViewForm, SplitControl and ExitForm, in that order.
		/// </summary>
		internal CMapCodespaceRange(ushort currentCancel, ushort previousManager, ushort activeNode)
		{
			this.currentCancel = currentCancel;
			this.previousManager = previousManager;
			this.activeNode = activeNode;
		}
	}
}
