// Stand-in for the framework's InvokeTarget (VALTABEX.Project.Extensions.Connectivity.Webserver): turns the
// string values of a query string into the arguments of a method.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver
{
  public class InvokeTarget
  {
    #region fields
    private static readonly ConcurrentDictionary<MethodInfo, InvokeTarget> _Cache = new ConcurrentDictionary<MethodInfo, InvokeTarget>();
    private readonly ParameterInfo[] _Parameters;
    #endregion

    private InvokeTarget(MethodInfo method)
    {
      _Parameters = method.GetParameters();
    }

    public static InvokeTarget GetFromCache(MethodInfo method)
    {
      return _Cache.GetOrAdd(method, m => new InvokeTarget(m));
    }

    /// <summary>
    /// One value per parameter in order. Strings stay as they are; arrays come from a JSON array or a
    /// comma-separated list; other types (numbers, booleans, enums by name or number) are read invariantly.
    /// Missing trailing values give the parameter's default.
    /// </summary>
    public object[] AssembleInvokeParameters(string[] values)
    {
      object[] result = new object[_Parameters.Length];
      for (int i = 0; i < _Parameters.Length; i++)
      {
        Type type = _Parameters[i].ParameterType;
        if (values != null && i < values.Length)
        {
          result[i] = convertValue(values[i], type);
        }
        else if (_Parameters[i].HasDefaultValue)
        {
          result[i] = _Parameters[i].DefaultValue;
        }
        else
        {
          result[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
        }
      }
      return result;
    }

    private static object convertValue(string value, Type type)
    {
      if (type == typeof(string))
      {
        return value;
      }
      if (type.IsArray)
      {
        JArray items = value.TrimStart().StartsWith("[") ?
          JArray.Parse(value) :
          new JArray(value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()));
        return items.ToObject(type);
      }
      return new JValue(value).ToObject(type);
    }
  }
}
