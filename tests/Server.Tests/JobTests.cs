using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using Xunit;

namespace Server.Tests
{
  /// <summary>
  /// The server's jobs, called over HTTP as a host joins them and through the client library.
  /// </summary>
  [Collection("Server")]
  public class JobTests
  {
    private readonly ServerFixture _Server;

    public JobTests(ServerFixture server)
    {
      _Server = server;
    }

    [Fact]
    public void Start_RedirectsToAndServesTheDefaultFile()
    {
      var redirect = _Server.Http("");
      Assert.Equal(301, redirect.Item1);
      Assert.Equal("/modbus2b-con/index.html", redirect.Item2);

      var page = _Server.Http("index.html");
      Assert.Equal(200, page.Item1);
      Assert.Contains("<title>Modbus2B-CON</title>", page.Item3);
    }

    [Theory]
    [InlineData("ServerIsReady", "[\"t\",\"\"]", "param1=t&param2=", "\"BoolValues\":[[true]]")]
    [InlineData("GetActivePropertyTags", "[\"t\",\"\"]", "param1=t&param2=", "\"StringValues\":[[")]
    [InlineData("SetDebugValue", "[\"State\",\"off\"]", "param1=State&param2=off", "\"Value\":\"off\"")]
    [InlineData("EnableAudit", "[false,[\"M\"],[\"T\"]]", "param1=false&param2=M&param3=T", "\"AuditedMethods\":{\"M\":false}")]
    [InlineData("GarbageCollect", "[]", "", "\"MemoryDumpBytesAfterGC\":")]
    public void LogicPostMethods_AnswerByPostAndByGet(string method, string parameters, string query, string expected)
    {
      var byPost = _Server.Http("post/" + method + ".json", "{\"Method\":{\"Name\":\"" + method + "\",\"Parameters\":" + parameters + "}}");
      var byGet = _Server.Http("get/" + method + ".json?" + query);

      Assert.Equal(200, byPost.Item1);
      Assert.Contains(expected, byPost.Item3);
      Assert.Equal(200, byGet.Item1);
      Assert.Contains(expected, byGet.Item3);
    }

    [Fact]
    public void ConfigurationFiles_WriteReadLoadAndActivate()
    {
      string file = Path.Combine(_Server.Folder, "Written.cfg");
      byte[] content = File.ReadAllBytes(_Server.ConfigFile);

      Assert.True(_Server.Client.WriteConfigurationFile(file, content.Compress().ToArray()));
      Assert.Equal(content, _Server.Client.ReadConfigurationFile(file).Decompress().ToArray());

      var loaded = _Server.Post("LoadConfiguration", "t", "", file);
      Assert.True(loaded["BoolValues"][0][0].ToObject<bool>());
      Assert.Subset(new HashSet<string>(_Server.ActiveTags()), new HashSet<string>(ServerFixture.IniTags));

      // Activation replaces whatever was loaded; the inactive object stays out.
      Assert.Equal(ServerFixture.IniTags, _Server.Activate(file, ServerFixture.IniTags));
    }

    [Fact]
    public void ListTemplateFiles_FindsFilesInSubfolders()
    {
      string root = Path.Combine(_Server.Folder, "Templates");
      Directory.CreateDirectory(Path.Combine(root, "Company"));
      File.WriteAllText(Path.Combine(root, "Company", "Pump.cfg"), "");
      File.WriteAllText(Path.Combine(root, "Other.txt"), "");

      Assert.Equal(new[] { Path.Combine(root, "Company", "Pump.cfg") }, _Server.Client.ListTemplateFiles(root, "*.cfg"));
    }

    [Fact]
    public void UpdateEssentials_SavesTheSchemeAsNumberAndActivationUsesIt()
    {
      try
      {
        Assert.True(_Server.Client.UpdateEssentialsFromConfigurator("{\"AddressingScheme\":3}"));

        string config = new Uri(typeof(SimpleModbusDevice).Assembly.EscapedCodeBase).LocalPath + ".config";
        var saved = XDocument.Load(config).Descendants("setting").First(s => s.Attribute("name").Value == "ModbusTagAddressingScheme");
        Assert.Equal("3", saved.Value);
        string[] tags = { "TestBoiler|Pump|Value", "TestBoiler|Temperature|Value", "TestMeter|Energy|Value" };
        Assert.Equal(tags, _Server.Activate(_Server.ConfigFile, tags));
      }
      finally
      {
        Assert.True(_Server.Client.UpdateEssentialsFromConfigurator("{\"AddressingScheme\":0}"));
      }
    }

