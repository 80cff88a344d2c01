namespace PeldaDex.Common {
  using System.Drawing;
  using System.Windows.Forms;

  /// <summary>
  /// Utility class that helps rendering things
  /// </summary>
  public class RenderUtilities {
    public static int MeasureHeight(Graphics graphics, string text, Font font, int width) {
      SizeF ss = graphics.MeasureString(text, font, width);
      return (int)ss.Height;
    }

    public static int MeasureWidth(Graphics graphics, string text, Font font) {
      SizeF ss = graphics.MeasureString(text, font);
      return (int)ss.Width;
    }

    /// <summary>
    /// All sizes in our sizing dlls are in dpi-independent 96dpi. This function scales
    /// norm dpi values to our dpi-dependent values that our code expects.
    /// </summary>
    public static int ScalePixelsToDesignedDpi(int pixels, Graphics graphics) {
      // Integer math truncates. For example, 150 at 120 dpi gives 150*96/120 = 120. A DpiX below 1
      // would divide by zero.
      return pixels * 96 / (int)graphics.DpiX;
    }

    /// <summary>
    /// Our sizing constants are in dpi-independent 96dpes. This scales a X pixel value to 
    /// the users's DpiX.
    /// </summary>
    public static int ScalePixelsFromDesignedDpiX(int pixels, Graphics graphics) {
      // For example, 100 at 144 dpi gives 100*144/96 = 150. Fractional dpi values are truncated
      // before multiplying.
      return pixels * (int)graphics.DpiX / 96;
    }

    /// <summary>
    /// Our sizing constants are in dpi-independent 96dpi. This scales a Y pixel value to 
    /// the user's DpiY.
    /// </summary>
    public static int ScalePixelsFromDesignedDpiY(int pixels, Graphics graphics) {
      return pixels * (int)graphics.DpiY / 96;
    }

    /// <summary>
    /// Mimic Windows explorer doing '...' thing at end of file paths
    /// when too long to fit display.
    /// </summary>
    public static string TruncateFilePath(string path, int width, Font font) {
      // A separate copy is made because ModifyString makes MeasureText write the ellipsis into the
      // string's own buffer. Without it, the caller's string, or a shared interned one, would be
      // changed.
      string truncatedPath = string.Copy(path);
      TextRenderer.MeasureText(truncatedPath, font, new Size(width, 0),
                               TextFormatFlags.PathEllipsis | TextFormatFlags.ModifyString);
      return truncatedPath;
    }
  }
}
