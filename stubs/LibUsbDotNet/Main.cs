// Stand-in for the LibUsbDotNet.Main namespace of the LibUsbDotNet package: the ids, kinds and
// codes that QuateRel's Communication names (see UsbDevice.cs).
namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        None = 0,
        InvalidEndpoint = -5,
        IoTimedOut = -2,
    }

    public enum EndpointType : byte
    {
        Bulk = 2,
    }

    /// <summary>
    /// OUT endpoint ids.
    /// </summary>
    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01,
        Ep02 = 0x02,
        Ep06 = 0x06,
    }

    /// <summary>
    /// IN endpoint ids, with the direction bit set.
    /// </summary>
    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
        Ep02 = 0x82,
    }

    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            this.Vid = vid;
            this.Pid = pid;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }
    }

    public class UsbRegistry
    {
        public UsbRegistry(int vid, int pid)
        {
            this.Vid = vid;
            this.Pid = pid;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }
    }

    public class UsbEndpointInfo
    {
        public UsbEndpointInfo(byte endpointID, EndpointType type)
        {
            this.EndpointID = endpointID;
            this.Type = type;
        }

        public byte EndpointID { get; private set; }

        public EndpointType Type { get; private set; }
    }
}
