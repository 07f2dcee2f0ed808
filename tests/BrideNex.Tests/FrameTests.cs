using System.Globalization;
using System.Linq;
using BrideNex.Core;
using Xunit;

namespace BrideNex.Tests
{
  /// <summary>
  /// Frame rules the slave and master rest on: checksums, request build, and behind the licence
  /// check the pieces that make the slave's answer (parse, request builder, result, response).
  /// </summary>
  public class FrameTests
  {
    [Theory]
    [InlineData(eTypeOfCommunication.TCP, 3, "00 06 00 00 00 06 01 03 00 00 00 0A")]
    [InlineData(eTypeOfCommunication.RTU, 3, "01 03 00 00 00 0A C5 CD")]
    [InlineData(eTypeOfCommunication.ASCII, 3, "01 03 00 00 00 0A F2")]
    // F43 with a sub-function other than 13 (0x0E, device identification) carries its data too
    [InlineData(eTypeOfCommunication.TCP, 43, "00 06 00 00 00 05 01 2B 0E 01 00")]
    [InlineData(eTypeOfCommunication.RTU, 43, "01 2B 0E 01 00 70 77")]
    public void RequestIsBuiltPerTransport(eTypeOfCommunication type, int function, string expected)
    {
      ModbusFrame frame = new ModbusFrame(type, eRegisterMode._16Bit);
      frame.SetSlaveId(1);
      frame.SetFunctionCode(function);
      frame.SetStartAddress(0);
      frame.SetItemCount(10);
      // F43's sub-function and data: read device identification code 01, object 00
      frame.SetSubFunction(0x0E);
      frame.SetPayload(Hex("01 00"));
      int transaction = 5;
      frame.BuildRequest(ref transaction);
      Assert.Equal(Hex(expected), frame.GetPayload());
    }

    /// <summary>
    /// Request in, answer out, as the licensed slave would give it (data store values stood in
    /// by a fixed pattern): each function code's parse, request object, result and response.
    /// </summary>
    [Theory]
    // reads: coils packed into bits, registers as bytes
    [InlineData(eTypeOfCommunication.TCP, eRegisterMode._16Bit, "00 01 00 00 00 06 11 01 00 10 00 0A", "00 01 00 00 00 05 11 01 02 55 01")]
    [InlineData(eTypeOfCommunication.RTU, eRegisterMode._16Bit, "11 03 00 0A 00 02 E6 99", "11 03 04 01 02 03 04 4A FD")]
    // F05 echoes FF 00; F06 in 32 bit mode echoes all four value bytes (TCP and RTU)
    [InlineData(eTypeOfCommunication.TCP, eRegisterMode._16Bit, "00 02 00 00 00 06 11 05 00 07 FF 00", "00 02 00 00 00 06 11 05 00 07 FF 00")]
    [InlineData(eTypeOfCommunication.TCP, eRegisterMode._32Bit, "00 03 00 00 00 08 11 06 00 07 12 34 56 78", "00 03 00 00 00 08 11 06 00 07 12 34 56 78")]
    [InlineData(eTypeOfCommunication.RTU, eRegisterMode._32Bit, "11 06 00 07 12 34 56 78 28 3F", "11 06 00 07 12 34 56 78 28 3F")]
    // F15/F16 answer address and quantity
    [InlineData(eTypeOfCommunication.TCP, eRegisterMode._16Bit, "00 04 00 00 00 09 11 0F 00 10 00 0A 02 CD 01", "00 04 00 00 00 06 11 0F 00 10 00 0A")]
    [InlineData(eTypeOfCommunication.ASCII, eRegisterMode._16Bit, "11 10 00 01 00 02 04 00 0A 01 02 CB", "11 10 00 01 00 02 DC")]
    // F23 answers the registers read; F08 echoes sub-function and data (RTU: without the CRC)
    [InlineData(eTypeOfCommunication.TCP, eRegisterMode._16Bit, "00 05 00 00 00 0D 11 17 00 01 00 01 00 02 00 01 02 AB CD", "00 05 00 00 00 05 11 17 02 01 02")]
    [InlineData(eTypeOfCommunication.RTU, eRegisterMode._16Bit, "11 08 00 01 12 34 BE 2C", "11 08 00 01 12 34 BE 2C")]
    // a function the slave does not serve: exception 01 with the request's unit id
    [InlineData(eTypeOfCommunication.TCP, eRegisterMode._16Bit, "00 06 00 00 00 02 11 11", "00 06 00 00 00 03 11 91 01")]
    public void SlaveAnswerIsBuiltFromTheRequest(eTypeOfCommunication type, eRegisterMode mode, string request, string expected)
    {
      ModbusFrame frame = new ModbusFrame(type, mode);
      Assert.True(frame.TryParseRequest(Hex(request)));
      ModbusRequest parsed = RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(frame, mode);

      ModbusFrame answer = new ModbusFrame(type, mode);
      answer.BuildResponse(Execute(parsed, mode));
      Assert.Equal(Hex(expected), answer.GetPayload());
    }

