/*
 * Data types passed between the modem and its listeners. DownstreamPacket holds one decoded frame
 * and RawLog holds raw bytes. The argument types expose either a whole packet with its data bytes
 * or, from a plain buffer, only a prefix of it.
 */
using System;

namespace IxneNix
{
    public class DownstreamPacket
    {
        public int targetID;
        public int commandID;
        /// <summary>
        /// decodePacket fills this from three bytes, so it ranges from 0 to 16777215.
        /// </summary>
        public int timeStamp;
        public byte[] data;
    }




    public class RawLog
    {
        public byte[] data;
    }


    public class PacketEventArgs : EventArgs
    {
        public DownstreamPacket Packet { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// Keeps the first dataLen bytes as Data through Slice and leaves Packet null.
        /// </summary>
        public PacketEventArgs(byte[] data, int dataLen)
        {
            Packet = null;
            Data = data.Slice(0, dataLen);
        }


        public PacketEventArgs(DownstreamPacket packet)
        {
            // A null packet leaves both Packet and Data null, which is how OnImageComplete is
            // raised.
            if (packet == null)
            {
                return;
            }
            Packet = packet;
            Data = packet.data;
        }
    }

    public class RawLogArgs : EventArgs
    {
        public RawLog Packet { get; private set; }
        public byte[] Data { get; private set; }


        public RawLogArgs(RawLog packet)
        {
            if (packet == null)
            {
                return;
            }
            Packet = packet;
            Data = packet.data;
        }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public DeviceType DeviceType;

        public static int Groundstation = 0;
        public static int Lorderio = 1;
    }
}
