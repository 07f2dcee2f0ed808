// Stand-in for the framework's FileBrowser (VALTABEX.Project.Extensions.Connectivity.DAE): lists files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
  public static class FileBrowser
  {
    /// <summary>
    /// Full paths of the files below rootFolder, sub-folders included, that match searchPattern, in name order.
    /// </summary>
    public static IEnumerable<string> ListFiles(string rootFolder, string searchPattern)
    {
      return Directory.GetFiles(Path.GetFullPath(rootFolder), searchPattern, SearchOption.AllDirectories)
        .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
    }
  }
}
