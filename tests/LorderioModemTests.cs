/*
 * Checks LorderioModem's packet format in both directions. EncodeCommand builds an outgoing
 * packet, and decodePacket validates an incoming frame and stores it. Fnv supplies the checksum
 * that both directions append. The Frame helper builds downstream frames by hand, so decoding can
 * be tested without a device.
 */
using System;
using System.Linq;
using System.Text;
using IxneNix;
using Xunit;

namespace Tests
{
    public class LorderioModemTests
    {
        [Fact]
        public void EncodeCommand_LaysOutHeaderParametersAndChecksum()
        {
            var command = new LorderioCommand { target_id = 7, command_id = 42 };

            byte[] packet = LorderioModem.EncodeCommand(command, "12", "ab");

            // The expected body is target, command, the parameter length and the parameter bytes.
            // The length is 5 because "12" and "ab" are joined by one space into "12 ab".
            byte[] body = { 7, 42, 5, (byte)'1', (byte)'2', (byte)' ', (byte)'a', (byte)'b' };
            Assert.Equal(body, packet.Take(8).ToArray());
            // The last four bytes are the hash of the eight body bytes, read back with
            // BitConverter, so 8 + 4 gives the length of 12.
            Assert.Equal(LorderioModem.Fnv(body, body.Length), BitConverter.ToUInt32(packet, 8));
            Assert.Equal(12, packet.Length);
        }

        [Fact]
        public void Fnv_IsFnv1a32()
        {
            Assert.Equal(0xE40C292Cu, LorderioModem.Fnv(new[] { (byte)'a' }, 1));
            // Empty input leaves the FNV-1a 32-bit offset basis unchanged.
            Assert.Equal(2166136261u, LorderioModem.Fnv(new byte[0], 0));
        }

        private static byte[] Frame(byte target, byte command, int timeStamp, string data)
        {
            byte[] payload = Encoding.ASCII.GetBytes(data);
            // The header has seven bytes: target, command, payload length, the timestamp in three
            // little-endian bytes, and a zero byte. A timestamp of 70000 needs the third timestamp
            // byte.
            byte[] header = { target, command, (byte)payload.Length, (byte)timeStamp, (byte)(timeStamp >> 8), (byte)(timeStamp >> 16), 0 };
            byte[] body = header.Concat(payload).ToArray();
            return body.Concat(BitConverter.GetBytes(LorderioModem.Fnv(body, body.Length))).ToArray();
        }

        [Fact]
        public void DecodePacket_GoodFrame_IsStoredAndRaised()
        {
            var modem = new LorderioModem();
            DownstreamPacket raised = null;
            modem.OnPacketReceive += (s, e) => raised = e.Packet;

            // A valid frame makes decodePacket return true, append the packet to receivedPackets
            // and raise OnPacketReceive with that same object.
            Assert.True(modem.decodePacket(Frame(3, 9, 70000, "1.5,2")));

            Assert.Single(modem.receivedPackets);
            Assert.Same(modem.receivedPackets[0], raised);
            Assert.Equal(3, raised.targetID);
            Assert.Equal(9, raised.commandID);
            Assert.Equal(70000, raised.timeStamp);
            Assert.Equal("1.5,2", Encoding.ASCII.GetString(raised.data));
        }

        [Fact]
        public void DecodePacket_BadChecksum_IsDropped()
        {
            var modem = new LorderioModem();
            byte[] frame = Frame(3, 9, 1, "x");
            // Flipping the bits of one checksum byte must get the frame rejected, leaving
            // receivedPackets empty.
            frame[frame.Length - 1] ^= 0xFF;

            Assert.False(modem.decodePacket(frame));
            Assert.Empty(modem.receivedPackets);
        }
    }
}
