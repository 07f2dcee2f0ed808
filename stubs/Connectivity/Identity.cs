// Stand-in for the framework's Identity (VALTABEX.Project.Extensions.Connectivity), the base class of the data
// connector. No caller uses a member of it.
namespace VALTABEX.Project.Extensions.Connectivity
{
  public class Identity
  {
  }
}
