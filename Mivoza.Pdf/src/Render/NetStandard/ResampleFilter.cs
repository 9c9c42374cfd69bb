/*
 * Defines one-dimensional resampling kernels, each paired with a support radius, for building
 * resampling weight tables. Each static property creates its instance on first access and returns
 * that same instance afterwards. The kernels expect a non-negative distance (the weight table
 * passes an absolute value) and return zero at or beyond their cut-off.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{

  internal class ResampleFilter
  {
    /// <summary>
    /// Radius in kernel units beyond which the kernel is zero; the weight table uses it to size
    /// each record and the source window for each output pixel.
    /// </summary>
    private int support;

    private FilterKernelFunction filter; // filter pointer

    private static ResampleFilter triangleInstance;
    private static ResampleFilter boxInstance;
    private static ResampleFilter cubicInstance;
    private static ResampleFilter lanczos2Instance;
    private static ResampleFilter lanczos3Instance;
    private static ResampleFilter mitchellInstance;

    internal ResampleFilter(int support, FilterKernelFunction filter)
    {
      this.support = support;
      this.filter = filter;
    }

    internal int SortOutline
    {
      get { return support; }
      set { support = value; }
    }

    internal FilterKernelFunction ConnectDirectory
    {
      get { return filter; }
      set { filter = value; }
    }

    internal static ResampleFilter ResolveProcess
    {
      get
      {
        if (triangleInstance == null)
        {
          triangleInstance = new ResampleFilter(1, TriangleFilter);
        }

        return triangleInstance;
      }
    }

    internal static ResampleFilter ChangeVector
    {
      get
      {
        if (boxInstance == null)
        {
          boxInstance = new ResampleFilter(1, BoxFilter);
        }

        return boxInstance;
      }
    }

    internal static ResampleFilter GenerateBookmark
    {
      get
      {
        if (cubicInstance == null)
        {
          cubicInstance = new ResampleFilter(1, CubicFilter);
        }

        return cubicInstance;
      }
    }

    internal static ResampleFilter ReduceReference
    {
      get
      {
        if (lanczos2Instance == null)
        {
          lanczos2Instance = new ResampleFilter(2, Lanczos2Filter);
        }

        return lanczos2Instance;
      }
    }

    internal static ResampleFilter EnableOutline
    {
      get
      {
        if (lanczos3Instance == null)
        {
          lanczos3Instance = new ResampleFilter(3, Lanczos3Filter);
        }

        return lanczos3Instance;
      }
    }

    internal static ResampleFilter UnregisterServer
    {
      get
      {
        if (mitchellInstance == null)
        {
          mitchellInstance = new ResampleFilter(2, MitchellFilter);
        }

        return mitchellInstance;
      }
    }

    /// <summary>
    /// Linear falloff from 1 at x = 0 to 0 at x = 1; for example, x = 0.25 gives 0.75.
    /// </summary>
    private static double TriangleFilter(double x)
    {
      if (x >= 1.0)
        return 0.0;
      else
        return 1.0 - x;
    }

    /// <summary>
    /// Constant 1 below 0.5 and zero beyond, so only the nearest source pixel gets weight even
    /// though its support is 1.
    /// </summary>
    private static double BoxFilter(double x)
    {
      if (x >= 0.5)
        return 0.0;
      else
        return 1.0;
    }

    /// <summary>
    /// The cubic 2x³ − 3x² + 1, which is 1 at 0 and 0 at 1 with zero slope at both ends; x = 0.5
    /// gives 1 + (1 − 3)·0.25 = 0.5.
    /// </summary>
    private static double CubicFilter(double x)
    {
      if (x >= 1.0)
        return 0.0;
      else
        return 1.0 + (((2.0 * x) - 3.0) * x * x);
    }

    /// <summary>
    /// sinc(x)·sinc(x/2) on [0, 2); x = 0 is handled separately because the formula would divide
    /// zero by zero there.
    /// </summary>
    private static double Lanczos2Filter(double x)
    {
      if (x >= 2.0)
        return (0.0);
      else if (x == 0.0)
        return 1.0;
      else
        return ((Math.Sin(Math.PI * x) / (Math.PI * x)) *
            (Math.Sin(Math.PI * x / 2.0) / (Math.PI * x / 2.0)));
    }

    /// <summary>
    /// The same product with a window of 3, matching the support of 3 given to its instance.
    /// </summary>
    private static double Lanczos3Filter(double x)
    {
      if (x >= 3.0)
        return (0.0);
      else if (x == 0.0)
        return 1.0;
      else
        return ((Math.Sin(Math.PI * x) / (Math.PI * x)) *
            (Math.Sin(Math.PI * x / 3.0) / (Math.PI * x / 3.0)));
    }

    /// <summary>
    /// Two cubic pieces over 18 that both give 1/18 at x = 1 and reach 0 at x = 2; the peak at x =
    /// 0 is 16/18 ≈ 0.889.
    /// </summary>
    private static double MitchellFilter(double x)
    {
      if (x >= 2.0)
        return 0.0;
      if (x >= 1.0)
        return (((((-7.0 * x) + 36.0) * x - 60.0) * x + 32.0) / 18.0);
      else
        return ((((21.0 * x) - 36.0) * x * x + 16.0) / 18.0);
    }
  }
}
