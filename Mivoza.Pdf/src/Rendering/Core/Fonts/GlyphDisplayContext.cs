using System.ComponentModel;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering.Core.Fonts
{
  /// <summary>
  /// Represents a glyph display context.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class GlyphDisplayContext
  {
    /// <summary>
    /// Holds one glyph placement: either vector outlines or a bitmap surface, at position (x, y),
    /// with its glyph index.
    /// </summary>
    private GlyphDefinition vectorGlyph;
    private PdfRenderingSurface bitmapGlyph;
    private double x;
    private double y;
    private int glyphIndex;

    /// <summary>
    /// Creates a new instance of glyph display context.
    /// </summary>
    public GlyphDisplayContext()
    {
    }


    /// <summary>
    /// Gets or sets the vector glyph.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public GlyphDefinition VectorGlyph
    {
      get { return vectorGlyph; }
      set { vectorGlyph = value; }
    }

    /// <summary>
    /// Gets or sets the bitmap glyph.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public PdfRenderingSurface BitmapGlyph
    {
      get { return bitmapGlyph; }
      set { bitmapGlyph = value; }
    }

    /// <summary>
    /// Gets or sets the x position.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double X
    {
      get { return x; }
      set { x = value; }
    }

    /// <summary>
    /// Gets or sets the y position.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public double Y
    {
      get { return y; }
      set { y = value; }
    }

    /// <summary>
    /// Gets or sets the glyph index.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int GlyphIndex
    {
      get { return glyphIndex; }
      set { glyphIndex = value; }
    }
  }
}
