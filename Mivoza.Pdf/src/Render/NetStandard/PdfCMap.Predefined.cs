/*
 * Loads the predefined CMaps that PdfCMap.ToggleStore chooses by name. Each wrapper passes one
 * resource name to LoadPredefined, which inflates the embedded resource into memory and parses it
 * with BuildDomain. Each call parses the resource again and returns a new map, because nothing
 * here caches the result.
 */
using System.IO;
using System.IO.Compression;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal partial class PdfCMap
	{
		/// <summary>
		/// Each wrapper returns a newly parsed map on every call, so a caller that needs the map
		/// more than once should keep it.
		/// </summary>
		private static PdfCMap TestAddin()
		{
			return LoadPredefined("Adobe-CNS1-UCS2");
		}

		private static PdfCMap OrderStub()
		{
			return LoadPredefined("Adobe-GB1-UCS2");
		}

		private static PdfCMap ClearBitmap()
		{
			return LoadPredefined("Adobe-Japan1-UCS2");
		}

		private static PdfCMap ResolveMethod()
		{
			return LoadPredefined("Adobe-Korea1-UCS2");
		}

		private static PdfCMap SelectToolbar()
		{
			return LoadPredefined("UniCNS-UCS2-H");
		}

		private static PdfCMap DisposeActivity()
		{
			return LoadPredefined("UniGB-UCS2-H");
		}

		private static PdfCMap CheckPlugin()
		{
			return LoadPredefined("UniGB-UTF16-H");
		}

		private static PdfCMap DisableSolution()
		{
			return LoadPredefined("GBK-EUC-H");
		}

		private static PdfCMap Uncheck()
		{
			return LoadPredefined("UniJIS-UCS2-H");
		}

		private static PdfCMap RemoveIcon()
		{
			return LoadPredefined("KSCpc-EUC-H");
		}

		private static PdfCMap BatchBuildDialog()
		{
			return LoadPredefined("KSCms-UHC-H");
		}

		private static PdfCMap OrderImage()
		{
			return LoadPredefined("UniKS-UTF16-H");
		}

		/// <summary>
		/// Reads an embedded CMap (Resources/CMaps/name.bin, deflate; made by tools/make-render-data.py
		/// from Debian's poppler-data) through BuildDomain. The Adobe-*-UCS2 maps are stored as
		/// cidchar/cidrange blocks whose values are the UCS-2 code points.
		/// </summary>
		private static PdfCMap LoadPredefined(string name)
		{
			MemoryStream data = new MemoryStream();
			using (Stream resource = typeof(PdfCMap).Assembly.GetManifestResourceStream("Mivoza.Pdf.Render.NetStandard.Resources.CMaps." + name + ".bin"))
			using (DeflateStream inflater = new DeflateStream(resource, CompressionMode.Decompress))
			{
				// The whole inflated CMap is copied into memory because BuildDomain takes a
				// PdfCosStream built from a byte array.
				inflater.CopyTo(data);
			}

			PdfCMap cmap = BuildDomain(new PdfCosStream(data.ToArray()));
			// BuildDomain never sets a name, so the resource name is assigned here after parsing.
			cmap.EditEditor = name;
			return cmap;
		}
	}
}
