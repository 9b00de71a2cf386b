// Stand-in for National Instruments DAQmx: only the members the project calls. The driver and a
// board are there only when a caller attaches a Device (DaqSystem.Attach); the caller plays the
// board by supplying analog samples per channel and digital port values, which running tasks read
// in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace NationalInstruments
{
    public class AnalogWaveformSample<T>
    {
        public AnalogWaveformSample(T value) { Value = value; }
        public T Value { get; }
    }

    public class AnalogWaveform<T>
    {
        public AnalogWaveform(T[] samples) { Samples = samples.Select(v => new AnalogWaveformSample<T>(v)).ToArray(); }
        public AnalogWaveformSample<T>[] Samples { get; }
    }
}

namespace NationalInstruments.DAQmx
{
    public enum PhysicalChannelTypes { AI, DI }
    public enum PhysicalChannelAccess { External }
    public enum AITerminalConfiguration { Rse }
    public enum AIVoltageUnits { Volts }
    public enum SampleClockActiveEdge { Rising }
    public enum SampleQuantityMode { ContinuousSamples }
    public enum TaskAction { Verify, Commit, Stop, Abort }
    public enum ChannelLineGrouping { OneChannelForEachLine }
    public enum DigitalEdgeStartTriggerEdge { Rising }

    public class DaqException : Exception
    {
        public DaqException(string message) : base(message) { }
    }

    public class DaqSystem
    {
        private static readonly List<Device> _devices = new List<Device>();

        public static DaqSystem Local { get; } = new DaqSystem();

        public static void Attach(Device device) { lock (_devices) _devices.Add(device); }
        public static void Detach(Device device) { lock (_devices) _devices.Remove(device); }

        internal static Device Find(string name)
        {
            lock (_devices) return _devices.FirstOrDefault(d => d.Name == name);
        }

        public string[] Devices
        {
            get { lock (_devices) return _devices.Select(d => d.Name).ToArray(); }
        }

        /// <summary>Throws as the driver does when it is not installed: no board attached.</summary>
        public string[] GetPhysicalChannels(PhysicalChannelTypes type, PhysicalChannelAccess access)
        {
            Device[] devices;
            lock (_devices) devices = _devices.ToArray();
            if (devices.Length == 0) throw new DaqException("NI-DAQmx driver not found");
            return devices.SelectMany(d => d.GetPhysicalChannels(type, access)).ToArray();
        }

        public Device LoadDevice(string name)
        {
            return Find(name) ?? throw new DaqException("Device " + name + " not found");
        }
    }

    /// <summary>
    /// A board with channels name/ai0.. and lines name/port0/line0..; the caller supplies what they
    /// acquire.
    /// </summary>
    public class Device
    {
        private readonly Dictionary<string, Queue<double>> _analog = new Dictionary<string, Queue<double>>();
        private readonly Queue<uint> _digital = new Queue<uint>();
        private readonly string[] _lines;

        public Device(string name, int analogInputs, int digitalLines)
        {
            Name = name;
            for (int i = 0; i < analogInputs; i++) _analog[name + "/ai" + i] = new Queue<double>();
            _lines = Enumerable.Range(0, digitalLines).Select(i => name + "/port0/line" + i).ToArray();
        }

        public string Name { get; }

        /// <summary>What the code's read callbacks threw; the reading thread dies with each, as with the driver.</summary>
        public List<Exception> CallbackExceptions { get; } = new List<Exception>();

        public string[] GetPhysicalChannels(PhysicalChannelTypes type, PhysicalChannelAccess access)
        {
            return type == PhysicalChannelTypes.AI ? _analog.Keys.ToArray() : (string[])_lines.Clone();
        }

        public void SelfTest()
        {
            if (DaqSystem.Find(Name) != this) throw new DaqException("Device " + Name + " not present");
        }

        /// <summary>
        /// The body is empty, so attached devices keep their queued samples and running tasks go
        /// on. On NI-DAQmx, Device.Reset returns the board to its initialized state and aborts its
        /// tasks.
        /// </summary>
        public void Reset()
        {
        }

