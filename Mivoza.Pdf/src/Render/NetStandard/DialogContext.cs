/*
 * Groups numeric scalars and arrays as internal fields with no logic of their own, so any code in
 * the same assembly reads and writes them directly.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class DialogContext
	{
		/// <summary>
		/// No array is allocated here, so each array field stays null until it is assigned.
		/// </summary>
		internal double[] currentCancel;
		internal double[] previousManager;
		internal double[] activeNode;
		internal double[] namesInstance;
		internal double outputInstance;
		internal int containerMap;
		internal int keywordsToken;
		internal int childHandler;
		internal int nodeCount;
		internal double[] captionInitialized;
		internal double[] nextId;
		internal double messageList;
		internal double nextOptions;
		internal int propStoreEnabled;
		internal int previousFilter;
		internal double variableCollection;
		internal int rootHandler;
		internal uint previousOutput;
		internal int versionLength;
		internal int pathPosition;

		/// <summary>
		/// The empty constructor leaves every numeric field at zero.
		/// </summary>
		internal DialogContext()
		{
		}
	}
}
