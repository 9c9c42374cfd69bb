using System.ComponentModel;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core
{
  /// <summary>
  /// Provides information about single element of render tree.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  [System.Diagnostics.DebuggerDisplay("{Command}")]
  public class PdfRenderNode
  {
    /// <summary>
    /// Command for renderer to render this element.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderCommand Command;

    /// <summary>
    /// Element to render.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public object DisplayItem;

    /// <summary>
    /// Transformation matrix for element.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfMatrix RenderingMatrix;

    /// <summary>
    /// Current transformation matrix.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfMatrix CTM;

    /// <summary>
    /// Color space for <see cref="Color"/>.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfColorSpace ColorSpace;

    /// <summary>
    /// Color used for rendering.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double[] Color;

    /// <summary>
    /// Alpha value.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double Alpha;

    /// <summary>
    /// Pattern to use for rendering element.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public GraphicPattern Pattern;

    /// <summary>
    /// Stroke context to use for rendering stroke.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public StrokeContext StrokeCtx;

    /// <summary>
    /// Blend mode for element.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfBlendMode BlendMode;

    /// <summary>
    /// Soft mask to use for element.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public GraphicSoftMask SoftMask;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public uint Flags;
    /// <summary>
    /// LLX, LLY, URX and URY form a box that the command constructor opens to -999999..999999 on
    /// both axes.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double LLX;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double LLY;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double URX;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double URY;

    /// <summary>
    /// The copy constructor leaves Next null, so a copied node starts out unlinked.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderNode Next;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderNode(PdfRenderCommand command)
    {
      Command = command;
      Flags = 0;
      // The default box is far wider than ordinary page coordinates until real bounds are
      // assigned.
      LLX = -999999;
      LLY = -999999;
      URX = 999999;
      URY = 999999;
    }

    /// <summary>
    /// This is a field-by-field copy. Array and other reference fields such as Color are shared
    /// with the source, so changing an element of Color affects both nodes.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderNode(PdfRenderNode source)
    {
      Command = source.Command;
      DisplayItem = source.DisplayItem;
      RenderingMatrix = source.RenderingMatrix;
      CTM = source.CTM;
      ColorSpace = source.ColorSpace;
      Color = source.Color;
      Alpha = source.Alpha;
      Pattern = source.Pattern;
      StrokeCtx = source.StrokeCtx;
      BlendMode = source.BlendMode;
      SoftMask = source.SoftMask;
      Flags = source.Flags;
      LLX = source.LLX;
      LLY = source.LLY;
      URX = source.URX;
      URY = source.URY;
    }
  }
}
