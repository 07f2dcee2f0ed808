// Stand-in for the framework's server-side ValueWrapper (VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier):
// the rows of strings, ints and booleans a call answers with. It is serialized as
// {"ClientLocation","CallerId","AnyValue","BoolValues","IntValues","StringValues"}; the client reads the rows
// back with JsonNetWrapper.ValueWrapper. A kind of row stays null until something is set.
using System;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  public class ValueWrapper
  {
    #region constructors
    public ValueWrapper()
    {
    }

    /// <summary>
    /// Creates the given numbers of string, int and bool rows; no row kind of the callers belongs to the
    /// fourth count.
    /// </summary>
    public ValueWrapper(int stringRows, int intRows, int boolRows, int otherRows)
    {
      StringValues = new string[stringRows][];
      IntValues = new int[intRows][];
      BoolValues = new bool[boolRows][];
    }
    #endregion

    #region properties
    public string ClientLocation { get; set; }

    public string CallerId { get; set; }

    public object AnyValue { get; set; }

    public bool[][] BoolValues { get; private set; }

    public int[][] IntValues { get; private set; }

    public string[][] StringValues { get; private set; }
    #endregion

    #region methods
    /// <summary>
    /// Row index holds the one value.
    /// </summary>
    public void SetBoolValue(int index, bool value)
    {
      BoolValues = withRow(BoolValues, index, new bool[] { value });
    }

    /// <summary>
    /// Row index holds the one value.
    /// </summary>
    public void SetStringValue(int index, string value)
    {
      StringValues = withRow(StringValues, index, new string[] { value });
    }

    public void SetStringValues(int index, params string[] values)
    {
      StringValues = withRow(StringValues, index, values);
    }

    public void SetIntValues(int index, int[] values)
    {
      IntValues = withRow(IntValues, index, values);
    }

    public string[] GetStringValues(int index)
    {
      return StringValues[index];
    }

    /// <summary>
    /// Sets a row, growing the rows as needed.
    /// </summary>
    private static T[][] withRow<T>(T[][] rows, int index, T[] row)
    {
      T[][] result = rows ?? new T[0][];
      if (result.Length <= index)
      {
        Array.Resize(ref result, index + 1);
      }
      result[index] = row;
      return result;
    }
    #endregion
  }
}
