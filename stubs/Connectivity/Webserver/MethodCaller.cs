// Stand-in for the framework's MethodCaller (VALTABEX.Project.Extensions.Connectivity.Webserver): calls a public
// method of a target by name, with arguments as they come out of JSON converted to the parameter types.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json.Linq;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver
{
  public class MethodCaller
  {
    /// <summary>
    /// Finds the public instance method by name and argument count, converts each argument (JSON gives long
    /// for Int32 and JArray for arrays) and returns the result as T. Throws MissingMethodException if there is
    /// no such method, and passes on what the method throws.
    /// </summary>
    public T Invoke<T>(object target, string methodName, object[] args)
    {
      object[] arguments = args ?? new object[0];
      MethodInfo method = target.GetType()
        .GetMethods(BindingFlags.Public | BindingFlags.Instance)
        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Length);
      if (method == null)
      {
        throw new MissingMethodException(target.GetType().FullName, methodName);
      }

      ParameterInfo[] parameters = method.GetParameters();
      object[] converted = new object[arguments.Length];
      for (int i = 0; i < arguments.Length; i++)
      {
        converted[i] = ConvertArgument(arguments[i], parameters[i].ParameterType);
      }

      try
      {
        return (T)method.Invoke(target, converted);
      }
      catch (TargetInvocationException ex) when (ex.InnerException != null)
      {
        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        throw;
      }
    }

    internal static object ConvertArgument(object argument, Type type)
    {
      if (argument == null)
      {
        return type.IsValueType ? Activator.CreateInstance(type) : null;
      }
      if (type.IsInstanceOfType(argument))
      {
        return argument;
      }
      JToken token = argument as JToken ?? JToken.FromObject(argument);
      return token.ToObject(type);
    }
  }
}