        public void SupplyAnalog(string channel, params double[] samples)
        {
            lock (this)
            {
                foreach (var s in samples) _analog[channel].Enqueue(s);
                Monitor.PulseAll(this);
            }
        }

        public void SupplyDigital(params uint[] portValues)
        {
            lock (this)
            {
                foreach (var v in portValues) _digital.Enqueue(v);
                Monitor.PulseAll(this);
            }
        }

        internal bool HasChannel(string channel) => _analog.ContainsKey(channel) || _lines.Contains(channel);

        /// <summary>Takes count samples of each channel once all have them, while the task runs.</summary>
        internal double[][] TakeAnalog(string[] channels, int count, Task task)
        {
            lock (this)
            {
                while (task.Running && channels.Any(c => _analog[c].Count < count)) Monitor.Wait(this, 100);
                if (!task.Running) return null;
                return channels.Select(c => Enumerable.Range(0, count).Select(i => _analog[c].Dequeue()).ToArray()).ToArray();
            }
        }

        internal uint[] TakeDigital(int count, Task task)
        {
            lock (this)
            {
                while (task.Running && _digital.Count < count) Monitor.Wait(this, 100);
                if (!task.Running) return null;
                return Enumerable.Range(0, count).Select(i => _digital.Dequeue()).ToArray();
            }
        }

        internal void Wake()
        {
            lock (this) Monitor.PulseAll(this);
        }
    }

    public class Task : IDisposable
    {
        internal readonly List<string> Channels = new List<string>();

        public Task(string name)
        {
            AIChannels = new AIChannelCollection(this);
            DIChannels = new DIChannelCollection(this);
            Stream = new DaqStream(this);
        }

        public AIChannelCollection AIChannels { get; }
        public DIChannelCollection DIChannels { get; }
        public Timing Timing { get; } = new Timing();
        public Triggers Triggers { get; } = new Triggers();
        public DaqStream Stream { get; }
        internal bool Running { get; private set; }
        internal bool Disposed { get; private set; }

        internal Device Device
        {
            get
            {
                var name = Channels.Count > 0 ? Channels[0].Split('/')[0] : null;
                var device = name == null ? null : DaqSystem.Find(name);
                if (device == null || Channels.Any(c => !device.HasChannel(c))) throw new DaqException("Invalid physical channel");
                return device;
            }
        }

        public void Control(TaskAction action)
        {
            if (Disposed) throw new ObjectDisposedException("Task");
            if (action == TaskAction.Stop || action == TaskAction.Abort) Stop();
            else { var d = Device; }
        }

        public void Start()
        {
            if (Disposed) throw new ObjectDisposedException("Task");
            var d = Device;
            Running = true;
        }

        public void Stop()
        {
            if (Disposed) throw new ObjectDisposedException("Task");
            Running = false;
            DaqSystem.Find(Channels.Count > 0 ? Channels[0].Split('/')[0] : "")?.Wake();
        }

        /// <summary>
        /// This returns at once. On NI-DAQmx, WaitUntilDone blocks until the task finishes
        /// acquiring.
        /// </summary>
        public void WaitUntilDone()
        {
        }

        public void Dispose()
        {
            if (!Disposed) Stop();
            Disposed = true;
        }
    }

    public class AIChannelCollection
    {
        private readonly Task _task;
        internal AIChannelCollection(Task task) { _task = task; }

        public void CreateVoltageChannel(string physicalChannelName, string nameToAssignChannel, AITerminalConfiguration terminalConfiguration, double minimumValue, double maximumValue, AIVoltageUnits units)
        {
            // The name is only split on commas, and the terminal configuration, the limits and the
            // units are ignored. NI-DAQmx also accepts ranges such as ai0:3 and checks the limits
            // against the board.
            _task.Channels.AddRange(physicalChannelName.Split(',').Select(c => c.Trim()));
        }
    }

    public class DIChannelCollection
    {
        private readonly Task _task;
        internal DIChannelCollection(Task task) { _task = task; }

        public void CreateChannel(string lines, string nameToAssignChannel, ChannelLineGrouping grouping)
        {
            _task.Channels.AddRange(lines.Split(',').Select(c => c.Trim()));
        }
    }

