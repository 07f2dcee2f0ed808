// Stand-in for the framework's ImageHelper (VALTABEX.Project.Extensions.Connectivity.DAE), which reads hidden
// content out of an image. No such reader is part of this stand-in: Extract returns no decoded text.
using System.Drawing;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
  public static class ImageHelper
  {
    /// <summary>
    /// Returns an empty string.
    /// </summary>
    public static string Extract(Bitmap image, int index, char separator)
    {
      return string.Empty;
    }
  }
}