    [Fact]
    public void ParsedCoilWriteCarriesAddressAndUnpackedValues()
    {
      ModbusFrame frame = new ModbusFrame(eTypeOfCommunication.TCP, eRegisterMode._16Bit);
      Assert.True(frame.TryParseRequest(Hex("00 04 00 00 00 09 11 0F 00 10 00 0A 02 CD 01")));
      ModbusRequest coils = RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(frame, eRegisterMode._16Bit);
      Assert.IsType<WriteRequest>(coils);
      Assert.Equal((ushort)0x10, coils.GetWriteAddress());
      Assert.Equal(new[] { true, false, true, true, false, false, true, true, true, false }, coils.GetBufferBool());
      Assert.Equal(eDataType.BOOLEAN, coils.Target_Datatype);
    }

    [Fact]
    public void SerialReadWriteReplyCountsRegistersOfTheRegisterMode()
    {
      ModbusFrame frame = new ModbusFrame(eTypeOfCommunication.RTU, eRegisterMode._32Bit);
      Assert.True(frame.TryParseFrame(Hex("11 17 08 01 02 03 04 05 06 07 08 00 00")));
      Assert.Equal(2, frame.GetItemCount());
    }

    [Theory]
    // shorter than the header, a read without quantity, a write with fewer bytes than counted
    [InlineData(eTypeOfCommunication.TCP, "00 01 00 00 00 01 11")]
    [InlineData(eTypeOfCommunication.TCP, "00 01 00 00 00 04 11 03 00 0A")]
    [InlineData(eTypeOfCommunication.TCP, "00 01 00 00 00 09 11 10 00 01 00 02 04 00 0A")]
    [InlineData(eTypeOfCommunication.RTU, "11 10 00 01 00 02 04 00 0A")]
    public void TruncatedRequestsDoNotParse(eTypeOfCommunication type, string request)
    {
      Assert.False(new ModbusFrame(type, eRegisterMode._16Bit).TryParseRequest(Hex(request)));
      // The listener passes such bytes on raw; the slave sends no answer to them.
      ExceptionResponse raw = (ExceptionResponse)RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(Hex(request));
      Assert.Equal(OperationResult.eQuality.BAD_UNEXPECTED_FUNCTION_CODE, raw.GetQuality());
    }

    /// <summary>
    /// What the licensed slave does with a request, data store replaced by a fixed pattern.
    /// Stands in for ModbusSlave.executeRequest, which the licence check blocks here.
    /// </summary>
    private static ModbusResult Execute(ModbusRequest request, eRegisterMode mode)
    {
      ModbusResult result;
      int width = mode == eRegisterMode._32Bit ? 4 : 2;
      if (request is ReadRequest read)
      {
        result = ResultFactories.ReadResultFactory.Create(read, mode);
        if (read.Target_Datatype == eDataType.BOOLEAN)
          result.SetBuffer(Enumerable.Range(0, read.Quantity).Select(i => i % 2 == 0).ToArray());
        else
          result.SetBuffer(Enumerable.Range(1, read.Quantity * width).Select(i => (byte)i).ToArray());
      }
      else if (request is WriteRequest write)
      {
        result = ResultFactories.WriteResultFactory.Create(write, mode);
        if (write.Target_Datatype == eDataType.BOOLEAN)
          result.BoolBuffer = write.GetBufferBool();
        else
          result.SetBuffer(write.GetBuffer());
      }
      else if (request is ReadWriteRegisterRequest readWrite)
      {
        result = ResultFactories.ReadWriteRegisterResultFactory.Create(readWrite, mode);
        result.SetBuffer(Enumerable.Range(1, readWrite.Quantity * width).Select(i => (byte)i).ToArray());
      }
      else if (request is SlaveDiagnosticRequest diagnostic)
      {
        result = ResultFactories.SlaveDiagnosticResultFactory.Create(diagnostic);
        result.ByteBuffer = diagnostic.GetBuffer();
      }
      else
      {
        ExceptionResponse exception = (ExceptionResponse)request;
        result = new IntegerResult(exception.GetFunctionCode(), exception.GetQuality());
      }
      result.SetTransactionId(request.GetTransactionId());
      result.SetSlaveAddress(request.SlaveID);
      return result;
    }

    internal static byte[] Hex(string text)
    {
      return text.Split(' ').Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
    }
  }
}
