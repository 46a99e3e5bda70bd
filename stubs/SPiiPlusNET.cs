// Stand-in for the vendor's controller library, ACS.SPiiPlusNET. The real one needs a Windows DLL
// and a motion controller; this is a plain in-memory controller with the members the plug-in calls.
// Each Api has its own controller: 8 axes that move at their velocity (the position is computed
// from the elapsed time whenever it is read), 64 program buffers whose programs run a short while
// and end (there is no program interpreter), named variables, and the IO words. The connection
// address is only recorded; nothing goes on a network. Enum values are the stand-in's own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ACS.SPiiPlusNET
{
    /// <summary>
    /// Api stores every controller value as a named variable keyed by buffer and name. The built-in
    /// per-axis parameters such as VEL, ACC and the soft limits, and the IO words, are one-column
    /// arrays with one row per axis or port, and the axis, IO and parameter methods read and write
    /// them through ReadVariable and WriteVariable. An axis records only where and when its motion
    /// began, its velocity and its target. Position works out the present place on demand; when the
    /// axis passes its target or a soft limit, Position stops it there and records the fault. The
    /// state, velocity, fault and error readers call Position first for that reason. Open must come
    /// before other calls, because nearly every member goes through Check and throws an
    /// ACSException without a connection. RunBuffer schedules an end after ProgramRunMs, and the
    /// run counter lets StopBuffer, a rerun or PowerUp void an end scheduled earlier.
    /// </summary>
    public enum Axis
    {
        ACSC_NONE = -1,
    }

    public enum ProgramBuffer
    {
        ACSC_NONE = -1,
    }

    [Flags]
    public enum MotionFlags
    {
        ACSC_NONE = 0,
        ACSC_AMF_RELATIVE = 1,
        ACSC_AMF_VELOCITY = 2,
    }

    public enum Interrupts
    {
        ACSC_INTR_PHYSICAL_MOTION_END = 1,
        ACSC_INTR_PROGRAM_END = 2,
    }

    public enum GlobalDirection
    {
        ACSC_NEGATIVE_DIRECTION = -1,
    }

    [Flags]
    public enum AxisMasks : ulong
    {
    }

    [Flags]
    public enum BufferMasks : ulong
    {
    }

    [Flags]
    public enum MotorStates
    {
        ACSC_MST_ENABLE = 1,
        ACSC_MST_INPOS = 2,
        ACSC_MST_MOVE = 4,
        ACSC_MST_ACC = 8,
    }

    [Flags]
    public enum SafetyControlMasks
    {
        ACSC_NONE = 0,
        ACSC_SAFETY_RL = 1,
        ACSC_SAFETY_LL = 2,
        ACSC_SAFETY_SRL = 4,
        ACSC_SAFETY_SLL = 8,
    }

    public class ACSException : Exception
    {
        public ACSException(string message) : base(message) { }
    }

    public struct ACSC_CONNECTION_DESC
    {
        public string Application;
        public int Handle;
        public int ProcessId;
    }

    public struct ACSC_WAITBLOCK
    {
        public IntPtr Event;
        public int Ret;
    }

    public class Api
    {
        public delegate void AxisEventHandler(AxisMasks axis);
        public delegate void BufferEventHandler(BufferMasks buffer);

#pragma warning disable CS0067 // motion ends are computed when read, so nothing times this event
        public event AxisEventHandler PHYSICALMOTIONEND;
#pragma warning restore CS0067
        public event BufferEventHandler PROGRAMEND;

        private const int AxisCount = 8;
        private const int BufferCount = 64;
        private const int PortCount = 8;
        /// <summary>How long a started program runs before it ends, in milliseconds.</summary>
        private const int ProgramRunMs = 250;
        private const int ErrorRightSoftLimit = 5101;
        private const int ErrorLeftSoftLimit = 5102;

        private static readonly Dictionary<int, string> ErrorTexts = new Dictionary<int, string>
        {
            [ErrorRightSoftLimit] = "Right software limit reached",
            [ErrorLeftSoftLimit] = "Left software limit reached",
        };

        /// <summary>The controller connections of this process.</summary>
        private static readonly List<Api> Connections = new List<Api>();
        private static int _lastHandle;

        private int _handle;
        private string _address;
        private readonly HashSet<Interrupts> _events = new HashSet<Interrupts>();
        private readonly Dictionary<(int Buffer, string Name), Variable> _variables = new Dictionary<(int, string), Variable>();
        private readonly AxisState[] _axes = new AxisState[AxisCount];
        private readonly int[] _programRuns = new int[BufferCount];
        private readonly bool[] _programRunning = new bool[BufferCount];
        private readonly HashSet<IntPtr> _waitBlocks = new HashSet<IntPtr>();
        private int _lastWaitBlock;

        public Api()
        {
            PowerUp();
        }

        public bool IsConnected { get; private set; }

        #region Connection

        public void OpenCommSimulator() => Open("simulator");

        public void OpenCommEthernetTCP(string address, int port) => Open($"{address}:{port}");

        public void CloseComm()
        {
            Check();
            Close();
        }

        public ACSC_CONNECTION_DESC[] GetConnectionsList()
        {
            string application = Process.GetCurrentProcess().ProcessName;
            lock (Connections)
                return Connections.Select(c => new ACSC_CONNECTION_DESC { Application = application, Handle = c._handle, ProcessId = Environment.ProcessId }).ToArray();
        }

        public void TerminateConnection(ACSC_CONNECTION_DESC connection)
        {
            Api api;
            lock (Connections) api = Connections.FirstOrDefault(c => c._handle == connection.Handle);
            if (api == null) throw new ACSException($"No connection {connection.Handle}");
            api.Close();
        }

        private void Open(string address)
        {
            lock (Connections)
            {
                if (!IsConnected)
                {
                    _handle = ++_lastHandle;
                    Connections.Add(this);
                }
            }
            _address = address;
            IsConnected = true;
        }

        private void Close()
        {
            lock (Connections) Connections.Remove(this);
            IsConnected = false;
        }

        private void Check()
        {
            if (!IsConnected) throw new ACSException("No connection to the controller");
        }

        public void EnableEvent(Interrupts flags)
        {
            Check();
            lock (_events) _events.Add(flags);
        }

        public void DisableEvent(Interrupts flags)
        {
            Check();
            lock (_events) _events.Remove(flags);
        }

        /// <summary>Answers "?SYSINFO(13)" (the axis count) and "?NAME" or "?NAME(i)" (a variable's value).</summary>
        public string Transaction(string command)
        {
            // Any command other than the two queries throws here, whereas the library sends the
            // command text to the controller and returns its reply.
            Check();
            string cmd = command.Trim();
            if (cmd == "?SYSINFO(13)") return AxisCount.ToString(CultureInfo.InvariantCulture);

            Match m = Regex.Match(cmd, @"^\?(\w+)(?:\((\d+)\))?$");
            if (!m.Success) throw new ACSException($"Unknown command '{command}'");
            int index = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : -1;
            object value = ReadVariable(m.Groups[1].Value, ProgramBuffer.ACSC_NONE, index, index, -1, -1);
            return value is Array array
                ? string.Join(" ", array.Cast<object>().Select(Format))
                : Format(value);
        }

        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        public void ControllerReboot(int timeout)
        {
            // The timeout is ignored here and the reboot is only an immediate reset of this
            // object's state, whereas the library reboots the controller and waits up to the
            // timeout.
            Check();
            PowerUp();
        }

        /// <summary>The controller's state at power-up: axes disabled at 0, programs stopped, only the built-in variables.</summary>
        private void PowerUp()
        {
            lock (_programRunning)
            {
                Array.Clear(_programRunning);
                for (int i = 0; i < BufferCount; i++) _programRuns[i]++;
            }
            for (int i = 0; i < AxisCount; i++) _axes[i] = new AxisState();

            _variables.Clear();
            Define("VEL", false, 100);
            Define("ACC", false, 1000);
            Define("DEC", false, 1000);
            Define("KDEC", false, 10000);
            Define("JERK", false, 10000);
            Define("SRLIMIT", false, 1e9);
            Define("SLLIMIT", false, -1e9);
            Define("RMS", false, 0);
            Define("IN", true, 0);
            Define("OUT", true, 0);
            Define("EXTIN", true, 0);
            Define("EXTOUT", true, 0);
            Define("AIN", false, 0);
            Define("AOUT", false, 0);
        }

        private void Define(string name, bool isInt, double value)
        {
            var data = new double[AxisCount, 1];
            for (int i = 0; i < AxisCount; i++) data[i, 0] = value;
            _variables[((int)ProgramBuffer.ACSC_NONE, name)] = new Variable { IsInt = isInt, Rank = 1, Data = data };
        }

        #endregion

        #region Variables

        private sealed class Variable
        {
            public bool IsInt;
            /// <summary>0 scalar, 1 array, 2 matrix; all are kept as rows by columns.</summary>
            public int Rank;
            public double[,] Data;
        }

        /// <summary>
        /// Reads a variable, global (ProgramBuffer.ACSC_NONE) or local to a buffer. All indices -1
        /// read the whole variable; from..to are inclusive, and an index range of one element gives
        /// up that dimension, so one element reads as a scalar.
        /// </summary>
        public object ReadVariable(string variable, ProgramBuffer nBuf, int from1, int to1, int from2, int to2)
        {
            Check();
            Variable v = Find(variable, nBuf);
            var (rows, cols) = Select(v, from1, to1, from2, to2);

            int kept = (rows.Kept ? 1 : 0) + (cols.Kept ? 1 : 0);
            object At(int r, int c) => v.IsInt ? (object)(int)v.Data[rows.From + r, cols.From + c] : v.Data[rows.From + r, cols.From + c];
            if (kept == 0) return At(0, 0);

            Type type = v.IsInt ? typeof(int) : typeof(double);
            Array result = kept == 2 ? Array.CreateInstance(type, rows.Count, cols.Count) : Array.CreateInstance(type, rows.Kept ? rows.Count : cols.Count);
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < cols.Count; c++)
                {
                    if (kept == 2) result.SetValue(At(r, c), r, c);
                    else result.SetValue(At(r, c), rows.Kept ? r : c);
                }
            return result;
        }

        /// <summary>
        /// Writes a variable. With all indices -1 the value defines the whole variable, its type
        /// from the value; otherwise the variable must exist, and the value is a scalar for one
        /// element or an array with as many elements as the range, row by row.
        /// </summary>
        public void WriteVariable(object value, string variable, ProgramBuffer nBuf, int from1, int to1, int from2, int to2)
        {
            Check();
            if (from1 == -1 && to1 == -1 && from2 == -1 && to2 == -1)
            {
                _variables[((int)nBuf, variable)] = FromValue(value);
                return;
            }

            Variable v = Find(variable, nBuf);
            var (rows, cols) = Select(v, from1, to1, from2, to2);
            object[] items = value is Array source ? source.Cast<object>().ToArray() : new[] { value };
            if (items.Length != rows.Count * cols.Count) throw new ACSException($"The value does not fit the index range of {variable}");

            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < cols.Count; c++)
                {
                    double d = Convert.ToDouble(items[r * cols.Count + c], CultureInfo.InvariantCulture);
                    v.Data[rows.From + r, cols.From + c] = v.IsInt ? Math.Truncate(d) : d;
                }
        }

        private Variable Find(string name, ProgramBuffer buffer)
        {
            if (name != null && _variables.TryGetValue(((int)buffer, name), out Variable v)) return v;
            throw new ACSException($"Undefined variable {name}");
        }

        private readonly record struct Span(int From, int Count, bool Kept);

        private static (Span Rows, Span Cols) Select(Variable v, int from1, int to1, int from2, int to2) =>
            (Dimension(from1, to1, v.Data.GetLength(0), v.Rank >= 1), Dimension(from2, to2, v.Data.GetLength(1), v.Rank == 2));

        private static Span Dimension(int from, int to, int length, bool indexed)
        {
            if (from == -1 && to == -1) return new Span(0, length, indexed);
            if (!indexed || from < 0 || to < from || to >= length)
                throw new ACSException($"Index {from}..{to} is out of range");
            return new Span(from, to - from + 1, from != to);
        }

        private static Variable FromValue(object value)
        {
            switch (value)
            {
                case Array a when a.Rank <= 2:
                    int columns = a.Rank == 2 ? a.GetLength(1) : 1, k = 0;
                    var data = new double[a.GetLength(0), columns];
                    foreach (object x in a) { data[k / columns, k % columns] = Convert.ToDouble(x, CultureInfo.InvariantCulture); k++; }
                    return new Variable { IsInt = a.GetType().GetElementType() == typeof(int), Rank = a.Rank, Data = data };
                case IConvertible x:
                    return new Variable { IsInt = x is int, Rank = 0, Data = new[,] { { x.ToDouble(CultureInfo.InvariantCulture) } } };
                default:
                    throw new ACSException($"A {value?.GetType().Name ?? "null"} can't be written to the controller");
            }
        }

        private double Element(string name, int index) => Convert.ToDouble(ReadVariable(name, ProgramBuffer.ACSC_NONE, index, index, -1, -1), CultureInfo.InvariantCulture);

        private void SetElement(string name, int index, double value) => WriteVariable(value, name, ProgramBuffer.ACSC_NONE, index, index, -1, -1);

        #endregion

        #region Axes

        private sealed class AxisState
        {
            public bool Enabled;
            public bool Moving;
            /// <summary>Position at Start; the position now is Origin + Velocity * elapsed.</summary>
            public double Origin;
            public long Start;
            public double Velocity;
            /// <summary>End of a point move; infinite for a jog.</summary>
            public double Target;
            public double AccelerationTime;
            public SafetyControlMasks Fault;
            public int Error;
        }

        private AxisState State(Axis axis)
        {
            Check();
            int i = (int)axis;
            if (i < 0 || i >= AxisCount) throw new ACSException($"Axis {i} does not exist");
            return _axes[i];
        }

        private static double Elapsed(AxisState s) => (double)(Stopwatch.GetTimestamp() - s.Start) / Stopwatch.Frequency;

        /// <summary>The axis position now; a motion that has reached its target or a soft limit stops there.</summary>
        private double Position(Axis axis)
        {
            AxisState s = State(axis);
            if (!s.Moving) return s.Origin;

            double p = s.Origin + s.Velocity * Elapsed(s);
            double limit = s.Velocity > 0 ? Element("SRLIMIT", (int)axis) : Element("SLLIMIT", (int)axis);
            bool pastLimit = s.Velocity > 0 ? p >= limit && limit <= s.Target : p <= limit && limit >= s.Target;
            bool pastTarget = s.Velocity > 0 ? p >= s.Target : p <= s.Target;
            if (pastLimit)
            {
                s.Fault |= s.Velocity > 0 ? SafetyControlMasks.ACSC_SAFETY_SRL : SafetyControlMasks.ACSC_SAFETY_SLL;
                s.Error = s.Velocity > 0 ? ErrorRightSoftLimit : ErrorLeftSoftLimit;
                StopAt(s, limit);
            }
            else if (pastTarget)
            {
                StopAt(s, s.Target);
            }
            return s.Moving ? p : s.Origin;
        }

        private static void StopAt(AxisState s, double position)
        {
            s.Origin = position;
            s.Moving = false;
            s.Velocity = 0;
        }

        private void Begin(Axis axis, double target, double velocity)
        {
            AxisState s = State(axis);
            if (!s.Enabled) throw new ACSException($"Axis {(int)axis} is disabled");
            double from = Position(axis);
            s.Origin = from;
            s.Start = Stopwatch.GetTimestamp();
            s.Target = target;
            s.Velocity = velocity;
            s.Moving = velocity != 0 && target != from;
            double acc = Element("ACC", (int)axis);
            s.AccelerationTime = acc > 0 ? Math.Abs(velocity) / acc : 0;
        }

        public void ToPoint(MotionFlags flags, Axis axis, double point)
        {
            double from = Position(axis);
            double target = flags.HasFlag(MotionFlags.ACSC_AMF_RELATIVE) ? from + point : point;
            Begin(axis, target, Math.Sign(target - from) * Math.Abs(Element("VEL", (int)axis)));
        }

        /// <summary>Moves several axes; the axis list ends with Axis.ACSC_NONE.</summary>
        public void ToPointM(MotionFlags flags, Axis[] axes, double[] points)
        {
            var moving = axes.TakeWhile(a => a != Axis.ACSC_NONE).ToList();
            if (moving.Any(a => !State(a).Enabled)) throw new ACSException("An axis of the list is disabled");
            for (int i = 0; i < moving.Count; i++) ToPoint(flags, moving[i], points[i]);
        }

        /// <summary>With ACSC_AMF_VELOCITY the value is the signed velocity, else its sign is the direction.</summary>
        public void Jog(MotionFlags flags, Axis axis, double value)
        {
            double velocity = flags.HasFlag(MotionFlags.ACSC_AMF_VELOCITY) ? value : Math.Sign(value) * Math.Abs(Element("VEL", (int)axis));
            Begin(axis, velocity >= 0 ? double.PositiveInfinity : double.NegativeInfinity, velocity);
        }

        /// <summary>
        /// In this stub Halt, and Kill through it, stop the axis instantly where it is. In the
        /// library Halt decelerates with DEC and Kill with KDEC, so the axis stops further along
        /// its path.
        /// </summary>
        public void Halt(Axis axis) => StopAt(State(axis), Position(axis));

        public void HaltM(Axis[] axes)
        {
            foreach (Axis axis in axes.TakeWhile(a => a != Axis.ACSC_NONE)) Halt(axis);
        }

        public void Kill(Axis axis) => Halt(axis);

        public void Enable(Axis axis) => State(axis).Enabled = true;

        public void Disable(Axis axis)
        {
            Halt(axis);
            State(axis).Enabled = false;
        }

        public void DisableAll()
        {
            for (int i = 0; i < AxisCount; i++) Disable((Axis)i);
        }

        public double GetFPosition(Axis axis) => Position(axis);

        /// <summary>The reference position; the stand-in's axes follow it exactly.</summary>
        public double GetRPosition(Axis axis) => Position(axis);

        /// <summary>Sets the axis position; a running motion keeps its course relative to it.</summary>
        public void SetFPosition(Axis axis, double position)
        {
            double shift = position - Position(axis);
            AxisState s = State(axis);
            s.Origin += shift;
            s.Target += shift;
        }

        public double GetFVelocity(Axis axis)
        {
            Position(axis);
            return State(axis).Velocity;
        }

        public MotorStates GetMotorState(Axis axis)
        {
            Position(axis);
            AxisState s = State(axis);
            MotorStates state = s.Enabled ? MotorStates.ACSC_MST_ENABLE : 0;
            if (!s.Moving) return state | MotorStates.ACSC_MST_INPOS;
            state |= MotorStates.ACSC_MST_MOVE;
            return Elapsed(s) < s.AccelerationTime ? state | MotorStates.ACSC_MST_ACC : state;
        }

        public SafetyControlMasks GetFault(Axis axis)
        {
            Position(axis);
            return State(axis).Fault;
        }

        public int GetMotorError(Axis axis)
        {
            Position(axis);
            return State(axis).Error;
        }

        public void FaultClear(Axis axis)
        {
            AxisState s = State(axis);
            s.Fault = SafetyControlMasks.ACSC_NONE;
            s.Error = 0;
        }

        public string GetErrorString(int errorCode)
        {
            Check();
            return ErrorTexts.TryGetValue(errorCode, out string text) ? text : throw new ACSException($"Unknown error code {errorCode}");
        }

        public void SetVelocity(Axis axis, double velocity) => SetAxisParameter("VEL", axis, velocity);

        /// <summary>Sets the velocity, and a running motion goes on at it from where it is.</summary>
        public void SetVelocityImm(Axis axis, double velocity)
        {
            SetVelocity(axis, velocity);
            AxisState s = State(axis);
            if (s.Moving) Begin(axis, s.Target, Math.Sign(s.Velocity) * Math.Abs(velocity));
        }

        public double GetVelocity(Axis axis) => AxisParameter("VEL", axis);
        public void SetAcceleration(Axis axis, double value) => SetAxisParameter("ACC", axis, value);
        /// <summary>
        /// These Imm setters, for acceleration, deceleration and jerk, only store the value like
        /// their plain forms; in the library the Imm forms also change a motion already in
        /// progress.
        /// </summary>
        public void SetAccelerationImm(Axis axis, double value) => SetAxisParameter("ACC", axis, value);
        public double GetAcceleration(Axis axis) => AxisParameter("ACC", axis);
        public void SetDeceleration(Axis axis, double value) => SetAxisParameter("DEC", axis, value);
        public void SetDecelerationImm(Axis axis, double value) => SetAxisParameter("DEC", axis, value);
        public double GetDeceleration(Axis axis) => AxisParameter("DEC", axis);
        public void SetKillDeceleration(Axis axis, double value) => SetAxisParameter("KDEC", axis, value);
        public double GetKillDeceleration(Axis axis) => AxisParameter("KDEC", axis);
        public void SetJerk(Axis axis, double value) => SetAxisParameter("JERK", axis, value);
        public void SetJerkImm(Axis axis, double value) => SetAxisParameter("JERK", axis, value);
        public double GetJerk(Axis axis) => AxisParameter("JERK", axis);

        private double AxisParameter(string name, Axis axis)
        {
            State(axis);
            return Element(name, (int)axis);
        }

        private void SetAxisParameter(string name, Axis axis, double value)
        {
            State(axis);
            SetElement(name, (int)axis, value);
        }

        #endregion

        #region Program buffers

        /// <summary>Starts the buffer's program; it ends after a short while, with PROGRAMEND when enabled.</summary>
        public void RunBuffer(ProgramBuffer buffer, string label)
        {
            int b = BufferIndex(buffer);
            int run;
            lock (_programRunning)
            {
                _programRunning[b] = true;
                run = ++_programRuns[b];
            }
            Task.Delay(ProgramRunMs).ContinueWith(_ => EndProgram(b, run));
        }

        /// <summary>Ends the buffer's program without the program-end event.</summary>
        public void StopBuffer(ProgramBuffer buffer)
        {
            int b = BufferIndex(buffer);
            lock (_programRunning) _programRunning[b] = false;
        }

        private void EndProgram(int buffer, int run)
        {
            lock (_programRunning)
            {
                if (!_programRunning[buffer] || _programRuns[buffer] != run) return;
                _programRunning[buffer] = false;
            }
            bool notify;
            lock (_events) notify = IsConnected && _events.Contains(Interrupts.ACSC_INTR_PROGRAM_END);
            if (notify) PROGRAMEND?.Invoke((BufferMasks)(1UL << buffer));
        }

        private int BufferIndex(ProgramBuffer buffer)
        {
            Check();
            int b = (int)buffer;
            if (b < 0 || b >= BufferCount) throw new ACSException($"Buffer {b} does not exist");
            return b;
        }

        /// <summary>Reads a program file; with no interpreter its programs are not parsed.</summary>
        public void LoadBuffersFromFile(string filename)
        {
            Check();
            if (!File.Exists(filename)) throw new ACSException($"File not found: {filename}");
            File.ReadAllText(filename);
        }

        #endregion

        #region IO

        public int GetInput(int port, int bit) => Bit(Word("IN", port), bit);
        public int GetInputPort(int port) => Word("IN", port);
        public int GetOutput(int port, int bit) => Bit(Word("OUT", port), bit);
        public int GetOutputPort(int port) => Word("OUT", port);
        public void SetOutput(int port, int bit, int value) => SetBit("OUT", port, bit, value);
        public void SetOutputPort(int port, int value) => SetElement("OUT", port, value);

        public int GetExtInput(int port, int bit) => Bit(Word("EXTIN", port), bit);
        public int GetExtInputPort(int port) => Word("EXTIN", port);
        public int GetExtOutput(int port, int bit) => Bit(Word("EXTOUT", port), bit);
        public int GetExtOutputPort(int port) => Word("EXTOUT", port);
        public void SetExtOutput(int port, int bit, int value) => SetBit("EXTOUT", port, bit, value);
        public void SetExtOutputPort(int port, int value) => SetElement("EXTOUT", port, value);

        public double GetAnalogInputNT(int port) => Element("AIN", port);
        public double GetAnalogOutputNT(int port) => Element("AOUT", port);
        public void SetAnalogOutputNT(int port, double value) => SetElement("AOUT", port, value);

        /// <summary>Writes the output bit and returns the wait block that GetResult takes.</summary>
        public ACSC_WAITBLOCK SetOutputAsync(int port, int bit, int value)
        {
            SetOutput(port, bit, value);
            var block = new ACSC_WAITBLOCK { Event = (IntPtr)(++_lastWaitBlock), Ret = 0 };
            lock (_waitBlocks) _waitBlocks.Add(block.Event);
            return block;
        }

        /// <summary>Takes a wait block of this controller once and answers its return code.</summary>
        public object GetResult(ACSC_WAITBLOCK waitBlock, int timeout)
        {
            // The timeout is ignored and the stored Ret comes back at once, since SetOutputAsync
            // already wrote the bit; the library waits up to the timeout for the operation to
            // finish.
            Check();
            lock (_waitBlocks)
                if (!_waitBlocks.Remove(waitBlock.Event)) throw new ACSException("Unknown wait block");
            return waitBlock.Ret;
        }

        private int Word(string name, int port) => (int)Element(name, port);

        private static int Bit(int word, int bit)
        {
            if (bit < 0 || bit > 31) throw new ACSException($"Bit {bit} is out of range");
            return (word >> bit) & 1;
        }

        private void SetBit(string name, int port, int bit, int value)
        {
            int word = Word(name, port);
            Bit(word, bit);
            SetElement(name, port, value != 0 ? word | (1 << bit) : word & ~(1 << bit));
        }

        #endregion
    }
}
