using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core.Fonts
{
  /// <summary>
  /// Represents a PDF vector font glyph definition.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class GlyphDefinition
  {
    /// <summary>
    /// Outline paths that together make up one glyph.
    /// </summary>
    private readonly List<GraphicPath> paths = new List<GraphicPath>();

    /// <summary>
    /// Creates a new PDF vector font glyph definition
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public GlyphDefinition()
    {
    }

    internal List<GraphicPath> FreeReference => paths;
  }
}
