// Stand-in for the framework's IController, IEventDistributor and IInformationDistributor
// (VALTABEX.Project.Extensions.Connectivity.Interfaces). No caller uses a member through them, so they declare none.
namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
  public interface IController
  {
  }

  public interface IEventDistributor
  {
  }

  public interface IInformationDistributor
  {
  }
}
