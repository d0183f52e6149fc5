using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using ToolCubeBoard;
using ToolCubeMachine;
using ValviVik.ATR.MachineManagement.Hardware;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ToolCubeMachine.Tests
{
    /// <summary>
    /// Sets a ToolCube up for one crib as the host does, on a socat pty pair whose other end the
    /// board stand-in serves in-process; the console is captured while it lasts.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        public const int Station = 2;

        private readonly string _link;
        private readonly Process _socat;
        private readonly SerialPort _boardPort;
        private readonly Thread _serving;
        private readonly TextWriter _console = Console.Out;
        private readonly TextReader _input = Console.In;

        public Rig(int crib, string comPort = null)
        {
            // The process id and the crib make the link paths distinct, so each test takes its own
            // crib.
            _link = string.Format("/tmp/toolcube-test-{0}-{1}", Environment.ProcessId, crib);
            _socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={0}-board", _link));
            // Waits at most 100 × 20 ms = 2 s for socat to create the board link; if the link is
            // still missing, Open below throws.
            for (int wait = 0; !File.Exists(_link + "-board") && wait < 100; wait++) Thread.Sleep(20);
            _boardPort = new SerialPort(_link + "-board", 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 200 };
            _boardPort.Open();
            _serving = new Thread(() => Board.Serve(_boardPort));
            _serving.Start();
            Console.SetOut(Output);

            MachineManager.GlobalManager.StationNumberProvider = c => Station;
            Cube = new ToolCube { Crib = crib };
            Settings = (Properties.Settings)Properties.Settings.Default.GetCribSettings(crib, typeof(ToolCube));
            Settings.ComPort = comPort ?? _link;
            Cube.Initialize();
        }

        public ControllerBoard Board { get; } = new ControllerBoard(TextWriter.Null);
        public StringWriter Output { get; } = new StringWriter();
        public ToolCube Cube { get; }
        public Properties.Settings Settings { get; }
        public ToolCubeInterface Interface => (ToolCubeInterface)Cube.HardwareInterface;

        /// <summary>
        /// The packets of one command that the board got, in order.
        /// </summary>
        public byte[][] Sent(char command) => Board.Received.Where(p => p[4] == command).ToArray();

        public void Dispose()
        {
            Cube.Dispose();
            _boardPort.Close();
            // Closing the board port first ends Serve's loop, so Join returns.
            _serving.Join();
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(_link);
            File.Delete(_link + "-board");
            Console.SetOut(_console);
            // Some tests replace Console.In to answer the plug-in's prompts.
            Console.SetIn(_input);
        }
    }
}
