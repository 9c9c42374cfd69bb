using System.IO;
using System.IO.Compression;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal partial class ConfigProvider
	{
		private static ConfigProvider TestAddin()
		{
			return LoadPredefined("Adobe-CNS1-UCS2");
		}

		private static ConfigProvider OrderStub()
		{
			return LoadPredefined("Adobe-GB1-UCS2");
		}

		private static ConfigProvider ClearBitmap()
		{
			return LoadPredefined("Adobe-Japan1-UCS2");
		}

		private static ConfigProvider ResolveMethod()
		{
			return LoadPredefined("Adobe-Korea1-UCS2");
		}

		private static ConfigProvider SelectToolbar()
		{
			return LoadPredefined("UniCNS-UCS2-H");
		}

		private static ConfigProvider DisposeActivity()
		{
			return LoadPredefined("UniGB-UCS2-H");
		}

		private static ConfigProvider CheckPlugin()
		{
			return LoadPredefined("UniGB-UTF16-H");
		}

		private static ConfigProvider DisableSolution()
		{
			return LoadPredefined("GBK-EUC-H");
		}

		private static ConfigProvider Uncheck()
		{
			return LoadPredefined("UniJIS-UCS2-H");
		}

		private static ConfigProvider RemoveIcon()
		{
			return LoadPredefined("KSCpc-EUC-H");
		}

		private static ConfigProvider BatchBuildDialog()
		{
			return LoadPredefined("KSCms-UHC-H");
		}

		private static ConfigProvider OrderImage()
		{
			return LoadPredefined("UniKS-UTF16-H");
		}

		/// <summary>
		/// Reads an embedded CMap (Resources/CMaps/name.bin, deflate; made by tools/make-render-data.py
		/// from Debian's poppler-data) through BuildDomain. The Adobe-*-UCS2 maps are stored as
		/// cidchar/cidrange blocks whose values are the UCS-2 code points.
		/// </summary>
		private static ConfigProvider LoadPredefined(string name)
		{
			MemoryStream data = new MemoryStream();
			using (Stream resource = typeof(ConfigProvider).Assembly.GetManifestResourceStream("Mivoza.Pdf.Render.NetStandard.Resources.CMaps." + name + ".bin"))
			using (DeflateStream inflater = new DeflateStream(resource, CompressionMode.Decompress))
			{
				inflater.CopyTo(data);
			}

			ConfigProvider cmap = BuildDomain(new PdfCosStream(data.ToArray()));
			cmap.EditEditor = name;
			return cmap;
		}
	}
}
