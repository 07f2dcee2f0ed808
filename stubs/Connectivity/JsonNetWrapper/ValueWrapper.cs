// Stand-in for JsonNetWrapper's ValueWrapper (namespace JsonNetWrapper), the client's reading of the server's
// VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier.ValueWrapper: the same rows, filled by Newtonsoft.Json.
namespace JsonNetWrapper
{
  public class ValueWrapper
  {
    public bool[][] BoolValues { get; set; }

    public int[][] IntValues { get; set; }

    public string[][] StringValues { get; set; }
  }
}
