using System;
using System.Text;
using BrideNex.Core;

/// <summary>
/// Converts raw register bytes from a response buffer into numbers, text and BCD values, and sizes
/// data types in bytes and registers. All members are static; every reader copies its bytes out
/// first, so the source buffer is never reordered in place.
/// </summary>
internal sealed class ModbusValueConverter
{
    #region Constructors

    public ModbusValueConverter()
    {
    }

    #endregion

    #region CheckMultiBit
    /// <summary>
    /// Check if Bit is Set in Byte
    /// </summary>
    /// <param name="i"></param>
    /// <param name="j"></param>
    /// <returns></returns>
    /// <remarks>Begins with index zero</remarks>
    internal static bool TestBit(int i, byte j)
    {
        // The bit index is zero-based. After the increment, j above 8 means the caller asked for
        // bit 8 or higher, so any index outside 0..7 yields false rather than a shifted mask.
        j++;
        // Only values that fit in one byte (0..255) are tested; anything outside gives false, even
        // if the bit would be set in a wider int.
        if (j > 8 || i > 255 || i < 0)
            return false;
        // Example: i = 5 (binary 101), bit index 2: j is 3 here, mask 1 << 2 = 4, and 5 & 4 != 0,
        // so the result is true.
        return (i & (1 << (j - 1))) != 0;
    }

    #endregion

    #region Check Bit

    /// <summary>
    /// Sets a Bit in a Byte
    /// </summary>
    /// <param name="i"></param>
    /// <param name="j"></param>
    /// <returns></returns>
    /// <remarks>Begins with index zero</remarks>
    internal static byte SetBit(byte i, int j)
    {
        // Indexes outside 0..7 return the byte unchanged instead of throwing. This lets callers
        // pass any int without a range check of their own.
        if (j < 8 && j > -1)
        {
            // Example: i = 0x01, j = 3 gives 0x01 | 0x08 = 0x09.
            return (byte)(i | (byte)(1 << j));
        }
        else
            return i;
    }

    #endregion

    #region Compact Framework

    #region Bitconverter_CF

    /// <summary>
    /// Signals, internal whether CF is true or not.
    /// </summary>
    internal static bool IsEnabled = true;
    /// <summary>
    /// Checks whether the OleDb connection type is available.
    /// </summary>
    /// <returns></returns>
    internal static bool IsTypeAvailable()
    {
        // Type.GetType returns null when the type cannot be resolved in the running framework, so
        // the result reports whether OleDb is available.
        if (Type.GetType("System.Data.OleDb.OleDbConnection") != null)
            return true;
        else
            return false;
    }
    /// <summary>
    /// Always returns false.
    /// </summary>
    /// <returns></returns>
    internal static bool IsUnsupported()
    {
        return false;
    }

    #endregion

    #region Framework based conversions
    #region uInteger,Integer,Float(32 bit) conversion


    /// <summary>Reads a byte at the specified location.</summary>
    /// <param name="Position">Start-Position where to read.</param>
    /// <param name="MessageBuffer">The buffer to be read.</param>
    /// <returns>A converted Byte.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static byte ReadByte(int Position, byte[] MessageBuffer)
    {
        // Position + 1 is the end of the one-byte read. A position equal to the buffer length
        // fails here with a message pointing at the request parameters, rather than with a bare
        // index error.
        if (Position + 1 > MessageBuffer.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");
        return MessageBuffer[Position];
    }

    /// <summary>Reads a short from any data-buffer.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted short.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static short ReadOrderedInt16(int Pos, byte[] Message, eByteOrder order)
    {
        // Every reader in this class follows the same pattern: check the bounds against the byte
        // length, copy into a private buffer, reorder that buffer for the byte order, then let
        // BitConverter decode it.
        byte _len = 2;
        // The bounds check must come before Array.Copy so that a short response reports the start
        // address and register count hint rather than an ArgumentException from the copy.
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // BitConverter decodes the lowest byte first on little-endian hosts. AB_CD and CD_AB are
        // reversed so that the first byte received becomes the most significant. Example: bytes
        // 0x01 0x02 read as 0x0102 = 258 with AB_CD, and as 0x0201 = 513 with BA_DC or DC_BA.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                Array.Reverse(buf);
                break;
            case eByteOrder.BA_DC:
                break;
            case eByteOrder.DC_BA:
                break;
        }

        return BitConverter.ToInt16(buf, 0);
    }

