/*
 * Extends RenderNodeListWriter so that each recorded drawing or state operation reaches the tile
 * renderer at once. Each override first runs the base method. It then passes previousManager and
 * the stored settings to renderer.SortOutline, and finally moves previousManager up to
 * currentCancel, so the next call starts from the latest point. A few overrides skip the hand-off
 * when there is nothing to send or no EditMenuItem.
 */
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
  internal class ImmediateRenderNodeListWriter : RenderNodeListWriter
  {
    /// <summary>
    /// Passed unchanged on every SortOutline call; this writer never reads or alters it.
    /// </summary>
    private PdfRendererSettings settings;
    /// <summary>
    /// The tile renderer that receives every hand-off, assigned once in the constructor.
    /// </summary>
    private PdfTileRenderer renderer;

    /// <summary>
    /// renderer is called from the overrides, so it must be non-null before the first operation is
    /// recorded.
    /// </summary>
    internal ImmediateRenderNodeListWriter(PdfTileRenderer renderer, PdfRendererSettings settings)
    {
      this.renderer = renderer;
      this.settings = settings;
    }

    /// <summary>
    /// EditorBrowsable(Never) only hides the member from editor completion lists. It does not
    /// change what the override does.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void SplitControl(PdfRenderingGraphicsState state,
                                      PdfMatrix matrix)
    {
      // The base call comes first, so whatever it records is in place before previousManager is
      // handed to the renderer.
      base.SplitControl(state, matrix);
      renderer.SortOutline(this.previousManager, settings);
      // Moving previousManager to currentCancel here sets the point the next override starts from.
      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ExitForm(PdfRenderingGraphicsState state,
                                    PdfMatrix matrix)
    {
      base.ExitForm(state, matrix);

      renderer.SortOutline(this.previousManager, settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EditEditor(GraphicPath path,
                                    PdfRenderingGraphicsState state,
                                    PdfMatrix matrix)
    {
      // Only previousManager and settings reach the renderer. The path, state and matrix go to the
      // base method alone.
      base.EditEditor(path, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void HidePane(GraphicPath path,
                                    PdfRenderingGraphicsState state,
                                    PdfMatrix matrix,
                                    PdfFillMode fillMode,
                                    bool flag)
    {
      base.HidePane(path, state, matrix, fillMode, flag);

      this.renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void SortOutline(GraphicPath path,
                                    PdfRenderingGraphicsState state,
                                    PdfMatrix matrix,
                                    PdfFillMode fillMode,
                                    bool flag)
    {
      base.SortOutline(path, state, matrix, fillMode, flag);

      this.renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ConnectDirectory(GraphicPath path,
                                          PdfRenderingGraphicsState state,
                                          PdfMatrix matrix)
    {
      base.ConnectDirectory(path, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ResolveProcess()
    {
      // Parameterless operations such as ResolveProcess and ToggleStore still hand off, even
      // though no path, image or state is supplied.
      base.ResolveProcess();

      renderer.SortOutline(previousManager, settings);

      previousManager = currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ChangeVector(GraphicShading shading,
                                      PdfRenderingGraphicsState state,
                                      PdfMatrix matrix, bool flag)
    {
      base.ChangeVector(shading, state, matrix, flag);

      this.renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void GenerateBookmark(GraphicImage image,
                                          PdfRenderingGraphicsState state,
                                          PdfMatrix matrix)
    {
      base.GenerateBookmark(image, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ReduceReference(GraphicImage image,
                                          PdfRenderingGraphicsState state,
                                          PdfMatrix matrix)
    {
      base.ReduceReference(image, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void EnableOutline(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.EnableOutline(image, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void UnregisterServer(GraphicImage image, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.UnregisterServer(image, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void TestEditor(GraphicPattern pattern, PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      // For patterns, as for images, the hand-off happens after the base call returns. An
      // exception thrown by the base therefore skips both the hand-off and the advance.
      base.TestEditor(pattern, state, matrix);

      renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ChangeOutline(GraphicPattern pattern)
    {
      base.ChangeOutline(pattern);

      renderer.SortOutline(previousManager, settings);

      previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void AllocateDomain(GraphicPath path,
                                   PdfRenderingGraphicsState state,
                                   PdfMatrix matrix, bool flag)
    {
      base.AllocateDomain(path, state, matrix, flag);

      this.renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void AllocateConnection(double[] values, PdfRenderingGraphicsState state)
    {
      // With a null EditMenuItem nothing happens at all: the base method is not called and the
      // renderer receives nothing.
      if (state.EditMenuItem != null)
      {
        base.AllocateConnection(values, state);

        renderer.SortOutline(this.previousManager, settings);

        this.previousManager = this.currentCancel;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void BuildDomain(PdfRenderingGraphicsState state)
    {
      // Same null guard as AllocateConnection: without an EditMenuItem the state is neither passed
      // to the base nor sent on.
      if (state.EditMenuItem != null)
      {
        base.BuildDomain(state);

        renderer.SortOutline(previousManager, settings);

        previousManager = this.currentCancel;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void DisconnectBookmark(double[] values, PdfRenderingGraphicsState state)
    {
      base.DisconnectBookmark(values, state);

      // The base call always runs, but the renderer is called only if previousManager and
      // currentCancel are different objects. An operation that leaves them as the same object
      // sends nothing.
      if (!ReferenceEquals(this.previousManager, this.currentCancel))
      {
        renderer.SortOutline(this.previousManager, settings);

        this.previousManager = this.currentCancel;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void OpenPath(PdfRenderingGraphicsState state)
    {
      base.OpenPath(state);

      // Same identity check as DisconnectBookmark. ReferenceEquals ignores any overridden
      // equality, so two distinct objects always trigger a hand-off.
      if (!ReferenceEquals(previousManager, this.currentCancel))
      {
        renderer.SortOutline(previousManager, settings);

        previousManager = this.currentCancel;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void UnregisterProcess(double[] values,
                                   PdfRenderingGraphicsState state,
                                   PdfMatrix matrix,
                                   PdfTransparencyGroup group)
    {
      // Runs the base with the transparency group before the hand-off; the group itself is not
      // stored by this writer.
      base.UnregisterProcess(values, state, matrix, group);

      this.renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ToggleStore()
    {
      base.ToggleStore();

      renderer.SortOutline(previousManager, settings);

      previousManager = currentCancel;
    }

    /// <summary>
    /// Unlike the other overrides, this one has no EditorBrowsable attribute, which affects only
    /// editor visibility, not behaviour.
    /// </summary>
    internal override void TestAddin(PdfRenderingGraphicsState state, PdfMatrix matrix)
    {
      base.TestAddin(state, matrix);
      renderer.SortOutline(this.previousManager, settings);
      this.previousManager = this.currentCancel;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override int OrderStub(PdfStream stream,
                                    PdfRenderingGraphicsState state,
                                    PdfMatrix matrix,
                                    PdfMatrix secondMatrix)
    {
      // The base result is captured before the hand-off and returned after previousManager
      // advances, so the caller gets the base's value unchanged.
      int result = base.OrderStub(stream, state, matrix, secondMatrix);

      this.renderer.SortOutline(this.previousManager, this.settings);

      this.previousManager = this.currentCancel;

      return result;
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal override void ClearBitmap(GlyphDisplayContext context)
    {
      // ClearBitmap follows the same three steps: the base call, SortOutline with previousManager
      // and settings, then the advance.
      base.ClearBitmap(context);
      renderer.SortOutline(previousManager, settings);
      previousManager = this.currentCancel;
    }
  }
}
