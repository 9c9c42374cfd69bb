/*
 * Carries stroke state as public mutable fields: the transform, flatness, join, cap, width and
 * miter limit, the dash settings, the Beg, Seg, Sn, Bn and IsDot values, and the current point.
 * The parameterless constructor gives Beg and Seg four zeroed slots. The copy constructor makes a
 * snapshot with its own arrays and matrix object, so later writes to the copy's Beg, Seg,
 * DashPattern or Ctm object do not reach the source.
 */
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Rendering.Core
{
  [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
  public class StrokeContext
  {
    /// <summary>
    /// Only Beg and Seg are allocated; Ctm and DashPattern stay null until set.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public StrokeContext ()
    {
      Beg = new double[4];
      Seg = new double[4];
    }
    /// <summary>
    /// Chaining to the parameterless constructor first makes sure Beg and Seg exist before
    /// Array.Copy writes into them.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public StrokeContext (StrokeContext src)
      : this ()
    {
      // A separate PdfMatrix object is built from the source's matrix instead of sharing the
      // reference.
      Ctm = new PdfMatrix (src.Ctm);
      Flatness = src.Flatness;
      LineJoin = src.LineJoin;
      LineCap = src.LineCap;
      LineWidth = src.LineWidth;
      MiterLimit = src.MiterLimit;

      // Exactly four elements are copied, so a source whose Beg or Seg was replaced by a shorter
      // array makes Array.Copy throw.
      System.Array.Copy (src.Beg, this.Beg, 4);
      System.Array.Copy (src.Seg, this.Seg, 4);

      this.Sn = src.Sn;
      this.Bn = src.Bn;
      this.IsDot = src.IsDot;

      // A null dash pattern stays null in the copy; otherwise the copy gets its own array of the
      // same length, e.g. {3, 2} becomes a new two-element array.
      if (src.DashPattern != null)
      {
        DashPattern = new double[src.DashPattern.Length];
        System.Array.Copy (src.DashPattern, DashPattern, this.DashPattern.Length);
      }
      // Dash phase, toggle, offset and phase are plain values, so the copy starts from the same
      // dash-related state as the source.
      DashPhase = src.DashPhase;
      Toggle = src.Toggle;
      Offset = src.Offset;

      Phase = src.Phase;

      CurrentX = src.CurrentX;
      CurrentY = src.CurrentY;
    }

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public PdfMatrix Ctm;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double Flatness;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public PdfLineJoin LineJoin;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public PdfLineCap LineCap;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double LineWidth;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double MiterLimit;

    /// <summary>
    /// Set to four elements by the constructor; the copy constructor relies on that length.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double[] Beg;

    /// <summary>
    /// Also four elements long, under the same rule as Beg.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double[] Seg;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public int Sn;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public int Bn;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public bool IsDot;

    /// <summary>
    /// May be null; only the copy constructor here checks for that.
    /// </summary>
    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double[] DashPattern;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double DashPhase;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public bool Toggle;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public int Offset;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double Phase;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double CurrentX;

    [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
    public double CurrentY;
  }
}