    /// <summary>Reads a short from any data-buffer.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <returns>A converted short.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static short ReadInt16(int Pos, byte[] Message)
    {
        // No reordering is done here: the two bytes are decoded in host order exactly as they sit
        // in the buffer.
        byte _len = 2;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        return BitConverter.ToInt16(buf, 0);

    }
    /// <summary>Reads an integer from any data-buffer.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted integer.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static int ReadOrderedInt32(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // The four orders name which received byte lands where. For the received bytes A B C D,
        // the buffer handed to BitConverter is D C B A for AB_CD, B A D C for CD_AB, C D A B for
        // BA_DC, and unchanged for DC_BA.
        switch (order)
        {
            // Example: received 0x00 0x00 0x01 0x00 read as AB_CD gives 0x00000100 = 256.
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                // Swaps the bytes inside each 16-bit register but keeps the register order, for
                // devices whose words come low word first with high byte first.
                byte[] bytesSwapped = new byte[_len];
                bytesSwapped[0] = buf[1];
                bytesSwapped[1] = buf[0];
                bytesSwapped[2] = buf[3];
                bytesSwapped[3] = buf[2];
                buf = bytesSwapped;
                break;
            case eByteOrder.BA_DC:
                // Swaps the two 16-bit registers but keeps the byte order inside each one.
                byte[] registersSwapped = new byte[_len];
                registersSwapped[0] = buf[2];
                registersSwapped[1] = buf[3];
                registersSwapped[2] = buf[0];
                registersSwapped[3] = buf[1];
                buf = registersSwapped;
                break;
            case eByteOrder.DC_BA:

                break;
        }

