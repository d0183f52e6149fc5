// Stand-in for the ToolCube controller board: it reads the plug-in's 20-byte packets from a
// serial port and answers them as the board does, without any drawer behind it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;

namespace ToolCubeBoard
{
    /// <summary>
    /// Answers every packet with the acknowledge 0x06, and a status request ('S') with one status
    /// byte more. A vend ('V') or an open for count ('O') is in progress at the next status
    /// request and complete at the one after; a reset ('R') puts the board back to idle.
    /// </summary>
    public class ControllerBoard
    {
        // The bits of the status byte, as ToolCubeInterface.CubeFlags reads them.
        public const byte HomePosition = 0x01;
        public const byte VendComplete = 0x04;
        public const byte VendInProgress = 0x08;
        public const byte SpeedFault = 0x10;
        public const byte Active = 0x80;

        private const int PacketLength = 20;
        private const byte Acknowledge = 0x06;

        private readonly TextWriter _log;
        private readonly ConcurrentQueue<byte> _nextStatuses = new ConcurrentQueue<byte>();
        private int _statusRequestsSinceVend = -1;
        private char _ignoreNext;

        public ControllerBoard(TextWriter log)
        {
            _log = log;
        }

        /// <summary>
        /// Every packet the board got, in order.
        /// </summary>
        public ConcurrentQueue<byte[]> Received { get; } = new ConcurrentQueue<byte[]>();

        /// <summary>
        /// Sets the status bytes answered to the next status requests, one each, before the
        /// board's own status again. Only tests call it.
        /// </summary>
        public void AnswerNext(params byte[] statuses)
        {
            foreach (byte status in statuses) _nextStatuses.Enqueue(status);
        }

        /// <summary>
        /// Leaves the next packet of this command unanswered and not acted on, as when the board
        /// did not take it. Only tests call it.
        /// </summary>
        public void IgnoreNext(char command)
        {
            _ignoreNext = command;
        }

        /// <summary>
        /// Reads packets from the port and answers them until the port is closed.
        /// </summary>
        public void Serve(SerialPort port)
        {
            byte[] packet = new byte[PacketLength];
            int count = 0;
            while (port.IsOpen)
            {
                try
                {
                    count += port.Read(packet, count, PacketLength - count);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception e) when (e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The port was closed while reading.
                    break;
                }
                if (count < PacketLength) continue;
                count = 0;
                byte[] reply = Answer(packet);
                port.Write(reply, 0, reply.Length);
            }
        }

        /// <summary>
        /// Records one packet, prints what it asks, and returns the board's reply to it.
        /// </summary>
        public byte[] Answer(byte[] packet)
        {
            Received.Enqueue((byte[])packet.Clone());
            char command = (char)packet[4];
            int address = packet[5] - 0x80;
            _log.WriteLine("board: {0} station {1} row {2} column {3} data 0x{4:X2}", command, packet[3] - 0x80, address / 16, address % 16, packet[6]);
            if (command == _ignoreNext)
            {
                _ignoreNext = '\0';
                return new byte[0];
            }
            switch (command)
            {
                case 'S':
                    return new byte[] { Acknowledge, NextStatus() };
                case 'V':
                case 'O':
                    _statusRequestsSinceVend = 0;
                    break;
                case 'R':
                    _statusRequestsSinceVend = -1;
                    break;
            }
            return new byte[] { Acknowledge };
        }

        private byte NextStatus()
        {
            byte status;
            if (_nextStatuses.TryDequeue(out status)) return status;
            if (_statusRequestsSinceVend < 0) return Active | HomePosition;
            return _statusRequestsSinceVend++ == 0 ? (byte)(Active | VendInProgress) : (byte)(Active | HomePosition | VendComplete);
        }
    }
}
