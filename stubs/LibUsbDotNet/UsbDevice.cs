// Stand-in for the LibUsbDotNet package, which no registry here serves: only the members that
// QuateRel's Communication calls. The defibrillators on the cable are devices these machines lack,
// so no USB bus is reached: the devices are the ones attached to this process (none by default).
// An attached device takes what is written to its OUT endpoints and gives each read the next
// packet queued on its IN endpoint; with none queued the read times out.
using System;
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>
    /// Configuration and interface calls of a whole device; an attached device has one of each.
    /// </summary>
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);
        bool ClaimInterface(int interfaceID);
        bool ReleaseInterface(int interfaceID);
        bool Close();
    }

    public class UsbDevice : IUsbDevice
    {
        private static readonly List<UsbDevice> attachedDevices = new List<UsbDevice>();

        private readonly bool hasEndpoint6;
        private readonly Dictionary<ReadEndpointID, Queue<byte[]>> inPackets = new Dictionary<ReadEndpointID, Queue<byte[]>>();
        private readonly Dictionary<WriteEndpointID, List<byte[]>> outPackets = new Dictionary<WriteEndpointID, List<byte[]>>();

        public static event EventHandler<UsbError> UsbErrorEvent;

        public UsbDevice(int vid, int pid, bool hasEndpoint6)
        {
            this.UsbRegistryInfo = new UsbRegistry(vid, pid);
            this.hasEndpoint6 = hasEndpoint6;
            this.ActiveEndpoints = new List<UsbEndpointBase>();
        }

        public UsbRegistry UsbRegistryInfo { get; private set; }

        public bool IsOpen { get; private set; }

        public List<UsbEndpointBase> ActiveEndpoints { get; private set; }

        /// <summary>
        /// Plugs the device into this process's bus, where OpenUsbDevice finds it.
        /// </summary>
        public static void Attach(UsbDevice device)
        {
            lock (attachedDevices)
                attachedDevices.Add(device);
        }

        public static void Detach(UsbDevice device)
        {
            lock (attachedDevices)
                attachedDevices.Remove(device);
        }

        /// <summary>
        /// Opens the first attached device with the finder's vendor and product ids, or gives null.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            lock (attachedDevices)
            {
                UsbDevice device = attachedDevices.Find(d => d.UsbRegistryInfo.Vid == finder.Vid && d.UsbRegistryInfo.Pid == finder.Pid);
                if (device != null)
                    device.IsOpen = true;
                return device;
            }
        }

        /// <summary>
        /// The library-wide context holds nothing here.
        /// </summary>
        public static void Exit()
        {
        }

        /// <summary>
        /// Queues a packet on an IN endpoint, as the device would send it.
        /// </summary>
        public void QueuePacket(ReadEndpointID endpoint, byte[] packet)
        {
            lock (inPackets)
            {
                if (!inPackets.ContainsKey(endpoint))
                    inPackets[endpoint] = new Queue<byte[]>();
                inPackets[endpoint].Enqueue(packet);
            }
        }

        /// <summary>
        /// What was written to an OUT endpoint, in order.
        /// </summary>
        public List<byte[]> Written(WriteEndpointID endpoint)
        {
            lock (outPackets)
            {
                if (!outPackets.ContainsKey(endpoint))
                    outPackets[endpoint] = new List<byte[]>();
                return outPackets[endpoint];
            }
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID, EndpointType endpointType)
        {
            UsbEndpointBase open = this.ActiveEndpoints.Find(e => e is UsbEndpointWriter && e.EpNum == (byte)writeEndpointID);
            if (open != null)
                return (UsbEndpointWriter)open;

            bool exists = writeEndpointID != WriteEndpointID.Ep06 || this.hasEndpoint6;
            UsbEndpointWriter writer = new UsbEndpointWriter(this, writeEndpointID, exists ? new UsbEndpointInfo((byte)writeEndpointID, endpointType) : null);
            this.ActiveEndpoints.Add(writer);
            return writer;
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize, EndpointType endpointType)
        {
            UsbEndpointBase open = this.ActiveEndpoints.Find(e => e is UsbEndpointReader && e.EpNum == (byte)readEndpointID);
            if (open != null)
                return (UsbEndpointReader)open;

            UsbEndpointReader reader = new UsbEndpointReader(this, readEndpointID, new UsbEndpointInfo((byte)readEndpointID, endpointType));
            this.ActiveEndpoints.Add(reader);
            return reader;
        }

        public bool SetConfiguration(byte config)
        {
            return this.IsOpen;
        }

        public bool ClaimInterface(int interfaceID)
        {
            return this.IsOpen;
        }

        public bool ReleaseInterface(int interfaceID)
        {
            return this.IsOpen;
        }

        public bool Close()
        {
            bool wasOpen = this.IsOpen;
            this.IsOpen = false;
            return wasOpen;
        }

        internal ErrorCode Transfer(UsbEndpointBase endpoint, byte[] buffer, out int transferLength)
        {
            transferLength = 0;
            ErrorCode ec = ErrorCode.None;

            if (!this.IsOpen || endpoint.EndpointInfo == null)
            {
                ec = ErrorCode.InvalidEndpoint;
            }
            else if (endpoint is UsbEndpointWriter)
            {
                byte[] packet = (byte[])buffer.Clone();
                this.Written((WriteEndpointID)endpoint.EpNum).Add(packet);
                transferLength = packet.Length;
            }
            else
            {
                byte[] packet = null;
                lock (inPackets)
                {
                    Queue<byte[]> queue;
                    if (inPackets.TryGetValue((ReadEndpointID)endpoint.EpNum, out queue) && queue.Count > 0)
                        packet = queue.Dequeue();
                }

                if (packet == null)
                {
                    ec = ErrorCode.IoTimedOut;
                }
                else
                {
                    transferLength = Math.Min(packet.Length, buffer.Length);
                    Array.Copy(packet, buffer, transferLength);
                }
            }

            if (ec != ErrorCode.None && UsbErrorEvent != null)
                UsbErrorEvent(endpoint, new UsbError(ec, ec == ErrorCode.IoTimedOut ? 121 : 87,
                    ec == ErrorCode.IoTimedOut ? "The transfer timed out." : "The endpoint is not open on this device."));

            return ec;
        }
    }

    public abstract class UsbEndpointBase : IDisposable
    {
        protected UsbEndpointBase(UsbDevice device, byte epNum, UsbEndpointInfo endpointInfo)
        {
            this.Device = device;
            this.EpNum = epNum;
            this.EndpointInfo = endpointInfo;
        }

        public UsbDevice Device { get; private set; }

        public byte EpNum { get; private set; }

        /// <summary>
        /// Null when the device has no such endpoint.
        /// </summary>
        public UsbEndpointInfo EndpointInfo { get; private set; }

        public void Dispose()
        {
            this.Device.ActiveEndpoints.Remove(this);
        }
    }

    public class UsbEndpointWriter : UsbEndpointBase
    {
        internal UsbEndpointWriter(UsbDevice device, WriteEndpointID id, UsbEndpointInfo endpointInfo)
            : base(device, (byte)id, endpointInfo)
        {
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            return this.Device.Transfer(this, buffer, out transferLength);
        }
    }

    public class UsbEndpointReader : UsbEndpointBase
    {
        internal UsbEndpointReader(UsbDevice device, ReadEndpointID id, UsbEndpointInfo endpointInfo)
            : base(device, (byte)id, endpointInfo)
        {
        }

        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            return this.Device.Transfer(this, buffer, out transferLength);
        }
    }

    public class UsbError : EventArgs
    {
        public UsbError(ErrorCode errorCode, int win32ErrorNumber, string win32ErrorString)
        {
            this.ErrorCode = errorCode;
            this.Win32ErrorNumber = win32ErrorNumber;
            this.Win32ErrorString = win32ErrorString;
        }

        public ErrorCode ErrorCode { get; private set; }

        public int Win32ErrorNumber { get; private set; }

        public string Win32ErrorString { get; private set; }
    }
}
