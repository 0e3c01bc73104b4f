/*
 * Talks to a radio link over a serial port. StartModem starts two background threads. followSerial
 * reads bytes into a 1024-byte buffer, finds a "packet:" or "stream" sync word and gathers each
 * frame for decodePacket. decodePacket checks the FNV-1a hash, then either queues the frame as a
 * ping reply or raises OnPacketReceive; "stream" data is written to a JPEG file.
 * KeepSatelliteConnection scans serial ports, pings each one and waits for the reply through
 * internalPackets, then watches the port and raises connect and disconnect events. Both threads
 * share Port, internalPackets, waitingForPackets and the expected IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace IxneNix
{
    public class LorderioModem
    {
        /// <summary>
        /// Holds decoded packets that were not taken as ping replies. They are appended from the
        /// serial thread and never trimmed in this class.
        /// </summary>
        public List<DownstreamPacket> receivedPackets = new List<DownstreamPacket>();
        /// <summary>
        /// Queue of ping replies. decodePacket fills it, ReadPingResponse takes from it, and both
        /// lock the list itself.
        /// </summary>
        private List<DownstreamPacket> internalPackets = new List<DownstreamPacket>();

        /// <summary>
        /// While true, decodePacket diverts packets whose IDs equal expectedTargetID and
        /// expectedCommandID into internalPackets. It is set at each ping attempt and cleared only
        /// when a reply arrives.
        /// </summary>
        private bool waitingForPackets = false;

        public int receivedCount = 0;
        public int sentCount = 0;

        public delegate void NewPacketReceivedHandler(object sender, PacketEventArgs e);
        public event NewPacketReceivedHandler OnPacketReceive;
        public event NewPacketReceivedHandler OnNonPacketReceive;
        public event NewPacketReceivedHandler OnImageComplete;
        public event NewPacketReceivedHandler OnImageUpdate;

        public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);

        public SerialPort Port = new SerialPort();

        public delegate void NewRawLogReceivedHandler(object sender, RawLogArgs e);
        public event NewRawLogReceivedHandler OnRawLogReceive;


        public event ConnectionEventHandler OnSatelliteDisconnect;
        public event ConnectionEventHandler OnSatelliteConnect;

        public bool ModemRunning { get; private set; } = false;

        private int expectedTargetID;
        private int expectedCommandID;
        private DeviceType connectedDeviceType;

        public LorderioModem()
        {
        }
        /// <summary>
        /// Null bytes are kept because frames carry binary data. The UTF-32 encoding affects only
        /// string reads such as ReadExisting.
        /// </summary>
        public LorderioModem(SerialPort _port)
        {
            Port = _port;
            Port.DiscardNull = false;
            Port.Encoding = Encoding.UTF32;
        }

        /// <summary>
        /// Returns at once if the modem is already running. Both threads are background threads, so
        /// they end with the process.
        /// </summary>
        public void StartModem()
        {
            if(ModemRunning) return;
            Thread serialThread = new Thread(followSerial);
            serialThread.IsBackground = true;
            serialThread.Start();
            Thread keepAlive = new Thread(KeepSatelliteConnection);
            keepAlive.IsBackground = true;
            keepAlive.Start();
            ModemRunning = true;
        }

        /// <summary>
        /// Repeats forever. It retries the search every 500 ms until a device answers, then polls
        /// every 500 ms until the port closes. It then raises OnSatelliteDisconnect with the last
        /// device type and searches again.
        /// </summary>
        private void KeepSatelliteConnection()
        {
            while(true)
            {
                while (!Search_satellite())
                {
                    Thread.Sleep(500);
                }

                while (Port.IsOpen)
                {
                    Thread.Sleep(500);
                }
                ConnectionEventArgs args = new ConnectionEventArgs();
                args.DeviceType = connectedDeviceType;
                OnSatelliteDisconnect?.Invoke(this, args);
            }
        }

        public void SetBaudRate(int baud)
        {
            Port.BaudRate = baud;
        }

        /// <summary>
        /// Closes the current port and tries each port name at 115200 baud, skipping any that fail
        /// to open. On each opened port it sends the ping (target 10, command 3) and waits up to
        /// 500 ms for the reply, closing the port if none comes. Returns true with the port left
        /// open on the first reply, and false when every name fails.
        /// </summary>
        bool Search_satellite()
        {
            if(Port != null && Port.IsOpen)Port.Close();

            foreach (string s in SerialPort.GetPortNames())
            {
                if (Port.IsOpen)
                {
                    continue;
                }

                Port.BaudRate = 115200;

                Port.PortName = s;

                try
                {
                    Port.Open();
                }
                catch
                {
                    continue;
                }
                LorderioCommand command = new LorderioCommand { target_id = 10, command_id = 3 };
                waitingForPackets = true;
                expectedTargetID = command.target_id;
                expectedCommandID = command.command_id;
                if (Port.IsOpen)
                {
                    // Stale bytes and queued replies are dropped so that earlier traffic is not
                    // taken as the ping reply.
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                    lock (internalPackets) internalPackets.Clear();

                    SendCommand(EncodeCommand(command));
                    DownstreamPacket responsePacket = ReadPingResponse(500);

                    if (responsePacket == null)
                    {
                        try
                        {
                            Port.Close();
                        }
                        catch { }

                    }
                    else
                    {
                        waitingForPackets = false;
                        Debug.WriteLine("Satellite found");
                        ConnectionEventArgs args = new ConnectionEventArgs();
                        // The first data byte is read as an ASCII digit: '0' means Groundstation
                        // and any other digit means Lorderio. A non-digit byte throws
                        // FormatException.
                        args.DeviceType = connectedDeviceType = int.Parse(((char)responsePacket.data[0]).ToString()) == 0 ? DeviceType.Groundstation : DeviceType.Satellite;
                        OnSatelliteConnect?.Invoke(this, args);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// If the port is closed, closes it again and runs a full search, swallowing I/O and access
        /// errors. Returns whether the port is open afterwards.
        /// </summary>
        bool ConnectionActive()
        {
            if (!Port.IsOpen) {
                try
                {
                    Port.Close();
                    Search_satellite();
                }
                catch (System.IO.IOException) { }
                catch (UnauthorizedAccessException)
                {
                    Debug.WriteLine("Port doesn't want to open");
                }

            }
            return Port.IsOpen;
        }

        /// <summary>
        /// Polls the queue every millisecond and returns null once more than timeOutMillis has
        /// passed with it empty. Otherwise it removes and returns the oldest entry under the list
        /// lock.
        /// </summary>
        DownstreamPacket ReadPingResponse(int timeOutMillis)
        {
            Stopwatch sw = new Stopwatch();

            sw.Start();

            while (internalPackets.Count == 0)
            {
                Thread.Sleep(1);
                if (sw.ElapsedMilliseconds > timeOutMillis)
                {
                    return null;
                }

            }
            lock (internalPackets)
            {
                DownstreamPacket res = internalPackets[0];
                internalPackets.RemoveAt(0);
                return res;
            }
        }

        /// <summary>
        /// Writes the bytes to the console as ASCII with control characters removed. Bytes above
        /// 127 appear as '?'.
        /// </summary>
        void PrintNBytes(byte[] buf, int offset, int length)
        {
            byte[] usefulBytes = new byte[length];
            Array.Copy(buf, offset, usefulBytes, 0, length);
            string byteString = Encoding.ASCII.GetString(usefulBytes);
            byteString = new string(byteString.Where(c => !char.IsControl(c)).ToArray());
            Console.WriteLine(byteString);
        }

        /// <summary>
        /// Serial reader loop, where index counts the valid bytes at the start of buf. Each pass
        /// appends what the port holds, then scans from the front. A byte that cannot start a sync
        /// word is dropped, a partial sync word waits for more bytes, and a full "packet:" frame is
        /// decoded and removed. Any exception zeroes the buffer and restarts from empty.
        /// </summary>
        void followSerial()
        {
            byte[] buf = new byte[1024];
            int index = 0;
            Stopwatch sw = new Stopwatch();

            bool intraPacketTimeout = false;
            while (true)
            {
                try
                {
                    if (Port.IsOpen == false)
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    int bytesAvailable = Port.BytesToRead;

                    if (bytesAvailable == 0)
                    {
                        continue;
                    }
                    // Reads at most the space left in the buffer, so index never exceeds 1024.
                    int read = Port.Read(buf, index, Math.Min(Port.BytesToRead, buf.Length - index));
                    PrintNBytes(buf, index, read);
                    index += read;
                    // Starts timing from the read that brought data. The stopwatch is reset after
                    // each scan, so the 20 ms frame limits below count from here.
                    sw.Start();
                    while (index > 0)
                    {
                        int matchCode = matchSyncWord("packet:", buf, index);

                        if (matchCode == 0)
                        {
                            // After the image is saved, matchCode becomes 0, so the loop goes on
                            // dropping the first buffered byte and scanning the rest.
                            matchCode = matchSyncWord("stream", buf, index);
                            if (matchCode == 2) // MATCH
                            {
                                // The 6 skips the word "stream" itself; every buffered byte after
                                // it is image data.
                                saveStreamToFile(buf, 6, index - 6);
                                matchCode = 0;
                            }
                        }

                        // The prefix matched but the buffer ends early, so the code reads more and
                        // tests again.
                        if (matchCode == 1)
                        {
                            index += Port.Read(buf, index, Math.Min(Port.BytesToRead, buf.Length - index));
                            continue;
                        }

                        if (matchCode == 0)
                        {
                            // Shifts the buffer left by one byte. The last slot keeps its old
                            // value, which is harmless because only the first index bytes are
                            // read.
                            buf.Skip(1).ToArray().CopyTo(buf, 0);
                            index = Math.Max(0, index - 1);
                            // sync word didn't match... loop again from the first byte of the array
                            continue;
                        }

                        // MATCH
                        if (matchCode == 2)
                        {
                            //  remove sync-word from array
                            buf.Skip("packet:".Length).ToArray().CopyTo(buf, 0);
                            index = Math.Max(0, index - "packet:".Length);

                            // read packet length
                            while (index < 3)
                            {
                                if (sw.ElapsedMilliseconds > 20)
                                {
                                    intraPacketTimeout = true;
                                    break;
                                }
                                if (Port.BytesToRead > 0)
                                    index += Port.Read(buf, index, Math.Min(Port.BytesToRead, buf.Length - index));
                            }
                            if (intraPacketTimeout) break;

                            // buf[2] is the frame's data length byte, so it ranges from 0 to 255.
                            int packetLength = buf[2];

                            // read packet according to read length + header(See size of LorderioCommand) + FNV(int 32bits)
                            while (index < packetLength + 11)
                            {
                                if (sw.ElapsedMilliseconds > 20)
                                {
                                    intraPacketTimeout = true;
                                    break;
                                }
                                if (Port.BytesToRead > 0)
                                    index += Port.Read(buf, index, Math.Min(Port.BytesToRead, buf.Length - index));
                            }
                            if (intraPacketTimeout) break;

                            // On a hash mismatch, the port's pending input is discarded so
                            // decoding resumes at fresh data. The bad frame is still removed
                            // below.
                            if (!decodePacket(buf))
                            {
                                if(Port.BytesToRead > 0)
                                {
                                    Port.ReadExisting();
                                }
                            }

                            // remove packet and FNV from array
                            buf.Skip(packetLength + 11).ToArray().CopyTo(buf, 0);
                            index = Math.Max(0, index - packetLength - 11);
                            // Returns to the outer loop after one frame, so leftover bytes are
                            // scanned together with the next read.
                            break;
                        }

                    }
                    sw.Reset();
                    // On a timeout, the partial frame and all other buffered bytes are dropped.
                    if (intraPacketTimeout)
                    {
                        Populate(buf, 0);
                        index = 0;
                        intraPacketTimeout = false;
                        // TIMEOUT while reading packet
                        Debug.WriteLine("TIMEOUT");
                    }
                }
                catch
                {
                    // Something bad happened, trying to reset
                    Populate(buf, 0);
                    index = 0;
                }
            }
        }

        /// <summary>
        /// Overwrites temp.jpg each time. Writes the already buffered bytes, then, unless they hold
        /// the JPEG end marker FF D9, reads the port until it. After 1 s in total it returns with a
        /// partial file and raises no event.
        /// </summary>
        void saveStreamToFile(byte[] existingData, int offset, int length)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Port.DiscardNull = false;
            using (FileStream fileSave = File.Create(MainWindow.folderPath + "/temp.jpg"))
            {
                using (BinaryWriter bw = new BinaryWriter(fileSave))
                {
                    bw.Write(existingData, offset, length);
                    byte currentByte = 0;

                    // lastByte and currentByte carry over from the buffered bytes into the port
                    // loop. A marker split between the two, FF in the buffer and D9 from the port,
                    // is therefore still found.
                    byte lastByte = 0;
                    bool fileComplete = false;
                    for (int i = offset; i < offset + length && !fileComplete; i++)
                    {
                        lastByte = currentByte;
                        currentByte = existingData[i];
                        fileComplete = currentByte == 0xD9 && lastByte == 0xFF;
                    }
                    while (!fileComplete)
                    {
                        if (sw.ElapsedMilliseconds > 1000) return; //timeout
                        int bytesToRead = Port.BytesToRead;
                        byte[] portBytes = new byte[bytesToRead];
                        bytesToRead = Port.Read(portBytes, 0, bytesToRead);
                        for (int i = 0; i < bytesToRead; i++)
                        {
                            lastByte = currentByte;
                            currentByte = portBytes[i];
                            bw.Write(currentByte);
                            if (currentByte == 0xD9 && lastByte == 0xFF)
                            {
                                fileComplete = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Reached only after the end marker is seen. The args carry no packet, so Packet and
            // Data are null.
            if (OnImageComplete != null)
            {
                PacketEventArgs ev = new PacketEventArgs(null);
                OnImageComplete(this, ev);
            }
        }

        /// <summary>
        /// 32-bit FNV-1a: each byte is XORed in before the multiply. The product stays below 2^57,
        /// so ulong math cannot overflow, and the modulus keeps the low 32 bits. A length of 0
        /// returns the offset basis.
        /// </summary>
        public static uint Fnv(byte[] data, int length)
        {
            const ulong fnv_prime = 16777619;
            const ulong offset_basis = 2166136261;
            const ulong uint_modulus = 4294967296;

            ulong hashValue = offset_basis;

            for (int i = 0; i < length; i++)
            {
                hashValue = hashValue ^ data[i];
                hashValue = (hashValue * fnv_prime) % uint_modulus;
            }

            return (uint) hashValue;
        }


        /// <summary>
        /// Decodes the frame at the start of buf: target, command, data length, then a 3-byte
        /// little-endian timestamp at 3 to 5. Byte 6 is not read, data starts at 7, and a 4-byte
        /// hash covers bytes 0 to dataLen + 6. Returns false on a hash mismatch without raising any
        /// event.
        /// </summary>
        public bool decodePacket(byte[] buf)
        {

            int targetID = buf[0];
            int commandID = buf[1];
            int dataLen = buf[2];

            // For example, bytes 01 02 03 at positions 3 to 5 give 0x030201, which is 197121.
            int timeStamp = ((buf[5] & 0xFF) << 16) | ((buf[4] & 0xFF) << 8) | ((buf[3] & 0xFF));

            byte[] data = new byte[dataLen];
            Buffer.BlockCopy(buf, 7, data, 0, dataLen);

            // The stored hash is read in BitConverter's byte order, the same order EncodeCommand
            // writes it in.
            uint FNV1 = BitConverter.ToUInt32(buf, dataLen + 7);

            uint FNV2 = Fnv(buf, dataLen + 7);

            if (FNV1 != FNV2)
            {
                Debug.WriteLine("FNV MISMATCH");
                return false;
            }
            else
            {

                DownstreamPacket packet = new DownstreamPacket
                {
                    commandID = commandID,
                    targetID = targetID,
                    data = data,
                    timeStamp = timeStamp
                };

                // A reply to the pending ping goes to the internal queue and raises no event.
                // Every other packet is stored and raised.
                if (waitingForPackets)
                {
                    if (packet.commandID == expectedCommandID && packet.targetID == expectedTargetID)
                    {
                        lock (internalPackets) internalPackets.Add(packet);
                    }
                    else
                    {
                        receivedPackets.Add(packet);
                        if (OnPacketReceive != null)
                        {
                            PacketEventArgs ev3 = new PacketEventArgs(packet);
                            OnPacketReceive(this, ev3);
                        }
                    }
                }
                else
                {
                    receivedPackets.Add(packet);
                    if (OnPacketReceive != null)
                    {
                        PacketEventArgs ev3 = new PacketEventArgs(packet);
                        OnPacketReceive(this, ev3);
                    }
                }

                // Counts queued replies and stored packets alike.
                receivedCount++;
                Debug.WriteLine("targetID: " + targetID);
                Debug.WriteLine("commandID: " + commandID);
                Debug.WriteLine("datalen: " + dataLen);
                Debug.WriteLine("timestamp: " + timeStamp);
                Debug.WriteLine("data: " + Encoding.ASCII.GetString(data));
                Debug.WriteLine("fnv: " + FNV1);

                return true;
            }

        }
        /// <summary>
        /// Reads 4 bytes from offset as an Int32 in BitConverter's byte order. Any temp argument is
        /// replaced by a new array.
        /// </summary>
        internal static int DecodeIntFromByteArray(byte[] ba, int offset = 0, byte[] temp = null)
        {
            temp = new byte[4];
            for (int i = offset; i < offset+4; i++)
                temp[i-offset] = ba[i];
            return BitConverter.ToInt32(temp, 0);
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits and a dash, including after the last: {0x0A,
        /// 0xFF} gives "0A-FF-".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}-", b);
            return hex.ToString();
        }

        void Populate(byte[] arr, byte val)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = val;
            }
        }

        int matchSyncWord(string syncword, byte[] arr, int length)
        {
            int syncwordLength = syncword.Length;
            for (int j = 0; j < Math.Min(syncwordLength, length); j++)
            {
                char currentByte = (char)arr[j];
                if (currentByte != syncword[j])
                {
                    return 0; // no match
                }
            }
            if (length < syncwordLength) return 1; // incomplete match
            return 2; // match
        }

        /// <summary>
        /// Keeps only characters 1 to 126 from the first length bytes. Nulls and bytes of 127 and
        /// above are dropped.
        /// </summary>
        string bytearr2str(byte[] arr, int length)
        {
            string final = "";
            for (int i = 0; i < length; i++)
            {
                char c = (char)arr[i];
                if (c >= 1 && c <= 126)
                {
                    final += ((char)arr[i]).ToString();
                }
            }
            return final;
        }

        /// <summary>
        /// Builds target, command, a length byte and the parameters, followed by a 4-byte FNV-1a
        /// hash of those first paramLen + 3 bytes. Unlike a downstream frame, it has no timestamp.
        /// The length is cast to byte, so only its low 8 bits are sent. The ping, with no
        /// parameters, is 3 header bytes plus 4 hash bytes, 7 in all.
        /// </summary>
        public static byte[] EncodeCommand(LorderioCommand command, byte[] parameters)
        {
            var encodedParams = parameters;

            var paramLen = encodedParams.Length;
            var packet = new byte[paramLen + 3];

            packet[0] = (byte)command.target_id;
            packet[1] = (byte)command.command_id;
            packet[2] = (byte)paramLen;
            encodedParams.CopyTo(packet, 3);

            uint fnv = Fnv(packet, paramLen + 3);

            var fullPacket = new byte[paramLen + 7];
            packet.CopyTo(fullPacket, 0);
            BitConverter.GetBytes(fnv).CopyTo(fullPacket, paramLen + 3);

            return fullPacket;
        }

        /// <summary>
        /// Joins the strings with single spaces and encodes them as ASCII. With no strings the
        /// result is empty, so the frame has no parameter bytes.
        /// </summary>
        public static byte[] EncodeCommand(LorderioCommand command, params string[] parameters)
        {
            return EncodeCommand(command, System.Text.Encoding.ASCII.GetBytes(string.Join(" ", parameters)));
        }

        /// <summary>
        /// Static, so the send spacing is shared by every LorderioModem instance.
        /// </summary>
        static Stopwatch stopwatch = new Stopwatch();
        static TimeSpan throttleTime = TimeSpan.FromMilliseconds(100);

        public void SendCommand(byte[] cmd)
        {
            SendCommand(cmd, cmd.Length);
        }

        /// <summary>
        /// Waits until at least 100 ms have passed since the last write; the first call starts the
        /// timer without waiting. If the port is closed, it returns after that wait, writing
        /// nothing and leaving the timer running from the earlier write.
        /// </summary>
        public void SendCommand(byte[] cmd, int cmdLength)
        {
            if (!stopwatch.IsRunning) { stopwatch.Start(); }
            else
            {
                TimeSpan elapsed = stopwatch.Elapsed;
                if (elapsed < throttleTime)
                {
                    var timeToSleep = (int)(throttleTime - elapsed).TotalMilliseconds;
                    Thread.Sleep(timeToSleep);
                }
            }
            if (!Port.IsOpen) return;
            Port.Write(cmd, 0, cmdLength);
            Console.WriteLine("Command sent");
            sentCount++;
            stopwatch.Restart();
        }

        
    }
}
