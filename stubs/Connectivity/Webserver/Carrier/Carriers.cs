// Stand-in for the framework's request and response carriers (VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier):
// the JSON envelope {"Method":{"Name":…,"Parameters":[…],"Result":…}} of a call and its answer.
namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  public class MethodCarrier
  {
    public string Name { get; set; }

    public object[] Parameters { get; set; }

    public object Result { get; set; }
  }

  public class RequestCarrier
  {
    public RequestCarrier()
    {
      Method = new MethodCarrier();
    }

    public MethodCarrier Method { get; set; }
  }

  public class ResponseCarrier
  {
    public ResponseCarrier()
    {
      Method = new MethodCarrier();
    }

    public MethodCarrier Method { get; set; }
  }
}
