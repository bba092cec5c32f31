/*
 * Talks to a paired Bluetooth LE device over one GATT service. It connects, keeps a write
 * characteristic for outgoing command frames and a notify characteristic for incoming data, and
 * checks each received frame with a CRC. BluetoothConnect must succeed before sending or
 * receiving, because it fills the device, service and characteristic fields that the other methods
 * read. Characteristic_ValueChanged appends incoming notifications to a static byte list, while
 * ReceiveDataBluetoothLEDevice polls the PackageReceived flag set there, then validates and copies
 * the frame. The buffer, frame size and download flags are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace QuateRel
{
    partial class BluetoothLECommunication
    {
        /// <summary>
        /// Marker byte written first in every sent frame; an incoming frame is only accepted when
        /// this value sits at index 6.
        /// </summary>
        private static byte HEADER = 68;
        /// <summary>
        /// Static, so notifications from any instance land in the same buffer; it holds the raw
        /// bytes of the frame being assembled and is emptied by ClearControlVariables.
        /// </summary>
        private static List<Byte> data = new List<byte>();
        private static Byte[] DownloadedPackage = new Byte[4000];
        /// <summary>
        /// Frame length read from bytes 9 and 10 of the incoming data; a frame counts as complete
        /// once the buffer holds this many bytes plus 4.
        /// </summary>
        private static UInt32 DownloadPackageSize = 0;
        private static bool ValidDownload = false;
        /// <summary>
        /// Set only when the notify subscription succeeded; BluetoothDisconnect uses it to decide
        /// whether to unsubscribe.
        /// </summary>
        private static bool SubscribedForDownload = false;
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// HRESULT checked in BluetoothConnect's inner catch. The value exceeds int.MaxValue, so
        /// unchecked is needed to reinterpret its bits as a negative int.
        /// </summary>
        private readonly int E_DEVICE_NOT_AVAILABLE = unchecked((int)0x800710df);
        private GattDeviceServicesResult gattDeviceServicesResult;
        private GattDeviceService mainService;
        private GattCharacteristicsResult gattCharacteristicsResult;
        private GattCharacteristic TXCharacteristic;
        private GattCharacteristic RXCharacteristic;
        public BluetoothLEDeviceDisplay selectedDevice { get; set; }
        /// <summary>
        /// Compared against Guid.ToString(), which gives lowercase hyphenated text, so these
        /// strings must keep that exact form to match.
        /// </summary>
        private string mainServiceName = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        private string TXcharName = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        private string RXcharName = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        private BluetoothLEDevice bluetoothLeDevice = null;

        /// <summary>
        /// Expected CRC taken from bytes 4 and 5 of an incoming frame, high byte first.
        /// </summary>
        private UInt16 info_crc;
        /// <summary>
        /// Set by the notification handler when a whole frame is buffered and polled by
        /// ReceiveDataBluetoothLEDevice; unlike the buffer and size fields it belongs to one
        /// instance.
        /// </summary>
        private bool PackageReceived;

        public BluetoothLECommunication(BluetoothLEDeviceDisplay SelectedDeviceFromScreen)
        {
            selectedDevice = SelectedDeviceFromScreen;
        }

        public async Task<bool> BluetoothConnect()
        {
            bool result = false;

            try
            {
                // An existing connection is torn down first, so the device, service and
                // characteristic fields are rebuilt from scratch.
                if (selectedDevice != null)
                {
                    if (selectedDevice.IsConnected)
                    {
                        BluetoothDisconnect();
                    }
                }

                if (selectedDevice == null)
                {
                    new MessageQuateRel(MessageButtons.Nothing, QuateRel.Resources.Strings.BluetoothErrorCannotConnect,
                          MessageText.BluetoothCannotConnect);
                    return result;
                }

                // Compared with true explicitly, so any value other than true stops here with a
                // message.
                if (selectedDevice.IsPaired != true)
                {
                    new MessageQuateRel(MessageButtons.Nothing, QuateRel.Resources.Strings.BluetoothErrorDeviceNotPaired,
                         MessageText.BluetoothErrorDeviceNotPaired);
                    return result;
                }
                try
                {
                    bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(selectedDevice.Id);

                    if (bluetoothLeDevice == null)
                    {
                        new MessageQuateRel(MessageButtons.OK, QuateRel.Resources.Strings.BluetoothErrorConnectionFailed,
                            MessageText.BluetoothErrorConnectionFailed);
                        BluetoothDisconnect();
                        result = false;
                    }
                    else //indicates the conenction to the device  was sucessful
                    {

                        // Service and characteristics must be resolved before subscribing, because
                        // SubscribeToValueChanges writes through RXCharacteristic.
                        result = await GetAllPrimaryServices();
                        if (result == false)
                        {
                            BluetoothDisconnect();
                            result = false;
                            return result;
                        }

                        await SubscribeToValueChanges();
                        result = true;
                    }

                }
                catch (Exception e)
                {
                    // Only the device-not-available error is reported to the user. Any other
                    // exception leaves result false without a message. Either way the device and
                    // its service are released.
                    if (e.HResult == E_DEVICE_NOT_AVAILABLE)
                    {
                        new QuateRel.MessageQuateRel(QuateRel.MessageButtons.OK, QuateRel.Resources.Strings.BluetoothErrorDeviceNotFound,
                            MessageText.BluetoothDeviceNotFound);
                        result = false;
                    }
                    BluetoothDisconnect();
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void BluetoothDisconnect()
        {
            if (SubscribedForDownload)
            {
                UnsubscribeToValueChanges();
            }
            // Resets the frame state so a later connection does not see bytes buffered during this
            // one.
            ClearControlVariables();

            gattDeviceServicesResult = null;
            gattCharacteristicsResult = null;

            TXCharacteristic = null;
            RXCharacteristic = null;

            // The service is disposed before the device it came from.
            if (mainService != null)
            {
                mainService.Dispose();
                mainService = null;
            }

            if (bluetoothLeDevice != null)
            {
                bluetoothLeDevice.Dispose();
                bluetoothLeDevice = null;
            }
        }

        private async Task<bool> GetAllPrimaryServices()
        {
            bool success = false;
            // Constant false, so services are always requested Uncached, that is, read from the
            // device rather than from the system cache.
            const bool cacheMode1 = false;
            BluetoothCacheMode cache = cacheMode1 ?
                        BluetoothCacheMode.Cached : BluetoothCacheMode.Uncached;
            // Up to three requests. The 300 ms pause follows every failed one, including the last,
            // so a device that never answers costs about 900 ms of waiting plus the three calls.
            for (uint attempts = 0; attempts < 3; attempts++)
            {
                gattDeviceServicesResult =
                    await bluetoothLeDevice.GetGattServicesAsync(cache);
                if (gattDeviceServicesResult.Status == GattCommunicationStatus.Success)
                {
                    break;
                }
                Thread.Sleep(300);
            }

            if (gattDeviceServicesResult.Status == GattCommunicationStatus.Success)
            {
                mainService = gattDeviceServicesResult.Services.AsEnumerable().Where(x => x.Uuid.ToString() == mainServiceName)
                                    .FirstOrDefault();
                // Only the main service is kept; the other services are released here.
                foreach (GattDeviceService service in gattDeviceServicesResult.Services)
                {
                    if (service != mainService)
                    {
                        service.Dispose();
                    }
                }

                // success becomes true once the characteristic query succeeds, even if one or both
                // UUIDs are absent and the matching field stays null; sendTx returns false when
                // TXCharacteristic is null.
                if (mainService != null)
                {
                    gattCharacteristicsResult = await mainService.GetCharacteristicsAsync();

                    if (gattCharacteristicsResult.Status == GattCommunicationStatus.Success)
                    {
                        var characteristics = gattCharacteristicsResult.Characteristics.AsEnumerable();
                        RXCharacteristic = characteristics.Where(x => x.Uuid.ToString() == (RXcharName)).FirstOrDefault();
                        TXCharacteristic = characteristics.Where(x => x.Uuid.ToString() == (TXcharName)).FirstOrDefault();
                        
                        success = true;
                    }

                }
            }
            else if (gattDeviceServicesResult.Status == GattCommunicationStatus.Unreachable)
            {
                success = false;
            }
            else if (gattDeviceServicesResult.Status == GattCommunicationStatus.ProtocolError)
            {
                success = false;
            }

            return success;
        }

        public async Task<bool> SendDataBluetoothLEDevice(byte mainCommand, ushort TimeoutMiliseconds, byte secondaryCommand = 0)
        {
            bool success = false;

            try
            {
                // If the device is not connected, or bluetoothLeDevice is null so this line
                // throws, the method returns false without writing.
                if (bluetoothLeDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
                {
                    // Five-byte frame: header, main command, total length as two bytes high first
                    // (here 0 and 5), then the secondary command.
                    byte[] m_Send = new byte[5];
                    Array.Clear(m_Send, 0, m_Send.Length);

                    m_Send[0] = HEADER;
                    m_Send[1] = mainCommand;
                    m_Send[2] = (byte)(m_Send.Length >> 8);
                    m_Send[3] = (byte)(m_Send.Length);
                    m_Send[4] = secondaryCommand;

                    success = await sendTx(m_Send, TimeoutMiliseconds);
                    return success;

                }
                else
                    return success;

            }
            catch
            {
                // A write that times out in sendTx ends in a cancellation exception, which lands
                // here and yields false.
                return success;
            }

        }

        public async Task<bool> ReceiveDataBluetoothLEDevice(Byte[] OutputBuffer, ushort TimeoutMiliseconds)
        {
            bool Succeded = false;

            try
            {
                // The source cancels itself after the timeout. The loop checks it roughly every
                // millisecond, so the wait ends either at the timeout or right after a frame is
                // handled.
                CancellationTokenSource CancelTokenForPackage = new CancellationTokenSource((int)TimeoutMiliseconds);

                while (!CancelTokenForPackage.IsCancellationRequested)
                {
                    if (PackageReceived == true)
                    {
                        if (data.Count >= 7)
                        {
                            // The copy covers every buffered byte from index 6 on, and the CRC is
                            // computed over those same bytes. Example: a declared size of 20
                            // completes at 24 buffered bytes, so 18 bytes are checked and copied,
                            // and OutputBuffer needs room for 18.
                            if (OutputBuffer == null || (data.Count - 4 - 2) > OutputBuffer.Length)
                            {
                                Succeded = false;
                            }
                            else if (info_crc == CRC16_CCIT_XMODEM_Calculate(data.Skip(4).ToArray(), 2, (data.Count - 4 - 2)))
                            {
                                for (int i = 0; i < (data.Count - 4 - 2); i++)
                                {
                                    OutputBuffer[i] = data[6 + i];
                                }

                                Succeded = true;
                            }
                            else
                            {
                                Succeded = false;
                                Console.WriteLine("CRC Fail");
                            }

                        }
                        // Cancelling here ends the loop after the first completed frame, whatever
                        // the outcome of the checks above.
                        CancelTokenForPackage.Cancel();
                    }
                    else
                    {
                        await Task.Delay(1);
                    }
                }

                // Runs on success, CRC failure and timeout alike, so the next frame starts from an
                // empty buffer and a cleared flag. A frame that arrived before this call is kept.
                ClearControlVariables();

                CancelTokenForPackage.Dispose();

                return Succeded;
            }
            catch
            {
                Succeded = false;
                return Succeded;
            }
        }

        private async Task<bool> sendTx(byte[] message, ushort TimeoutMiliseconds)
        {
            bool result = false;
            if (TXCharacteristic == null)
            {
                return result;
            }

            // Wraps the frame bytes in the IBuffer that WriteValueAsync expects.
            var writer = CryptographicBuffer.CreateFromByteArray(message);

            GattCommunicationStatus stsResult;
            using (CancellationTokenSource CancelTokenForBluetooth = new CancellationTokenSource((int)TimeoutMiliseconds))
            {
                // The token only cancels the awaiting task; on timeout an exception propagates to
                // the caller instead of a status being returned.
                stsResult = await TXCharacteristic.WriteValueAsync(writer).AsTask(CancelTokenForBluetooth.Token);
            }

            if (stsResult == GattCommunicationStatus.Success)
            {
                // Successfully wrote value to device 
                return true;
            }
            else
            {
                result = false;
                return result;
            }
        }

        private async Task SubscribeToValueChanges()
        {
            // Enables notifications on the RX characteristic; the handler is attached only when
            // the device accepts this.
            GattCommunicationStatus status = await RXCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                                                     GattClientCharacteristicConfigurationDescriptorValue.Notify);

            if (status == GattCommunicationStatus.Success)
            {
                RXCharacteristic.ValueChanged += Characteristic_ValueChanged;
                SubscribedForDownload = true;
            }
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender,
                                   GattValueChangedEventArgs args)
        {
            var reader = DataReader.FromBuffer(args.CharacteristicValue);
            byte[] input = new byte[reader.UnconsumedBufferLength];
            reader.ReadBytes(input);

            // The first chunk of a new frame restarts the stopwatch, which is stopped once the
            // frame is complete.
            if (data.Count == 0)
            {
                stopwatch.Start();
                stopwatch.Restart();
            }

            data.AddRange(input);

            // Validate package
            if (ValidDownload == false && data.Count >= 11 && data[6] == HEADER)
            {
                DownloadPackageSize = (UInt32)data[9] << 8 & 0xFF00 | (UInt32)data[10] & 0x00FF;
                info_crc = (ushort)((data[4] << 8) + data[5]);
                ValidDownload = true;
            }
            // Uses >= so a final notification that overshoots the size still completes the frame;
            // the extra bytes stay in the buffer and are included in the CRC and the copy.
            if (ValidDownload == true && data.Count >= (DownloadPackageSize + 4))
            {
                stopwatch.Stop();
                PackageReceived = true;
            }
        }

        private void ClearControlVariables()
        {
            DownloadPackageSize = 0;
            ValidDownload = false;
            PackageReceived = false;

            data.Clear();
            // info_crc is not reset here; the next valid header overwrites it.
            data = new List<byte>();
        }

        /// <summary>
        /// CRC-16/XMODEM: polynomial 0x1021, initial value 0, bits processed most significant
        /// first, no final XOR. crc is an int and grows past 16 bits as it shifts, but only bits 0
        /// to 15 are tested, XORed or returned, so the higher bits never affect the result. A count
        /// of 0 returns 0.
        /// </summary>
        private UInt16 CRC16_CCIT_XMODEM_Calculate(Byte[] ptr, int offset, int count)
        {
            int crc = 0;

            while (--count >= 0)
            {
                // Each byte enters the top half of the 16-bit register; the eight shifts below
                // then divide it by the polynomial.
                crc = crc ^ (ptr[offset] << 8);
                ++offset;
                byte i = 8;
                do
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (crc << 1) ^ 0x1021;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                } while (--i > 0);
            }
            return (UInt16)crc;
        }
    }
}
