/*
 * Builds a table of fixed-point resampling weights that maps each output index to a run of source
 * pixels. ChangeOutline drives construction: GenerateBookmark sizes one int array, then for each
 * output index ReduceReference starts a record, EnableOutline adds one kernel weight per source
 * pixel in the filter window, TestEditor corrects the largest weight toward a total of 256, and
 * UnregisterServer can then rearrange the record into ring order. Entries 0..rowCount−1 of the
 * array hold record offsets, and each record is [left, count, weights…], with weights in units of
 * 1/256.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;

namespace Mivoza.Pdf.Render.NetStandard
{
  internal class ResampleWeightTable
  {
    /// <summary>
    /// Starts at −1 and gains one for each started row plus one more at the end of ChangeOutline,
    /// so a finished table holds rowCount.
    /// </summary>
    private int index;
    private int maxContributions; // max contributions per row
    private int option;
    private bool flag;
    private int resetPending; // row record not yet started
    private int[] weights; // row offsets followed by [left, count, weights...] records

    internal int EditEditor
    {
      get { return index; }
      set { index = value; }
    }

    internal int HidePane
    {
      get { return maxContributions; }
      set { maxContributions = value; }
    }

    internal int SortOutline
    {
      get { return option; }
      set { option = value; }
    }

    internal bool ConnectDirectory
    {
      get { return flag; }
      set { flag = value; }
    }

    internal int ResolveProcess
    {
      get { return resetPending; }
      set { resetPending = value; }
    }

    internal int[] ChangeVector
    {
      get { return weights; }
      set { weights = value; }
    }

    internal static ResampleWeightTable GenerateBookmark(ResampleFilter filter, int srcSize, double dstSize, int rowCount, int option, bool flag)
    {
      int width;
      if (srcSize > dstSize)
      {
        // Downscaling widens the window by the size ratio; for example, support 2 with 100 source
        // and 50 destination pixels gives ceil(400 / 50) = 8 slots, capped at srcSize.
        width = (int)Math.Ceiling((2 * filter.SortOutline * srcSize) / dstSize);
        if (width > srcSize)
          width = srcSize;
      }
      else
      {
        // When upscaling, two support radii of source pixels cover each output pixel.
        width = 2 * filter.SortOutline;
      }

      // Sized as 1 + (width + 3)·(rowCount + 1) ints to hold the offset slots and the
      // variable-length records that follow them.
      var result = new ResampleWeightTable() { EditEditor = -1, HidePane = width, ChangeVector = new int[1 + ((width + 3) * (rowCount + 1))] };

      // Index 0 holds rowCount until row 0 starts, so row 0's record begins right after the offset
      // slots; ReduceReference then overwrites it with that offset.
      result.ChangeVector[0] = rowCount;
      result.SortOutline = option;
      result.ConnectDirectory = flag;

      return result;
    }

    internal static void ReduceReference(ResampleWeightTable serializer, int row)
    {
      int offset;
      serializer.EditEditor++;
      serializer.ResolveProcess = 1;

      // Each later record begins after the previous record's two header ints and its count
      // weights, so rows must be started in order.
      if (row == 0)
      {
        offset = serializer.ChangeVector[0];
      }
      else
      {
        offset = serializer.ChangeVector[row - 1];
        offset += 2 + serializer.ChangeVector[offset + 1];
      }

      serializer.ChangeVector[row] = offset;
      // Empty record; setting ResolveProcess to 1 makes the next EnableOutline call set left to
      // its own pixel.
      serializer.ChangeVector[offset] = 0;
      serializer.ChangeVector[offset + 1] = 0;
    }

    internal static void EnableOutline(ResampleWeightTable serializer, int row, int pixel, ResampleFilter filter, double offset, double weightScale, double distanceScale, int srcSize, double dstSize)
    {
      double distance;

      int left, count, p;
      // Distance from the output centre to the source pixel centre in destination units;
      // distanceScale (1 when downscaling, srcSize/dstSize when upscaling) converts it to kernel
      // units.
      distance = (row - offset + 0.5) - ((pixel + 0.5) * dstSize / srcSize);
      distance = distance * distanceScale;
      if (distance < 0)
        distance = -distance;
      var weight = filter.ConnectDirectory(distance) * weightScale;
      // Converts to 1/256 fixed point with rounding; for example, 0.3 becomes (int)77.3 = 77.
      int value = (int)(256 * weight + 0.5);
      if (value == 0)
        return; // contribution too small--skip
      // A source pixel outside the range is clamped to the nearest edge with zero weight, so its
      // slot exists but adds nothing.
      if (pixel < 0)
      {
        pixel = 0;
        value = 0;
      }
      else if (pixel >= srcSize)
      {
        pixel = srcSize - 1;
        value = 0;
      }

      if (serializer.ResolveProcess != 0)
      {
        serializer.ResolveProcess = 0;
        p = serializer.ChangeVector[row];
        serializer.ChangeVector[p] = pixel;
        serializer.ChangeVector[p + 1] = 0;
      }

      p = serializer.ChangeVector[row];
      left = serializer.ChangeVector[p++];
      count = serializer.ChangeVector[p++];
      // pixel lies before the current range: insert slots in front
      while (pixel < left)
      {
        // Shifts the stored weights one slot right so that a new leftmost pixel takes slot 0,
        // repeating until left reaches pixel.
        for (int j = count; j > 0; j--)
          serializer.weights[p + j] = serializer.weights[p + j - 1];
        serializer.weights[p] = 0; // start off accumulating at zero 
        left--;
        count++;
        serializer.weights[p - 2] = left;
        serializer.weights[p - 1] = count;
      }

      // Grows count one step at a time and zero-fills gaps; for example, left 3, count 2, pixel 7
      // zeroes slots 2 and 3, stores the value in slot 4 and leaves count at 5.
      if ((pixel - left) >= count)
      {
        // appending this pixel... 
        while ((pixel - left) >= (count = count + 1))
          serializer.weights[p + count - 1] = 0;
        serializer.weights[p + pixel - left] = value; // save our contribution 
        serializer.weights[p - 1] = count;
      }
      else
      {
        // add our contribution to current value 
        serializer.weights[p + pixel - left] += value;
      }
    }

    /// <summary>
    /// Copies the weights into the HidePane slots after them as scratch, pads with zeros to
    /// HidePane entries, and pulls left back so the run ends at srcSize. It then writes the weights
    /// back so that the weight for source pixel s lands in slot s mod HidePane, offset by i when
    /// left moved; for example, with HidePane 4 and left 5, pixel 5 goes to slot 1 and pixel 8 to
    /// slot 0.
    /// </summary>
    internal static void UnregisterServer(ResampleWeightTable serializer, int row, int srcSize)
    {
      var p = serializer.ChangeVector[row];
      var left = serializer.ChangeVector[p++];
      var count = serializer.ChangeVector[p++];
      var indices = serializer.HidePane;
      var data = p + indices;
      var index = 0;

      for (; index < count; index++)
        serializer.ChangeVector[data + index] = serializer.ChangeVector[p + index];
      var i = 0;

      if (count < indices)
      {
        Array.Clear(serializer.ChangeVector, data + count, indices - count);
        count = indices;
        if (count + left > srcSize)
        {
          i = count + left - srcSize;
          left = srcSize - count;
          serializer.weights[p - 2] = left;
        }
        serializer.weights[p - 1] = count;
      }

      for (index = 0; index < count; index++)
        serializer.weights[p + ((left + index + i) % indices)] = serializer.weights[data + index];
    }

    /// <summary>
    /// Adds 256 minus the row sum to the largest weight (the first one on ties), so every interior
    /// row sums to exactly 256, while the first and last rows are adjusted only when they exceed
    /// 256. For example, 60, 130, 60 becomes 60, 136, 60. An empty record leaves max_index at 0,
    /// and the check skips it.
    /// </summary>
    internal static void TestEditor(ResampleWeightTable serializer, int row, int rowCount)
    {
      int p;
      var isum = 0;
      var maxVal = -256;
      int max_index = 0;

      p = serializer.ChangeVector[row];
      // Skips left; only count and the weights matter here.
      p++;
      {
        var count = serializer.ChangeVector[p++];
        for (var i = 0; i < count; i++)
        {
          var weight = serializer.ChangeVector[p++];
          isum += weight;
          if (weight > maxVal)
          {
            maxVal = weight;
            // p has already moved past the weight, so its position is max_index − 1.
            max_index = p;
          }
        }
      }

      if ((row != 0 && row != (rowCount - 1)) || isum > 256)
      {
        if ((max_index - 1) >= 0)
          serializer.ChangeVector[max_index - 1] += (256 - isum);
      }
    }

    internal static ResampleWeightTable ChangeOutline(int srcSize, double offset, double dstSize, ResampleFilter filter,
      int arrange, int rowCount, int option, bool flag)
    {
      ResampleWeightTable result;
      double scale_factor_y;
      double xscale, yscale;
      double center;
      int left, right;
      int y;

      // When downscaling, xscale lowers the kernel's height and widens its reach; when upscaling,
      // yscale stretches distances into kernel units.
      if (dstSize < srcSize)
      {
        xscale = dstSize / srcSize;
        yscale = 1.0;
      }
      else
      {
        xscale = 1.0;
        yscale = srcSize / dstSize;
      }

      scale_factor_y = filter.SortOutline / xscale;
      result = GenerateBookmark(filter, srcSize, dstSize, rowCount, option, flag);
      if (result == null)
        return (null);

      for (y = 0; y < rowCount; y++)
      {
        // Source-space centre of output index y; for example, with 100 → 50, offset 0 and y = 0 it
        // is 0.5·2 − 0.5 = 0.5, and support 1 (scale_factor_y 2) gives the window −1..2.
        center = ((y - offset + 0.5) * srcSize / dstSize) - 0.5;
        left = (int)Math.Ceiling(center - scale_factor_y);
        right = (int)Math.Floor(center + scale_factor_y);
        ReduceReference(result, y);
        for (var weightOffset = left; weightOffset <= right; weightOffset++)
        {
          EnableOutline(result, y, weightOffset, filter, offset, xscale, yscale, srcSize, dstSize);
        }

        TestEditor(result, y, rowCount);
        // Ring ordering runs after normalisation, so it only moves weights and never changes their
        // values.
        if (arrange != 0)
          UnregisterServer(result, y, srcSize);
      }

      result.EditEditor++;
      return (result);
    }
  }
}
