/*
 * Turns a PDF soft-mask dictionary into a GraphicSoftMask. The G stream becomes the mask form. BC
 * supplies the backdrop, or zeros sized by the group's color space, with gray as the fallback. S
 * decides luminosity, and a TR dictionary gives the transfer function. SoftMaskSurface is not set
 * here and stays null until a caller fills it.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core
{
  /// <summary>
  /// Represents graphic state soft mask.
  /// </summary>
  [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
  public class GraphicSoftMask
  {
    /// <summary>
    /// Gets which mask.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public PdfFormXObject Mask { get; set; }
    /// <summary>
    /// Gets which luminosity.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public bool Luminosity { get; set; }
    /// <summary>
    /// Gets which back drop color.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double[] BackdropColor { get; set; }
    /// <summary>
    /// Gets which soft mask surface.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public PdfRenderingSurface SoftMaskSurface { get; set; }
    /// <summary>
    /// Gets which transfer function.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public PdfFunction TransferFunction { get; set; }

    /// <summary>
    /// Returns null when G is missing or is not a stream, and then no other key is read, so callers
    /// must check for null.
    /// </summary>
    internal static GraphicSoftMask ExitForm (PdfCosDictionary softMaskDictionary)
    {
      GraphicSoftMask softMask = null;
      PdfCosStream groupStream = softMaskDictionary[PdfNames.G] as PdfCosStream;
      if (groupStream != null)
      {
        softMask = new GraphicSoftMask ();
        softMask.Mask = new PdfFormXObject (groupStream);
        PdfTransparencyGroup group = softMask.Mask.TransparencyGroup as PdfTransparencyGroup;
        // Gray is used only to size the default backdrop when there is no transparency group or
        // the group has no color space.
        PdfColorSpace colorSpace = new PdfGrayColorSpace ();
        if (group != null)
        {
          if (group.ColorSpace != null)
          {
            colorSpace = group.ColorSpace;
          }
        }
        PdfCosArray backdrop = softMaskDictionary[PdfNames.BC] as PdfCosArray;
        if (backdrop != null)
        {
          softMask.BackdropColor = CosNumberArrayReader.FreeReference (backdrop);
        }
        else
        {
          // The default backdrop is all zeros, one entry per component, so a three-component group
          // color space gives {0, 0, 0}.
          softMask.BackdropColor = new double[colorSpace.ColorComponentCount];
        }
        // S is compared with its leading slash. A missing S reads as the empty default, so it and
        // any other value leave Luminosity false.
        softMask.Luminosity = softMaskDictionary.GetKeyValueAsString (PdfNames.S, "") == "/Luminosity";
        // TR is used only when it is a dictionary; any other form leaves TransferFunction null.
        PdfCosDictionary transfer = softMaskDictionary[PdfNames.TR] as PdfCosDictionary;
        if (transfer != null)
        {
          softMask.TransferFunction = PdfFunction.CreateFromCosFunction (transfer);
        }
      }
      return softMask;
    }
  }
}
