// Stand-in for the framework's IBasicSerializer and BasicJsonSerializer
// (VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier): the carriers to and from JSON, by Newtonsoft.Json
// with its default settings, so a Result object comes back as a JObject and Parameters as an object[].
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  public interface IBasicSerializer
  {
    RequestCarrier DeserializeObject(string json);

    string SerializeObject(ResponseCarrier response);

    string SerializeRequest(RequestCarrier request);

    ResponseCarrier DeserializeResponse(string json);
  }

  public class BasicJsonSerializer : IBasicSerializer
  {
    public RequestCarrier DeserializeObject(string json)
    {
      return JsonConvert.DeserializeObject<RequestCarrier>(json);
    }

    public string SerializeObject(ResponseCarrier response)
    {
      return JsonConvert.SerializeObject(response);
    }

    public string SerializeRequest(RequestCarrier request)
    {
      return JsonConvert.SerializeObject(request);
    }

    public ResponseCarrier DeserializeResponse(string json)
    {
      return JsonConvert.DeserializeObject<ResponseCarrier>(json);
    }
  }
}
