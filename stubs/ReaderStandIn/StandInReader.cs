// Stand-in for an RFID reader on a serial or HID port: no reader device and no Windows API exist
// here. It is a DeviceSDK.IPacketPort (and an IBytePort for PTDevice.Monitor) that keeps the command
// frames the library sends and answers each command with the reply its caller queued, framed the
// way the reader frames it: [error lo, error hi, total length lo, hi, payload...] split into
// FVPackets of at most MaxPacketSize parameter bytes. Every frame goes through its byte form (CRC
// included) in both directions. The library decodes everything; this class decides nothing.
using System;
using System.Collections.Generic;

namespace DeviceSDK.StandIn
{
    public class StandInReader : IPacketPort, IBytePort
    {
        private readonly Queue<byte[]> answers = new Queue<byte[]>();
        private readonly Queue<FVPacket> inbox = new Queue<FVPacket>();
        private readonly Queue<int> text = new Queue<int>();
        private readonly List<byte> command = new List<byte>();

        public byte MaxPacketSize { get; set; } = 60;
        public bool IsOpen { get; private set; }

        /// <summary>Frames received from the library, in order.</summary>
        public List<FVPacket> Sent { get; } = new List<FVPacket>();

        /// <summary>Each complete command as [cla, ins, length lo, hi, params...].</summary>
        public List<byte[]> Commands { get; } = new List<byte[]>();

        public bool Open()
        {
            IsOpen = true;
            return true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Drops reply frames not yet read, as a port purge does.</summary>
        public void Clear()
        {
            inbox.Clear();
        }

        /// <summary>Queues the reply to the next command.</summary>
        public void Reply(int errorCode, params byte[] payload)
        {
            byte[] raw = new byte[4 + payload.Length];
            raw[0] = (byte)errorCode;
            raw[1] = (byte)(errorCode >> 8);
            raw[2] = (byte)payload.Length;
            raw[3] = (byte)(payload.Length >> 8);
            Array.Copy(payload, 0, raw, 4, payload.Length);
            answers.Enqueue(raw);
        }

        /// <summary>Queues text for ReadByte, as a reader in monitor mode sends it.</summary>
        public void Feed(string line)
        {
            lock (text)
            {
                foreach (char c in line)
                    text.Enqueue(c);
            }
        }

        public void SendPacket(FVPacket oPacket)
        {
            FVPacket packet = ThroughBytes(oPacket);
            Sent.Add(packet);
            if (packet.Params != null)
                command.AddRange(packet.Params);
            if (command.Count >= 4 && command.Count >= 4 + command[2] + command[3] * 256)
            {
                Commands.Add(command.ToArray());
                command.Clear();
                if (answers.Count > 0)
                    Answer(answers.Dequeue());
            }
        }

        public FVPacket ReceivePacket()
        {
            if (inbox.Count == 0)
                throw new DeviceException(DeviceException.ERRCODE_COMM_RECV);
            return inbox.Dequeue();
        }

        public int ReadByte()
        {
            if (!IsOpen)
                throw new DeviceException(DeviceException.ERRCODE_COMM_OPEN);
            lock (text)
            {
                return text.Count > 0 ? text.Dequeue() : -1;
            }
        }

        private void Answer(byte[] raw)
        {
            int frames = (raw.Length + MaxPacketSize - 1) / MaxPacketSize;
            for (int i = 0; i < frames; i++)
            {
                int len = Math.Min(MaxPacketSize, raw.Length - i * MaxPacketSize);
                byte multiFrame = (byte)(frames == 1 ? 1 : (frames << 4) | (i + 1));
                FVPacket packet = new FVPacket(0x60, multiFrame, (byte)len);
                Array.Copy(raw, i * MaxPacketSize, packet.Params, 0, len);
                inbox.Enqueue(ThroughBytes(packet));
            }
        }

        private static FVPacket ThroughBytes(FVPacket packet)
        {
            byte[] bytes = new byte[packet.PacketSize];
            packet.ToBytes(bytes, 0);
            return new FVPacket(bytes, 0, (byte)Math.Min(255, bytes.Length));
        }
    }
}
