// Stand-in for the router device: an in-memory SW-P-08 router with one level that answers the
// driver from its own crosspoints and names. It is no real device and no network link.
using System.Text;
using Dorrorel_Core.Interfaces.Communications;

namespace Router;

public class StandInRouter : IDorrorelCommunication
{
    private static readonly byte[] Ack = { 0x10, 0x06 };
    private static readonly byte[] Nak = { 0x10, 0x15 };

    private readonly string[] _sourceNames;
    private readonly string[] _destinationNames;
    // Zero-based source on each zero-based destination, as on the wire.
    private readonly int[] _crosspoints;
    private readonly object _lineLock = new object();

    public StandInRouter(string[] sourceNames, string[] destinationNames)
    {
        _sourceNames = sourceNames;
        _destinationNames = destinationNames;
        _crosspoints = new int[destinationNames.Length];
    }

    public event EventHandler<DataReceivedEventArgs> DataReceived;
    public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
    public bool IsConnected { get; private set; }

    /// <summary>Every byte the driver sent, in order; lock it to read while the driver runs.</summary>
    public List<byte> Received { get; } = new List<byte>();

    public void Connect() => SetConnected(true);

    public void Disconnect() => SetConnected(false);

    private void SetConnected(bool connected)
    {
        IsConnected = connected;
        ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs { IsConnected = connected });
    }

    public Task SendAsync(byte[] data)
    {
        lock (_lineLock)
        {
            lock (Received)
            {
                Received.AddRange(data);
            }
            foreach (var frame in Frames(data))
            {
                Answer(frame);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>A route made on another panel, 1-based as callers count.</summary>
    public void Take(int source, int destination) =>
        SetCrosspoint(0, 0, (byte) (destination - 1), (byte) (source - 1));

    /// <summary>Sends raw bytes to the driver as they are.</summary>
    public void Transmit(byte[] bytes)
    {
        lock (_lineLock)
        {
            DataReceived?.Invoke(this, new DataReceivedEventArgs { ByteArray = bytes });
        }
    }

    /// <summary>The payload of each 10 02 ... 10 03 frame, doubled 10s collapsed.</summary>
    private static IEnumerable<List<byte>> Frames(byte[] data)
    {
        List<byte> frame = null;
        for (int i = 0; i + 1 < data.Length; i++)
        {
            if (data[i] != 0x10)
            {
                frame?.Add(data[i]);
                continue;
            }

            var next = data[++i];
            if (next == 0x02)
            {
                frame = new List<byte>();
            }
            else if (next == 0x03 && frame != null)
            {
                yield return frame;
                frame = null;
            }
            else
            {
                frame?.Add(next);
            }
        }
    }

    private void Answer(List<byte> frame)
    {
        var count = frame.Count;
        if (count < 3 || frame[count - 2] != count - 2 || frame.Sum(b => b) % 256 != 0)
        {
            Transmit(Nak);
            return;
        }

        Transmit(Ack);
        switch (frame[0])
        {
            case 0x02 when count >= 7:
                SetCrosspoint(frame[1], frame[2], frame[3], frame[4]);
                break;
            case 0x15:
                SendTallyDump(frame[1]);
                break;
            case 0x64:
                SendNames(0x6A, frame[1], _sourceNames);
                break;
            case 0x66:
                SendNames(0x6B, frame[1], _destinationNames);
                break;
        }
    }

    private void SetCrosspoint(byte level, byte multiplier, byte destination, byte source)
    {
        if (destination >= _crosspoints.Length)
        {
            return;
        }

        _crosspoints[destination] = source;
        if (IsConnected)
        {
            Transmit(Frame(new List<byte> { 0x04, level, multiplier, destination, source }));
        }
    }

    private void SendTallyDump(byte level)
    {
        for (int first = 0; first < _crosspoints.Length; first += 64)
        {
            var tallies = Math.Min(64, _crosspoints.Length - first);
            var data = new List<byte> { 0x17, level, (byte) tallies, (byte) (first >> 8), (byte) first };
            foreach (var source in _crosspoints.Skip(first).Take(tallies))
            {
                data.Add((byte) (source >> 8));
                data.Add((byte) source);
            }
            Transmit(Frame(data));
        }
    }

    private void SendNames(byte command, byte level, string[] names)
    {
        for (int first = 0; first < names.Length; first += 10)
        {
            var chunk = names.Skip(first).Take(10).ToList();
            var data = new List<byte> { command, level, 2, (byte) (first >> 8), (byte) first, (byte) chunk.Count };
            foreach (var name in chunk)
            {
                data.AddRange(Encoding.Latin1.GetBytes(name.PadRight(12).Substring(0, 12)));
            }
            Transmit(Frame(data));
        }
    }

    /// <summary>Adds count and checksum, doubles every 10 and wraps the frame.</summary>
    private static byte[] Frame(List<byte> data)
    {
        data.Add((byte) data.Count);
        data.Add((byte) -data.Sum(b => b));
        var framed = new List<byte> { 0x10, 0x02 };
        foreach (var b in data)
        {
            framed.Add(b);
            if (b == 0x10)
            {
                framed.Add(0x10);
            }
        }
        framed.Add(0x10);
        framed.Add(0x03);
        return framed.ToArray();
    }
}
