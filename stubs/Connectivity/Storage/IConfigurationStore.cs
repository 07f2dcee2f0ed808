// Stand-in for the framework's IConfigurationStore<T> (VALTABEX.Project.Extensions.Connectivity.Storage). No
// caller uses a member through the interface, so it declares none; ModbusConfigurationBase carries the members.
namespace VALTABEX.Project.Extensions.Connectivity.Storage
{
  public interface IConfigurationStore<T>
  {
  }
}
