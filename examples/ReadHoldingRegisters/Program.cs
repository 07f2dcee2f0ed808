// Example: reads holding registers from a Modbus TCP device with BrideNex's ModbusMaster and prints
// the values, or the quality when the read fails.
//   mono ReadHoldingRegisters.exe <host> <port> <address> <count> [<user> <serial>]
// Without a valid licence (user and serial) the read is refused with BAD_LICENSE_ERROR.
using System;
using BrideNex.Core;
using BrideNex.Master;

public static class Program
{
  public static int Main(string[] args)
  {
    if (args.Length < 4)
    {
      Console.Error.WriteLine("usage: ReadHoldingRegisters.exe <host> <port> <address> <count> [<user> <serial>]");
      return 2;
    }
    using (ModbusMaster master = new ModbusMaster())
    {
      if (args.Length >= 6)
      {
        master.SetUser(args[4]);
        master.SetSerial(args[5]);
      }
      master.SetConnector_TCP(args[0], int.Parse(args[1]));
      ReadRequest request = RequestBuilder.ReadRequestBuilder.Create(1, eReadFunction.F03_Read_Holding_Registers,
        ushort.Parse(args[2]), eDataType.USHORT, int.Parse(args[3]));
      ReadResult result = master.Read(request);
      if (result.Quality != OperationResult.eQuality.GOOD)
      {
        Console.WriteLine("Quality: " + result.Quality +
          (result.InnerException != null ? " (" + result.InnerException.Message + ")" : string.Empty));
        return 1;
      }
      foreach (ReadValue value in result.FetchValues())
      {
        Console.WriteLine("Holding register " + value.Address + " = " + value.Value);
      }
      return 0;
    }
  }
}
