// Stand-in for the framework's IniFile (VALTABEX.Project.Extensions.Connectivity.Storage), a managed reader and
// writer of "[section]" / "key=value" files in the manner of GetPrivateProfileString: sections and keys are
// case-insensitive, a missing entry gives the default. Values are kept as written: inner tabs stay and ';' or
// '#' inside a value is no comment (only whole lines starting with them are skipped).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VALTABEX.Project.Extensions.Connectivity.Storage
{
  public class IniFile
  {
    #region fields
    private readonly object _FileLock = new object();
    private static readonly Encoding _Encoding = new UTF8Encoding(false);
    #endregion

    #region constructor and properties
    public IniFile(string path)
    {
      FullName = Path.GetFullPath(path);
    }

    public string FullName { get; private set; }

    public bool Exists
    {
      get { return File.Exists(FullName); }
    }
    #endregion

    #region methods
    public string ReadValue(string section, string key, string defaultValue)
    {
      lock (_FileLock)
      {
        if (!Exists)
        {
          return defaultValue;
        }

        bool inSection = false;
        foreach (string line in File.ReadAllLines(FullName, _Encoding))
        {
          string sectionName;
          if (isSection(line, out sectionName))
          {
            inSection = sectionName.Equals(section, StringComparison.OrdinalIgnoreCase);
          }
          else if (inSection && isKey(line, key))
          {
            return line.Substring(line.IndexOf('=') + 1);
          }
        }
        return defaultValue;
      }
    }

    /// <summary>
    /// Replaces the value of the key, or adds the key, the section and the file as needed.
    /// </summary>
    public void WriteValue(string section, string key, string value)
    {
      lock (_FileLock)
      {
        List<string> lines = Exists ? new List<string>(File.ReadAllLines(FullName, _Encoding)) : new List<string>();
        string entry = key + "=" + value;

        int sectionLine = -1;
        int insertAt = -1;
        for (int i = 0; i < lines.Count; i++)
        {
          string sectionName;
          if (isSection(lines[i], out sectionName))
          {
            if (sectionLine >= 0) break;
            if (sectionName.Equals(section, StringComparison.OrdinalIgnoreCase))
            {
              sectionLine = i;
              insertAt = i + 1;
            }
          }
          else if (sectionLine >= 0)
          {
            if (isKey(lines[i], key))
            {
              lines[i] = lines[i].Substring(0, lines[i].IndexOf('=') + 1) + value;
              File.WriteAllLines(FullName, lines, _Encoding);
              return;
            }
            if (lines[i].Trim().Length > 0) insertAt = i + 1;
          }
        }

        if (sectionLine < 0)
        {
          lines.Add("[" + section + "]");
          lines.Add(entry);
        }
        else
        {
          lines.Insert(insertAt, entry);
        }
        File.WriteAllLines(FullName, lines, _Encoding);
      }
    }

    private static bool isSection(string line, out string sectionName)
    {
      string trimmed = line.Trim();
      bool result = trimmed.StartsWith("[") && trimmed.EndsWith("]");
      sectionName = result ? trimmed.Substring(1, trimmed.Length - 2).Trim() : null;
      return result;
    }

    private static bool isKey(string line, string key)
    {
      string trimmed = line.TrimStart();
      int equals = line.IndexOf('=');
      return equals > 0 && !trimmed.StartsWith(";") && !trimmed.StartsWith("#")
        && line.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase);
    }
    #endregion
  }
}