        return BitConverter.ToInt32(buf, 0);
    }

    /// <summary>
    /// Decodes four bytes in host order with no byte-order handling; callers needing register
    /// ordering use ReadOrderedInt32.
    /// </summary>
    internal static int ReadInt32(int Pos, byte[] Message)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        return BitConverter.ToInt32(buf, 0);
    }

    /// <summary>Reads an uinteger from any data-buffer.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted unsigned integer.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static uint ReadOrderedUInt32(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // The reordering is identical to ReadOrderedInt32, so the signed and unsigned readers
        // return the same bit pattern for a given buffer and order.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                byte[] bytesSwapped = new byte[_len];
                bytesSwapped[0] = buf[1];
                bytesSwapped[1] = buf[0];
                bytesSwapped[2] = buf[3];
                bytesSwapped[3] = buf[2];
                buf = bytesSwapped;
                break;
            case eByteOrder.BA_DC:
                byte[] registersSwapped = new byte[_len];
                registersSwapped[0] = buf[2];
                registersSwapped[1] = buf[3];
                registersSwapped[2] = buf[0];
                registersSwapped[3] = buf[1];
                buf = registersSwapped;
                break;
            case eByteOrder.DC_BA:

                break;
        }
        return BitConverter.ToUInt32(buf, 0);
    }

    /// <summary>
    /// Decodes four bytes in host order with no byte-order handling.
    /// </summary>
    internal static uint ReadUInt32(int Pos, byte[] Message)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        return BitConverter.ToUInt32(buf, 0);
    }

    /// <summary>Reads an unsigned short from any data-buffer.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted unsigned short.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static ushort ReadOrderedUInt16(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 2;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // A 16-bit value spans a single register, so the four orders collapse into two: reversed
        // (AB_CD, CD_AB) or left as received (BA_DC, DC_BA).
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                Array.Reverse(buf);
                break;
            case eByteOrder.BA_DC:
                break;
            case eByteOrder.DC_BA:
                break;
        }

        return BitConverter.ToUInt16(buf, 0);
    }

    /// <summary>
    /// Converts UShort value from PLC's response message into unsigned short
    /// </summary>
    /// <param name="Pos">The position where the value begins in the receive-message</param>
    /// <param name="Message">gets the message buffer with the received message</param>
    /// <returns>convertedd value as Unsigned Short</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static ushort ReadUInt16(int Pos, byte[] Message)
    {
        // Host-order decode with no byte-order handling. Example: bytes 0x34 0x12 give 0x1234 on a
        // little-endian host.
        byte _len = 2;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        return BitConverter.ToUInt16(buf, 0);
    }

    /// <summary>Builds a string from a byte-buffer.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Length">The length of the string.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="Format">What StringFormat-Type to use.</param>
    /// <param name="ignoreFormat">Specifies if StringFormat should be ignored. (Startup optimzation)</param>
    /// <returns>A string of the length is returned.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static string ReadString(int Pos, int Length, byte[] Message, int Format, bool ignoreFormat)
    {
        // Length is a byte count, not a character count. With a multi-byte code page the returned
        // string may be shorter than Length characters.
        if (Pos + Length > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[Length];
        Array.Copy(Message, Pos, buf, 0, Length);

        try
        {
            // Format is passed to Encoding.GetEncoding as a code page number. An unknown or
            // unsupported number throws here.
            return System.Text.Encoding.GetEncoding(Format).GetString(buf);
        }
        catch (Exception ex)
        {
            // Only when ignoreFormat is set does a bad code page fall back to the system default
            // encoding. Otherwise the failure reaches the caller.
            if (ignoreFormat)
                return System.Text.Encoding.Default.GetString(buf);
            else
                throw ex;
        }
    }

    /// <summary>Builds a float (32b bit) from a byte array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted float.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static float ReadOrderedSingle(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // The reordering is the same as for the 32-bit integers, so a float and a DINT at the same
        // position and order share one byte layout.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                byte[] bytesSwapped = new byte[_len];
                bytesSwapped[0] = buf[1];
                bytesSwapped[1] = buf[0];
                bytesSwapped[2] = buf[3];
                bytesSwapped[3] = buf[2];
                buf = bytesSwapped;
                break;
            case eByteOrder.BA_DC:
                byte[] registersSwapped = new byte[_len];
                registersSwapped[0] = buf[2];
                registersSwapped[1] = buf[3];
                registersSwapped[2] = buf[0];
                registersSwapped[3] = buf[1];
                buf = registersSwapped;
                break;
            case eByteOrder.DC_BA:

                break;
        }

        return BitConverter.ToSingle(buf, 0);
    }

    /// <summary>
    /// Decodes four bytes in host order as an IEEE single with no byte-order handling.
    /// </summary>
    internal static float ReadSingle(int Pos, byte[] Message)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        return BitConverter.ToSingle(buf, 0);
    }
    #endregion

    #region Datatypes 64Bit

    /// <summary>Builds a double (64b) from a byte array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted double.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static double ReadOrderedDouble(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 8;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // With eight bytes the four orders extend across four registers. AB_CD reverses the whole
        // value, CD_AB swaps the bytes within each register, and BA_DC swaps the registers inside
        // each 32-bit half.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                // Each register pair (0-1, 2-3, 4-5, 6-7) is swapped independently; the register
                // sequence itself stays as received.
                byte[] bytesSwapped = new byte[_len];
                bytesSwapped[0] = buf[1];
                bytesSwapped[1] = buf[0];
                bytesSwapped[2] = buf[3];
                bytesSwapped[3] = buf[2];
                bytesSwapped[4] = buf[5];
                bytesSwapped[5] = buf[4];
                bytesSwapped[6] = buf[7];
                bytesSwapped[7] = buf[6];
                buf = bytesSwapped;
                break;
            case eByteOrder.BA_DC:
                // Registers 0 and 1 trade places, and so do registers 2 and 3. The two 32-bit
                // halves themselves stay in their received order.
                byte[] registersSwapped = new byte[_len];
                registersSwapped[0] = buf[2];
                registersSwapped[1] = buf[3];
                registersSwapped[2] = buf[0];
                registersSwapped[3] = buf[1];
                registersSwapped[4] = buf[6];
                registersSwapped[5] = buf[7];
                registersSwapped[6] = buf[4];
                registersSwapped[7] = buf[5];
                buf = registersSwapped;
                break;
            case eByteOrder.DC_BA:

                break;
        }

        return BitConverter.ToDouble(buf, 0);
    }

    /// <summary>
    /// Decodes eight bytes in host order as an IEEE double with no byte-order handling.
    /// </summary>
    internal static double ReadDouble(int Pos, byte[] Message)
    {
        byte _len = 8;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        return BitConverter.ToDouble(buf, 0);
    }

    /// <summary>Builds a long (64b) from a byte array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted long.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static long ReadOrderedInt64(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 8;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // The reordering is the same as ReadOrderedDouble, so every 64-bit type shares one byte
        // layout per order.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                byte[] bytesSwapped = new byte[_len];
                bytesSwapped[0] = buf[1];
                bytesSwapped[1] = buf[0];
                bytesSwapped[2] = buf[3];
                bytesSwapped[3] = buf[2];
                bytesSwapped[4] = buf[5];
                bytesSwapped[5] = buf[4];
                bytesSwapped[6] = buf[7];
                bytesSwapped[7] = buf[6];
                buf = bytesSwapped;
                break;
            case eByteOrder.BA_DC:
                byte[] registersSwapped = new byte[_len];
                registersSwapped[0] = buf[2];
                registersSwapped[1] = buf[3];
                registersSwapped[2] = buf[0];
                registersSwapped[3] = buf[1];
                registersSwapped[4] = buf[6];
                registersSwapped[5] = buf[7];
                registersSwapped[6] = buf[4];
                registersSwapped[7] = buf[5];
                buf = registersSwapped;
                break;
            case eByteOrder.DC_BA:

                break;
        }

        return BitConverter.ToInt64(buf, 0);
    }

    /// <summary>Builds an unsigned long (64b) from a byte array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns>A converted unsigned long.</returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static ulong ReadOrderedUInt64(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 8;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // The reordering is the same as ReadOrderedInt64; only the signedness of the decoded
        // result differs.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                byte[] bytesSwapped = new byte[_len];
                bytesSwapped[0] = buf[1];
                bytesSwapped[1] = buf[0];
                bytesSwapped[2] = buf[3];
                bytesSwapped[3] = buf[2];
                bytesSwapped[4] = buf[5];
                bytesSwapped[5] = buf[4];
                bytesSwapped[6] = buf[7];
                bytesSwapped[7] = buf[6];
                buf = bytesSwapped;
                break;
            case eByteOrder.BA_DC:
                byte[] registersSwapped = new byte[_len];
                registersSwapped[0] = buf[2];
                registersSwapped[1] = buf[3];
                registersSwapped[2] = buf[0];
                registersSwapped[3] = buf[1];
                registersSwapped[4] = buf[6];
                registersSwapped[5] = buf[7];
                registersSwapped[6] = buf[4];
                registersSwapped[7] = buf[5];
                buf = registersSwapped;
                break;
            case eByteOrder.DC_BA:

                break;
        }

        return BitConverter.ToUInt64(buf, 0);
    }
    #endregion

    #region BCD Datatypes

    /// <summary>Builds a bcd32 from a byte-array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static uint ReadBcd32(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 4;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // The reordering is the same as ReadOrderedInt32. After this step buf[3] holds the two
        // most significant decimal digits and buf[0] the two least significant.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                buf = new byte[] { buf[1], buf[0], buf[3], buf[2] };
                break;
            case eByteOrder.BA_DC:
                buf = new byte[] { buf[2], buf[3], buf[0], buf[1] };
                break;
            case eByteOrder.DC_BA:

                break;
        }

        // Each byte carries two decimal digits: the high nibble is tens and the low nibble is
        // units. Example: after ordering, buf[3..0] = 0x12 0x34 0x56 0x78 gives 12*1000000 +
        // 34*10000 + 56*100 + 78 = 12345678.
        long temp_one = ((buf[3] & 0x0f) + (10 * ((buf[3] >> 4) & 0x0f))) * 1000000;
        long temp_two = ((buf[2] & 0x0f) + (10 * ((buf[2] >> 4) & 0x0f))) * 10000;
        long temp_three = ((buf[1] & 0x0f) + (10 * ((buf[1] >> 4) & 0x0f))) *  100;
        // Nibbles A-F are not rejected. A nibble of 0xF counts as 15, so 0x1F decodes as 10 + 15 =
        // 25 rather than failing.
        long temp_four = ((buf[0] & 0x0f) + (10 * ((buf[0] >> 4) & 0x0f)));

        try
        {
            // The sum is formed in long so that the four weighted parts cannot wrap before the
            // conversion to uint.
            return Convert.ToUInt32(temp_one + temp_two + temp_three + temp_four);
        }
        catch (OverflowException exe)
        {
            // The rethrow keeps the exception type and adds the computed decimal value, so the
            // caller can see which PLC value was out of range.
            throw new OverflowException(exe.Message + Environment.NewLine + "Input: " +
                (temp_one + temp_two + temp_three + temp_four) +
                " Is Out of Bounds. Check Plc Data Before Reading (Maybe Arithmetical Overflow occured)!" + Environment.NewLine +
                "Make sure no A-F Digit is written on plc!");
        }

    }

    /// <summary>Builds a bcd16 from a byte-array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The data-buffer to be read.</param>
    /// <param name="order">The eByteOrder to use.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception">If the position is out of bounds.</exception>
    internal static ushort ReadBcd16(int Pos, byte[] Message, eByteOrder order)
    {
        byte _len = 2;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        // Two bytes hold four BCD digits. After ordering, buf[1] holds the hundreds pair and
        // buf[0] the units pair.
        switch (order)
        {
            case eByteOrder.AB_CD:
                Array.Reverse(buf);
                break;
            case eByteOrder.CD_AB:
                Array.Reverse(buf);
                break;
            case eByteOrder.BA_DC:
                break;
            case eByteOrder.DC_BA:

                break;
        }

        // Example: buf[1] = 0x12 and buf[0] = 0x34 give 12*100 + 34 = 1234.
        int temp_one = ((buf[1] & 0x0f) + (10 * ((buf[1] >> 4) & 0x0f))) * 100;
        int temp_two = ((buf[0] & 0x0f) + (10 * ((buf[0] >> 4) & 0x0f)));

        try
        {
            return Convert.ToUInt16(temp_one + temp_two);
        }
        catch (OverflowException exe)
        {
            throw new OverflowException(exe.Message + Environment.NewLine + "Input: " +
                (temp_one + temp_two) +
                " Is Out of Bounds. Check Plc Data Before Reading (Maybe Arithmetical Overflow occured)!" + Environment.NewLine +
                "Make sure no A-F Digit is written on plc!");
        }
    }

    /// <summary>Builds a bcd8 from a byte-array.</summary>
    /// <param name="Pos">Start-Position where to read.</param>
    /// <param name="Message">The buffer to be read.</param>
    /// <returns>Returns a Byte.</returns>
    internal static byte ReadBcd8(int Pos, byte[] Message)
    {
        // A single byte holds two BCD digits and needs no byte-order handling.
        byte _len = 1;
        if (Pos + _len > Message.Length)
            throw new Exception("ERROR Array Index out of bounds!" + Environment.NewLine
                + "Check communication parameter (start address, register count)");

        byte[] buf = new byte[_len];
        Array.Copy(Message, Pos, buf, 0, _len);

        int temp_two;

        try
        {
            // Example: 0x42 gives 2 + 10*4 = 42.
            temp_two = ((buf[0] & 0x0f) + (10 * ((buf[0] >> 4) & 0x0f)));

            // The value is converted to text and parsed back so that any out-of-range result
            // surfaces as an OverflowException from Byte.Parse.
            return Byte.Parse(temp_two.ToString());
        }
        catch (OverflowException ext)
        {
            throw new OverflowException(ext.Message + Environment.NewLine + "Input: " +
                ((buf[0] & 0x0f) + (10 * ((buf[0] >> 4) & 0x0f))).ToString() +
                ((buf[1] & 0x0f) + (10 * ((buf[1] >> 4) & 0x0f))).ToString() +
                " Is Out of Bounds! Check Plc Data Before Reading (Maybe Arithmetical Overflow occured)!" + Environment.NewLine +
                "Make sure no A-F Digit is written on plc!");
        }
    }
    #endregion
    #endregion
    #endregion

    #region CalulationHelper

    /// <summary>Calculates the number of bytes from a count of bits.</summary>
    /// <param name="b">the position of the first bit left the zero-position</param>
    /// <param name="c">the count of bits</param>
    /// <returns>number of bytes rounded up or -1 if error occured</returns>
    internal static int CountBytesForBits(byte b, int c)
    {
        // Zero bits need zero bytes, whatever the start offset. Without this check the formula
        // below would yield (b - 1) / 8 + 1, which is at least 1 byte for any b.
        if (c == 0) return 0;
        try
        {
            // b is the bit offset inside the first byte, so the last bit used is b + c - 1.
            // Example: b = 3, c = 6 puts the last bit at index 8, giving 8 / 8 + 1 = 2 bytes. With
            // b = 0 and c = 8 the last bit is index 7, giving 7 / 8 + 1 = 1 byte.
            return ((b + c - 1) / 8) + 1;
        }
        catch
        {
            return -1;
        }
    }

    #endregion
    /// <summary>Determines the Size of a given DataType.</summary>
    /// <param name="_type">The eDataType to probe.</param>
    /// <returns>A Byte</returns>
    internal static int GetDataTypeSize(eDataType _type)
    {
        try
        {
            // Sizes are in bytes. The names map to the natural width of the .NET or PLC type: 2
            // for 16-bit, 4 for 32-bit, 8 for 64-bit.
            int size = 0;
            switch (_type)
            {
                #region default lenght

                case eDataType.PLC_BCD16:
                    size = 2;
                    break;
                case eDataType.PLC_BCD32:
                    size = 4;
                    break;
                case eDataType.BOOLEAN:
                    size = 1;
                    break;
                case eDataType.BYTE:
                    size = 1;
                    break;
                case eDataType.SHORT:
                case eDataType.PLC_INT:
                    size = 2;
                    break;
                case eDataType.INTEGER:
                case eDataType.PLC_DINT:
                    size = 4;
                    break;
                case eDataType.USHORT:
                case eDataType.PLC_WORD:
                    size = 2;
                    break;
                case eDataType.UINTEGER:
                case eDataType.PLC_DWORD:
                    size = 4;
                    break;
                case eDataType.FLOAT:
                    size = 4;
                    break;
                case eDataType.LONG:
                case eDataType.PLC_LINT:
                    size = 8;
                    break;
                case eDataType.ULONG:
                case eDataType.PLC_LWORD:
                    size = 8;
                    break;
                case eDataType.DOUBLE:
                    size = 8;
                    break;
                // STRING reports 1 because its size is per character; the caller multiplies by the
                // length.
                case eDataType.STRING:
                    size = 1;
                    break;
                // Any type not listed is sized as a single byte, not as zero.
                default:
                    size = 1;
                    break;

                #endregion
            }
            return size;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>Determines the register length a datatype will have in the modbus pdu.</summary>
    /// <param name="_type">The eDateType to probe.</param>
    /// <param name="count">The instance count of datatype.</param>
    /// <returns>A byte</returns>
    internal static int ToRegisterCount(eDataType _type, int count)
    {
        try
        {
            // Booleans (coils or inputs) are counted one per bit, so the count passes through
            // unchanged.
            if (_type == eDataType.BOOLEAN)
                return count;

            switch (_type)
            {
                #region default lenght

                case eDataType.BYTE:
                case eDataType.STRING:
                    // Two bytes share one 16-bit register, so an odd count is rounded up. Example:
                    // 5 bytes becomes 6, which is 3 registers.
                    if (count % 2 != 0)
                        count++;
                    return count / 2;
                case eDataType.INTEGER:
                case eDataType.UINTEGER:
                case eDataType.FLOAT:
                case eDataType.PLC_DINT:
                case eDataType.PLC_DWORD:
                case eDataType.PLC_BCD32:
                    // Each 32-bit type occupies two 16-bit registers. Example: 3 floats take 6
                    // registers.
                    return count * 2;
                case eDataType.SHORT:
                case eDataType.USHORT:
                case eDataType.PLC_INT:
                case eDataType.PLC_WORD:
                case eDataType.PLC_BCD16:
                    return count;
                case eDataType.LONG:
                case eDataType.ULONG:
                case eDataType.DOUBLE:
                case eDataType.PLC_LINT:
                case eDataType.PLC_LWORD:
                    // Each 64-bit type occupies four registers.
                    return count * 4;
                default:
                    // Unknown types contribute zero registers rather than throwing.
                    return 0;

                #endregion
            }

        }
        catch (Exception)
        {
            return 0;
        }
    }
    /// <summary>Determines the register length a datatype will have on a plc</summary>
    /// <param name="_type">The eDataType to probe.</param>
    /// <param name="count">The instance count of datatype.</param>
    /// <returns>A byte</returns>
    internal static int ToAlignedRegisterCount(eDataType _type, int count)
    {
        try
        {
            // As in ToRegisterCount, booleans are counted one per bit.
            if (_type == eDataType.BOOLEAN)
                return count;

            switch (_type)
            {
                #region default lenght

                case eDataType.BYTE:
                case eDataType.STRING:
                    // The three conditional increments round count up to the next multiple of 4; a
                    // count already on a multiple is left as is. Example: 5 becomes 8, and 8 / 4 =
                    // 2 units. The unit here is 4 bytes, not a 16-bit register.
                    if (count % 4 != 0)
                        count++;
                    if (count % 4 != 0)
                        count++;
                    if (count % 4 != 0)
                        count++;
                    return count / 4;
                case eDataType.INTEGER:
                case eDataType.UINTEGER:
                case eDataType.FLOAT:
                case eDataType.PLC_DINT:
                case eDataType.PLC_DWORD:
                case eDataType.PLC_BCD32:
                    // In this aligned scheme a 32-bit value is one unit, so the count is returned
                    // as is.
                    return count;
                case eDataType.SHORT:
                case eDataType.USHORT:
                case eDataType.PLC_INT:
                case eDataType.PLC_WORD:
                case eDataType.PLC_BCD16:
                    // The count is padded to a multiple of 4 before halving. Example: 5 shorts
                    // become 8, and 8 / 2 = 4 units, so the result is always even.
                    if (count % 4 != 0)
                        count++;
                    if (count % 4 != 0)
                        count++;
                    if (count % 4 != 0)
                        count++;
                    return count / 2;
                case eDataType.LONG:
                case eDataType.ULONG:
                case eDataType.DOUBLE:
                case eDataType.PLC_LINT:
                case eDataType.PLC_LWORD:
                    // Each 64-bit value takes two 4-byte units.
                    return count * 2;
                default:
                    return 0;

                #endregion
            }


        }
        catch (Exception)
        {
            return 0;
        }
    }
}
