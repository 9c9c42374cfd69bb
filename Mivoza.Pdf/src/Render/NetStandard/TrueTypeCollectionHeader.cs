/*
 * Holds two long values and a long array, each behind a same-named property with no validation.
 * The array stays null until it is assigned.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class TrueTypeCollectionHeader
	{
		private long viewForm;
		private long splitControl;
		private long[] exitForm;

		public TrueTypeCollectionHeader()
		{
		}

		internal long ViewForm
		{
			get { return viewForm; }
			set { viewForm = value; }
		}

		internal long SplitControl
		{
			get { return splitControl; }
			set { splitControl = value; }
		}

		internal long[] ExitForm
		{
			get { return exitForm; }
			set { exitForm = value; }
		}
	}
}
