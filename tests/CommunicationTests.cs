using System;
using System.IO;
using System.Linq;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using QuateRel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuateRel.Tests
{
    /// <summary>
    /// Communication against a device attached to the LibUsbDotNet replacement.
    /// </summary>
    public class CommunicationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with a fresh, unopened
        /// Communication.
        /// </summary>
        private readonly Communication communication = new Communication();
        private UsbDevice device;

        /// <summary>
        /// OpenConnection takes the product id first and the vendor id second. For example,
        /// Open(1105, 0x9001) attaches a device with vendor 1105 and calls OpenConnection(0x9001,
        /// 1105).
        /// </summary>
        private void Open(int vid, int pid, bool hasEndpoint6 = false)
        {
            device = new UsbDevice(vid, pid, hasEndpoint6);
            UsbDevice.Attach(device);
            Assert.True(communication.OpenConnection(pid, vid));
        }

        /// <summary>
        /// Builds a 2048-byte answer frame. It holds the header at byte 0, the command at byte 4,
        /// which ProccessAnswer matches, and the extra value at byte 6, which ProccessAnswerIon
        /// matches.
        /// </summary>
        private static byte[] Packet(byte command, byte extra = 0)
        {
            byte[] packet = new byte[2048];
            packet[0] = Communication.HEADER;
            packet[4] = command;
            packet[6] = extra;
            return packet;
        }

        public void Dispose()
        {
            communication.CloseConnection();
            UsbDevice.Detach(device);
        }

        [Fact]
        public void OpenConnectionFailsWithoutTheDevice()
        {
            // 0x451 is 1105, so the ids match. The only reason the open fails is that the device
            // is never attached; it is still assigned so that Dispose has a device to detach.
            device = new UsbDevice(1105, 0x9001, false);
            Assert.False(communication.OpenConnection(0x9001, 0x451));
        }

        [Theory]
        [InlineData(1105, WriteEndpointID.Ep02, WriteEndpointID.Ep01)]
        [InlineData(7358, WriteEndpointID.Ep01, WriteEndpointID.Ep02)]
        public void SendUsbCommandWritesTheFrameOnTheVendorsEndpoint(int vid, WriteEndpointID used, WriteEndpointID unused)
        {
            Open(vid, 3);

            Assert.True(communication.SendUsbCommand(Communication.SET_VOLUME, 2, 3, 4));

            // The sent frame is 8 bytes: the header 0x55, three zeros, SET_VOLUME as 0x14 at byte
            // 4, then the three arguments in order.
            Assert.Equal(new byte[] { 0x55, 0, 0, 0, 0x14, 2, 3, 4 }, device.Written(used).Single());
            Assert.Empty(device.Written(unused));
        }

        [Fact]
        public void SendUsbCommandFailsForAnyOtherVendor()
        {
            // 0x1234 is neither 1105 nor 7358, so there is no endpoint to write to.
            Open(0x1234, 3);

            Assert.False(communication.SendUsbCommand(Communication.SET_VOLUME));
            Assert.Empty(device.Written(WriteEndpointID.Ep01).Concat(device.Written(WriteEndpointID.Ep02)));
        }

        [Fact]
        public void ProccessAnswerFindsTheAnswerAndAcknowledgesOnVendor1105()
        {
            Open(1105, 0x9001);
            device.QueuePacket(ReadEndpointID.Ep02, Packet(0x0C));
            device.QueuePacket(ReadEndpointID.Ep02, Packet(0x0B));

            // With two tries, the 0x0C packet is read first and skipped, and the 0x0B packet
            // matches on the second try. A single acknowledgement is then written, with
            // RESET_HEADER in its command byte.
            Assert.True(communication.ProccessAnswer(0x0B, 2));

            Assert.Equal(Communication.RESET_HEADER, device.Written(WriteEndpointID.Ep02).Single()[4]);
        }

        [Fact]
        public void ProccessAnswerDoesNotAcknowledgeOnVendor7358()
        {
            Open(7358, 3);
            device.QueuePacket(ReadEndpointID.Ep01, Packet(0x0B));

            Assert.True(communication.ProccessAnswer(0x0B, 1));

            Assert.Empty(device.Written(WriteEndpointID.Ep01));
        }

        [Fact]
        public void ProccessAnswerFailsWhenNoAnswerMatchesWithinTheTries()
        {
            Open(1105, 0x9001);
            device.QueuePacket(ReadEndpointID.Ep02, Packet(0x0C));
            device.QueuePacket(ReadEndpointID.Ep02, Packet(0x0C));
            device.QueuePacket(ReadEndpointID.Ep02, Packet(0x0B));

            // The match is only in the third packet, so two tries fail, and no acknowledgement is
            // sent.
            Assert.False(communication.ProccessAnswer(0x0B, 2));
            Assert.Empty(device.Written(WriteEndpointID.Ep02));
        }

        [Fact]
        public void GetBufferUSBReadsUntilTheHeaderAndAcknowledges()
        {
            Open(1105, 0x9001);
            // The first packet does not start with the 0x55 header and is skipped. The next packet
            // is returned at its own length of 3 bytes.
            device.QueuePacket(ReadEndpointID.Ep02, new byte[] { 0x57 });
            device.QueuePacket(ReadEndpointID.Ep02, new byte[] { 0x55, 1, 2 });

            byte[] buffer;
            Assert.True(communication.GetBufferUSB(out buffer, 3, 0));

            Assert.Equal(new byte[] { 0x55, 1, 2 }, buffer);
            Assert.Equal(Communication.RESET_HEADER, device.Written(WriteEndpointID.Ep02).Single()[4]);
        }

        [Fact]
        public void ProccessAnswerIonGivesTheMatchingPacketOrTwoBytes()
        {
            Open(7358, 3);
            device.QueuePacket(ReadEndpointID.Ep01, Packet(0x0B, 0xCC));

            // The packet whose byte 6 is 0xCC is returned whole. The second call below has nothing
            // left to read and gives a two-byte zero array.
            byte[] answer = communication.ProccessAnswerIon(0xAA, 0xCC, 1);
            Assert.Equal(2048, answer.Length);
            Assert.Equal(0xCC, answer[6]);

            Assert.Equal(new byte[2], communication.ProccessAnswerIon(0xAA, 0xCC, 1));
        }

        [Fact]
        public void ProccessAnswerIonTakesAnAnswerOf0xAAOnTheLastTry()
        {
            Open(7358, 3);
            device.QueuePacket(ReadEndpointID.Ep01, Packet(0x0B));
            device.QueuePacket(ReadEndpointID.Ep01, Packet(0x0B, 0xAA));

            // The first packet's byte 6 is 0, which matches neither value; the second packet
            // carries 0xAA and is read on the last of the two tries.
            Assert.Equal(0xAA, communication.ProccessAnswerIon(0xAA, 0xCC, 2)[6]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenUsbEp06BufferTellsWhetherTheDeviceHasEndpoint6(bool hasEndpoint6)
        {
            Open(1105, 0x9001, hasEndpoint6);

            Assert.Equal(hasEndpoint6, communication.OpenUsbEp06Buffer());
        }

        [Fact]
        public void AUsbErrorIsAppendedToTheLogFile()
        {
            // The log is deleted first so that the check sees only text written by this test.
            string log = Path.Combine(Operation.ExecutableFolder, "log");
            File.Delete(log);
            Open(1105, 0x9001);

            byte[] buffer;
            // Nothing is queued on endpoint 2, so the read fails, and the error with code 121 must
            // be appended to the log.
            Assert.False(communication.ReadUsbEp02Buffer(out buffer, 64));

            Assert.Contains("Error Code: 121", File.ReadAllText(log));
        }
    }
}