    public class Timing
    {
        /// <summary>
        /// Every argument is ignored, so samples come only as fast as the caller supplies them. On
        /// NI-DAQmx this call sets the clock source, the rate, the edge, the sample mode and the
        /// buffer size.
        /// </summary>
        public void ConfigureSampleClock(string signalSource, double rate, SampleClockActiveEdge activeEdge, SampleQuantityMode sampleMode, int samplesPerChannel)
        {

        }

    }

    public class Triggers
    {
        public StartTrigger StartTrigger { get; } = new StartTrigger();
    }

    public class StartTrigger
    {
        /// <summary>
        /// Nothing is configured here, so Start lets reads begin at once. On NI-DAQmx the task
        /// would wait for the edge on the source before acquiring.
        /// </summary>
        public void ConfigureDigitalEdgeTrigger(string source, DigitalEdgeStartTriggerEdge edge)
        {
        }
    }

    public class DaqStream
    {
        internal readonly Task Task;
        internal DaqStream(Task task) { Task = task; }
    }

    internal class ReadResult<T> : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        internal T Data;

        public object AsyncState { get; set; }
        public WaitHandle AsyncWaitHandle => _done;
        public bool CompletedSynchronously => false;
        public bool IsCompleted => _done.WaitOne(0);

        internal static IAsyncResult Run(Device device, Func<T> read, AsyncCallback callback, object state)
        {
            var r = new ReadResult<T> { AsyncState = state };
            new Thread(() =>
            {
                try { r.Data = read(); } catch (Exception) { }
                r._done.Set();
                try { callback?.Invoke(r); }
                catch (Exception e) { lock (device.CallbackExceptions) device.CallbackExceptions.Add(e); throw; }
            }) { IsBackground = true }.Start();
            return r;
        }

        internal static T End(IAsyncResult ar)
        {
            var r = (ReadResult<T>)ar;
            r._done.WaitOne();
            if (r.Data == null) throw new DaqException("The task stopped before the samples were read");
            return r.Data;
        }
    }

    public class AnalogMultiChannelReader
    {
        private readonly DaqStream _stream;
        public AnalogMultiChannelReader(DaqStream stream) { _stream = stream; }
        /// <summary>
        /// The flag is stored and never read, so callbacks run on the new background thread that
        /// ReadResult.Run starts. On NI-DAQmx, setting it makes callbacks run on the
        /// synchronization context of the thread that created the reader.
        /// </summary>
        public bool SynchronizeCallbacks { get; set; }

        public IAsyncResult BeginReadWaveform(int samplesPerChannel, AsyncCallback callback, object state)
        {
            var task = _stream.Task;
            var channels = task.Channels.ToArray();
            var device = task.Device;
            return ReadResult<AnalogWaveform<double>[]>.Run(device, () =>
                device.TakeAnalog(channels, samplesPerChannel, task)?.Select(s => new AnalogWaveform<double>(s)).ToArray(), callback, state);
        }

        public IAsyncResult BeginMemoryOptimizedReadWaveform(int samplesPerChannel, AsyncCallback callback, object state, AnalogWaveform<double>[] data)
        {
            // The data array is ignored and new waveform arrays are returned. On NI-DAQmx the
            // samples are read into the array the caller passed in.
            return BeginReadWaveform(samplesPerChannel, callback, state);
        }

        public AnalogWaveform<double>[] EndReadWaveform(IAsyncResult asyncResult)
        {
            return ReadResult<AnalogWaveform<double>[]>.End(asyncResult);
        }
    }

    public class DigitalSingleChannelReader
    {
        private readonly DaqStream _stream;
        public DigitalSingleChannelReader(DaqStream stream) { _stream = stream; }
        public bool SynchronizeCallbacks { get; set; }

        public IAsyncResult BeginReadMultiSamplePortUInt32(int samplesPerChannel, AsyncCallback callback, object state)
        {
            var task = _stream.Task;
            var device = task.Device;
            return ReadResult<uint[]>.Run(device, () => device.TakeDigital(samplesPerChannel, task), callback, state);
        }

        public uint[] EndReadMultiSamplePortUInt32(IAsyncResult asyncResult)
        {
            return ReadResult<uint[]>.End(asyncResult);
        }
    }
}
