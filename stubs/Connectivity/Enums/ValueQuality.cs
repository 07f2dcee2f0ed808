// Stand-in for the framework's ValueQuality (VALTABEX.Project.Extensions.Connectivity.Enums), the quality that
// goes with a distributed value. Only the two members the callers use; their numbers are this stand-in's.
namespace VALTABEX.Project.Extensions.Connectivity.Enums
{
  public enum ValueQuality
  {
    Good = 0,
    Bad = 1
  }
}
