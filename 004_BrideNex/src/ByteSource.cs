using System.Collections.Generic;

/// <summary>
/// First-in first-out byte buffer: bytes written are read back in the same order. The RTU
/// connector reads a simulated reply from it instead of the serial port.
/// </summary>
internal sealed class ByteSource
{
    private readonly Queue<byte> buffer = new Queue<byte>();

    internal void Write(byte[] data, int offset, int count)
    {
        for (int i = offset; i < offset + count; i++)
        {
            buffer.Enqueue(data[i]);
        }
    }

    /// <summary>
    /// Reads up to count bytes; returns how many were read (0 when empty).
    /// </summary>
    internal int Read(byte[] data, int offset, int count)
    {
        int read = 0;
        while (read < count && buffer.Count > 0)
        {
            data[offset + read] = buffer.Dequeue();
            read++;
        }
        return read;
    }
}
