// Stand-in for the framework's namespace VALTABEX.Project.Extensions.Connectivity.EventArguments.
// 001/src/Logic/Engine/SimpleModbusObject.cs imports it but uses none of its types; this internal class only
// lets that using directive resolve. It has no members and nothing uses it.
namespace VALTABEX.Project.Extensions.Connectivity.EventArguments
{
  internal static class NamespaceAnchor
  {
  }
}