    [Fact]
    public void Subscriptions_AreStoredAndRestoredAtTheNextStart()
    {
      string[] tags = ServerFixture.IniTags;
      _Server.Restart(); // a server loaded before in this process stores them too
      _Server.Activate(_Server.ConfigFile, tags);
      try
      {
        var single = _Server.Post("UpdateSubscription", "b-con", "", new[] { tags[0], "unknown|tag" });
        Assert.Equal(new[] { tags[0] }, single["StringValues"][0].ToObject<string[]>());

        var first = _Server.Post("UpdateSubscriptionChunk", "b-con-2", "", new[] { tags[1] }, 1, 2);
        Assert.False(first["BoolValues"][0][0].ToObject<bool>());
        var last = _Server.Post("UpdateSubscriptionChunk", "b-con-2", "", new[] { tags[2] }, 2, 2);
        Assert.True(last["BoolValues"][0][0].ToObject<bool>());
        Assert.Equal(new[] { tags[1], tags[2] }, last["StringValues"][0].ToObject<string[]>());

        // The next start reads the subscriptions from the stored user settings.
        VALTABEX.Project.Extensions.ModbusConnect.Properties.Settings.Default.Reload();
        _Server.Restart();
        _Server.Post("LoadConfiguration", "t", "", _Server.ConfigFile);

        var restored = _Server.Controller.DataConnector.Subscriptions;
        Assert.Equal(new[] { tags[0] }, restored["b-con"].ToArray());
        Assert.Equal(new[] { tags[1], tags[2] }, restored["b-con-2"].ToArray());
        Assert.Contains("b-con", _Server.Controller.DataConnector.TagMappedProperties[tags[0]].SubscriberLocations);
      }
      finally
      {
        _Server.Post("UpdateSubscription", "b-con", "", new string[0]);
        _Server.Post("UpdateSubscription", "b-con-2", "", new string[0]);
      }
    }

    [Fact]
    public void Client_FindsTheServerAndReadsTheEvaluationInfo()
    {
      Assert.True(_Server.Client.ServerIsReady());
      Assert.Equal(new[] { SimpleModbusDevice.IsEval ? "1" : "0", SimpleModbusDevice.Limit.ToString() }, _Server.Client.GetEvalInfo());
    }

    [Fact]
    public void DebugPage_ListsTheObjectsAndLogLiveDataApplyChecksThem()
    {
      string tag = "127.0.0.11#1|AnalogOutputHoldingRegister100";
      _Server.Activate(_Server.ConfigFile, ServerFixture.IniTags);

      Assert.Contains("[ModbusConnect.Debug.Output]", _Server.Http("debug/debug-dynamic.html").Item3);
      string page = _Server.Http("debug/debug-dynamic.html?param1=LogLiveData").Item3;
      Assert.Contains("value='" + tag + "'>", page);
      Assert.DoesNotContain("[ModbusConnect.Debug.Output]", page);

      _Server.Post("LogLiveDataApply", new object[] { new[] { tag } });
      Assert.Contains("value='" + tag + "' checked>", _Server.Http("debug/debug-dynamic.html?param1=LogLiveData").Item3);
      _Server.Post("LogLiveDataApply", new object[] { new string[0] });
    }

    [Fact]
    public void BadCallsAndServiceCalls_AnswerWithoutStoppingTheServer()
    {
      Assert.Equal(500, _Server.Http("post/NoSuchMethod.json", "{\"Method\":{\"Name\":\"NoSuchMethod\",\"Parameters\":[]}}").Item1);
      Assert.Equal(500, _Server.Http("post/ServerIsReady.json", "not json").Item1);
      Assert.Equal(404, _Server.Http("post/ServerIsReady.json", "").Item1);
      Assert.Equal(404, _Server.Http("get/NoSuchMethod.json").Item1);
      Assert.Equal(500, _Server.Http("missing.html").Item1);

      // No Windows service manager here: the calls report failure.
      Assert.False(_Server.Client.StopService());
      Assert.False(_Server.Client.StartService());
      Assert.True(_Server.Client.ServerIsReady());
    }
  }
}
