// Stand-in for the ToolCube controller board: serves the board's end of a socat pty pair.
// Usage: Board [port], the port defaulting to /tmp/toolcube-board.
using System;
using System.IO.Ports;
using ToolCubeBoard;

string portName = args.Length > 0 ? args[0] : "/tmp/toolcube-board";
using SerialPort port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 500 };
port.Open();
new ControllerBoard(Console.Out).Serve(port);
