// Stand-in for the maker's Dorrorel_Core communication interface: only the members the driver
// calls. A caller hands the driver an implementation (a serial port, a TCP link, a stand-in router).
namespace Dorrorel_Core.Interfaces.Communications;

public interface IDorrorelCommunication
{
    event EventHandler<DataReceivedEventArgs> DataReceived;
    event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
    bool IsConnected { get; }
    void Connect();
    void Disconnect();
    Task SendAsync(byte[] data);
}

public class DataReceivedEventArgs : EventArgs
{
    public byte[] ByteArray { get; set; }
}

public class ConnectionChangedEventArgs : EventArgs
{
    public bool IsConnected { get; set; }
}
