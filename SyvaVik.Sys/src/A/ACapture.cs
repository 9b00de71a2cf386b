/*
 * Runs a DAQmx analog acquisition, optionally paired with a digital line used as a trigger, and
 * turns the hardware reads into DataAvailable events. Configure copies the settings and calls
 * GetReady, which builds, verifies and commits the hardware tasks. StartFromSensorADC then starts
 * the tasks, begins asynchronous reads and launches a background exporter. The read callbacks run
 * on driver threads: they detect start and stop edges, apply the trigger delay, push packets into
 * two queues of a shared circular buffer and release a semaphore, and the exporter waits on that
 * semaphore to pair or forward packets by trigger mode. StopFromSensorADC aborts the tasks and
 * pauses queueing, and Dispose stops the exporter before freeing the tasks.
 */
using NationalInstruments;
using NationalInstruments.DAQmx;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using SyvaVik.Sys.A.Interfaces;
using SyvaVik.Common.Exceptions;
using SyvaVik.Common.Interfaces;
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Helpers;
using System.Collections.Concurrent;
using Task = NationalInstruments.DAQmx.Task;

namespace SyvaVik.Sys.A
{
    /// <summary>
    /// Owns one device's analog capture. Trigger flags, delay countdowns, the pause flag and the
    /// buffer are shared, without locks, between the caller's thread, two driver callback threads
    /// and the exporter task.
    /// </summary>
    public class ACapture : IACapture, IDisposable
    {
        #region "Members"
        // Device
        private readonly ADevice _device;

        #region "Warning Event versions"
        // Data available event
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        #endregion
        /// <summary>
        /// Backing value for IsDisposing. It is read and written only under _isDisposingLocker.
        /// </summary>
        private bool _isDisposing;
        // Configuration
        private readonly ICaptureConfiguration _captureConfiguration;
        /// <summary>
        /// Rate in hertz, passed to ConfigureSampleClock. It also sets the packet size and the
        /// delay in samples, so it must be set before GetReady runs.
        /// </summary>
        private ushort _samplingRate;
        // Dispose flag
        private bool _disposed;
        // Analog channels
        private readonly bool[] _enabledSensors;
        // Internal trigger transition OFF->ON requested
        private bool _internalTriggerOnReq;
        // Internal trigger transition ON->OFF requested
        private bool _internalTriggerOffReq;
        // Samples per channel per scan
        private int _samplesPerChannel;
        // Device paused
        private volatile bool _paused;
        // Start and Stop trigger variables
        private bool _startTriggerDetected;
        /// <summary>
        /// Set by the first start edge and never cleared afterwards. The digital callback uses it
        /// so that a falling edge before any rising edge is not reported as a stop.
        /// </summary>
        private bool _firstStartTriggerDetected;
        private bool _stopTriggerDetected;
        /// <summary>
        /// Position of the start inside its packet, sent out with the flags. With a delay it can
        /// point into a later packet; see the countdown fields.
        /// </summary>
        private int _startTriggerScan;
        private int _stopTriggerScan;
        
        /// <summary>
        /// Queue 0 holds analog sample packets and queue 1 holds digital trigger packets. Each is
        /// filled by its own callback and drained only by DataExportAsync.
        /// </summary>
        private CircularBuffer<DataAvailableEventArgs> dataBuffer;      

        /// <summary>
        /// Background loop started by StartTaskDataExport. Only StopTaskDataExport cancels it,
        /// waits for it and clears it.
        /// </summary>
        private System.Threading.Tasks.Task _exportTask;
        private CancellationTokenSource exportThreadCancellationToken;

        /// <summary>
        /// Created again on each start over the current _readingTask stream. The analog callback
        /// uses it to end one read and begin the next.
        /// </summary>
        private AnalogMultiChannelReader analogInReader;
        private DigitalSingleChannelReader digitalTriggerReader;

        // Analog In DAQmx task and reader
        private Task _readingTask;
        /// <summary>
        /// After GetReady in digital mode this is the same object as _tempDigitalTask.
        /// </summary>
        private Task _digitalTriggerTask;        
        /// <summary>
        /// New analog task built by GetReady and then assigned to _readingTask. Because both fields
        /// point to one object, disposing this field disposes the previous reading task.
        /// </summary>
        private Task _tempAnalogTask;
        private Task _tempDigitalTask;        
        // Async callbacks
        private AsyncCallback analogCallback;
        private AsyncCallback digitalCallback;
        // Variable necessary to config the signal capture
        private AnalogTriggerMode _triggerMode;
        private DataAvailableEventArgs _temp;
        /// <summary>
        /// When set, a pending analog callback returns at once without ending its read or starting
        /// another, so the read chain stops. GetReady, StopFromSensorADC and Dispose set it;
        /// StartFromSensorADC clears it.
        /// </summary>
        private volatile bool _readingTaskTempDisposed;
        private volatile bool _digitalTaskTempDisposed;
        /// <summary>
        /// Set by GetReady when no analog channel is enabled. StartFromSensorADC then only changes
        /// the device state and starts no hardware.
        /// </summary>
        private bool _noChannelEnabled;
        //Variables for external trigger on PSTR segments on upper-esternum
        private int _triggerDelay_time;
        /// <summary>
        /// Trigger delay converted to samples in Configure. It is added to the edge position, so a
        /// start can land in a later packet.
        /// </summary>
        private int _triggerDelay_samples;
        /// <summary>
        /// Number of digital packets still to arrive before a delayed start is reported. It is
        /// decremented at the top of each digital callback.
        /// </summary>
        private int _digitalPackagesTriggerCountdown;
        /// <summary>
        /// Scan index in the packet where a delayed digital start falls once the countdown reaches
        /// zero.
        /// </summary>
        private int _remainingDigitalSamples;
        //Variables for analog trigger on PSTR segments on upper-esternum
        private int _analogPackagesTriggerCountdown;
        private int _remainingAnalogSamples;

        /// <summary>
        /// Marks a delayed start that is waiting for its countdown. The flag stops the same start
        /// being reported again after the countdown stays at zero.
        /// </summary>
        private bool _pendingAnalogTrigger;
        private bool _pendingDigitalTrigger;

        /// <summary>
        /// Starts at zero. Each queued packet (and each digital callback, even while paused)
        /// releases one count, and the exporter takes one count per loop.
        /// </summary>
        private readonly SemaphoreSlim _dataAvailable;
        /// <summary>
        /// Used only by the IsDisposing property.
        /// </summary>
        private readonly object _isDisposingLocker;
        #endregion


        #region "Constructor & Setup"
        /// <summary>
        /// Sets every flag and counter to idle, loads the default configuration and resets the
        /// hardware. It also creates the two-queue buffer and placeholder tasks, so GetReady can
        /// call Stop on them before any real task exists.
        /// </summary>
        public ACapture(ADevice device)
        {
            // Storing arguments
            _paused = false;
            _startTriggerDetected = false;
            _firstStartTriggerDetected = false;
            _stopTriggerDetected = false;
            _startTriggerScan = 0;
            _stopTriggerScan = 0;
            _temp = null;
            _noChannelEnabled = false;
            _digitalPackagesTriggerCountdown = 0;
            _remainingDigitalSamples = 0;
            _analogPackagesTriggerCountdown = 0;
            _remainingAnalogSamples = 0;
            _pendingAnalogTrigger = false;
            _pendingDigitalTrigger = false;
            // An initial count of zero makes the exporter block until the first packet is
            // released.
            _dataAvailable = new SemaphoreSlim(0);
            _isDisposingLocker = new object();

            _disposed = false;
            // Goes through the locked property, so _isDisposingLocker must already exist; it is
            // created just above.
            IsDisposing = false;
            _device = device;
            _internalTriggerOnReq = false;
            _internalTriggerOffReq = false;
            // Data structures initialization
            _captureConfiguration = new CaptureConfiguration();
            //Deafult configuration
            SetDefaultConfiguration();
            // Initialize global device variables
            _device.device?.Reset();

            // Queue indices 0 and 1 are the only ones used: analog packets go to 0 and digital
            // trigger packets go to 1.
            dataBuffer = new CircularBuffer<DataAvailableEventArgs>(2, 100);
            // These are unconfigured placeholders. GetReady replaces them with configured tasks.
            _readingTask = new Task("AnalogReaderTask");
            _digitalTriggerTask = new Task("DigitalTriggerTask");
        }
        #endregion


        #region "Setup Methods"
        /// <summary>
        /// Rebuilds the hardware tasks from _captureConfiguration and _samplingRate. Configure
        /// calls it after copying new settings. The order is: stop the current tasks, block stale
        /// callbacks, free the previous tasks, then create, verify and commit new ones. The trigger
        /// mode is captured here, so the callbacks and the exporter act on the mode of the last
        /// setup. Driver errors come out as DaqDeviceException.
        /// </summary>
        internal void GetReady()
        {
            // Resetting the device clears any hardware state left by earlier tasks before new
            // channels are created.
            _device.device?.Reset();

            // For the circular analog in buffer
            _triggerMode = _captureConfiguration.Analog_TriggerMode;

            // DAQmx analog in task creation and setup
            
            try
            {
                // If stopping throws, a fresh unconfigured task is put in its place, so the code
                // below always has an object to work with.
                _readingTask.Stop();
            }
            catch
            {
                _readingTask = new Task("AnalogReaderTask");
            }

            try
            {
                _digitalTriggerTask.Stop();
            }
            catch
            {
                _digitalTriggerTask = new Task("DigitalTriggerTask");
            }

            // Set before the old tasks are freed, so reads still completing on driver threads
            // return without touching disposed readers. StartFromSensorADC clears these flags.
            _readingTaskTempDisposed = true;
            _digitalTaskTempDisposed = true;

            // After an earlier complete setup, the temp fields hold the same objects as
            // _readingTask and _digitalTriggerTask, so this frees the previous hardware tasks.
            // DisposeTask also nulls the fields.
            DisposeTask(ref _tempAnalogTask);
            DisposeTask(ref _tempDigitalTask);
            

            try
            {
                // The analog task is built in a separate field and assigned to _readingTask only
                // after it verifies.
                _tempAnalogTask = new Task("Analog Task");

                // The range is symmetric around zero: the configured full scale becomes [-x, +x]
                // and is used as the channel minimum and maximum below.
                _device.deviceInfo.VoltageRange = new double[]
                {
                    -VoltageFullScaleHelper.ConvertEnumToDouble(_captureConfiguration.Analog_VoltageFullScale),
                    VoltageFullScaleHelper.ConvertEnumToDouble(_captureConfiguration.Analog_VoltageFullScale)
                };

                //Channels enable configuration
                
                string enabledChannels = string.Join(",", _device.deviceInfo.DeviceAnalogChannels.Where((channel, index) => _captureConfiguration.EnabledAnalogChannel[index]));
                // The channel list built above keeps device order, so enabled channel k becomes
                // waveform k in the analog callback.
                string deviceDigitalChannels = string.Join(",", _device.deviceInfo.DeviceDigitalChannels);


                // An empty list means no channel is enabled. In that case the method returns
                // before any new task is assigned, leaving the tasks as they were stopped above.
                if (enabledChannels == "" || enabledChannels == null)
                {
                    _noChannelEnabled = true;
                    return;
                }
                else _noChannelEnabled = false;

                if (enabledChannels.Length > 0)
                {
                    // The packet size is a tenth of the rate. For example, 1000 Hz gives 100
                    // samples per channel per read, one packet every 100 ms. Integer division
                    // drops any remainder.
                    _samplesPerChannel = _samplingRate / 10; // Buffer size config (100 ms divided the max sampling rate)

                    // Creates one referenced single-ended voltage channel per enabled input, all
                    // sharing the voltage range set above.
                    _tempAnalogTask.AIChannels.CreateVoltageChannel(enabledChannels, "",
                            AITerminalConfiguration.Rse, Convert.ToDouble(_device.deviceInfo.VoltageRange[0]),
                            Convert.ToDouble(_device.deviceInfo.VoltageRange[1]), AIVoltageUnits.Volts);

                    //-- set sampling rate
                    _tempAnalogTask.Timing.ConfigureSampleClock(
                        "",
                        (double)_samplingRate,
                        SampleClockActiveEdge.Rising,
                        SampleQuantityMode.ContinuousSamples,
                        _samplesPerChannel);

                    // Verify checks the timing and channel settings against the hardware before
                    // the task is handed over.
                    _tempAnalogTask.Control(TaskAction.Verify);

                    try
                    {
                        // From here on, _readingTask and _tempAnalogTask refer to the same task.
                        _readingTask = _tempAnalogTask;
                    }
                    catch
                    {
                        _readingTask = new Task("AnalogReaderTask");
                        _readingTask = _tempAnalogTask;
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureADeviceTasks);
                    }

                    //-----Configure trigger in device-----
                    if (_triggerMode == AnalogTriggerMode.DigitalTrigger)
                    {
                        // The digital task is built only in digital trigger mode. In the other
                        // modes _digitalTriggerTask stays as stopped above.
                        _tempDigitalTask = new Task("Digital Task");

                        // Only the first device digital line is read, as one channel for that
                        // line.
                        _tempDigitalTask.DIChannels.CreateChannel(_device.deviceInfo.DeviceDigitalChannels[0], "", ChannelLineGrouping.OneChannelForEachLine);

                        try
                        {
                            // The digital task uses the analog task's sample clock and starts on
                            // the analog start trigger. Digital sample n is therefore taken with
                            // analog sample n, and both callbacks produce packets of the same size
                            // in step, which the exporter relies on when pairing.
                            _tempDigitalTask.Timing.ConfigureSampleClock("/" + _device.deviceInfo.DeviceID + "/ai/SampleClock",
                            (double)_samplingRate, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples, _samplesPerChannel);

                            // set external trigger
                            _tempDigitalTask.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(
                            "/" + _device.deviceInfo.DeviceID + "/ai/StartTrigger",
                            DigitalEdgeStartTriggerEdge.Rising);

                            // A failure anywhere in the timing or trigger setup is reported as
                            // ConfiguringCapture.
                            _tempDigitalTask.Control(TaskAction.Verify);
                        }
                        catch
                        {
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToFindAndInitializeADevice, DeviceError.ConfiguringCapture);
                        }

                        try
                        {
                            // Commit programs the task onto the hardware ahead of Start, and the
                            // following Verify checks the committed state.
                            _digitalTriggerTask = _tempDigitalTask;
                            _digitalTriggerTask.Control(TaskAction.Commit);

                            _digitalTriggerTask.Control(TaskAction.Verify);
                        }
                        catch
                        {
                            try
                            {
                                _digitalTriggerTask.Dispose();
                                _digitalTriggerTask = new Task("DigitalTriggerTask");
                                _digitalTriggerTask = _tempDigitalTask;
                            }
                            catch {
                                throw new DaqDeviceException(DaqDeviceExceptionType.unableToFindAndInitializeADevice);
                            }
                        }
                    }

                    // The analog task is committed last, after the digital task that follows its
                    // clock and start trigger has been set up.
                    _readingTask.Control(TaskAction.Commit);

                    _readingTask.Control(TaskAction.Verify);
                }
            }           
            catch (DaqException)
            {                
                // Leaving both flags set keeps callbacks from half-built tasks from running their
                // bodies.
                _readingTaskTempDisposed = true;
                _digitalTaskTempDisposed = true;

                throw new DaqDeviceException(DaqDeviceExceptionType.unableToConfigureADeviceTasks, DeviceError.ConfiguringCapture);
            }
        }

        /// <summary>
        /// Stops the task, waits for it, stops it again and disposes it, then nulls the caller's
        /// field through ref so that later null-conditional calls skip it. If any step throws, the
        /// task is still disposed and nulled. A null task is left as is.
        /// </summary>
        private void DisposeTask(ref Task task)
        {
            try
            {
                if (task != null)
                {
                    task.Control(TaskAction.Stop);
                    task.WaitUntilDone();
                    task.Stop();
                    task.Dispose();
                    task = null;
                }
            }
            catch
            {
                task.Dispose();
                task = null;
            }
        }

        #endregion


        #region "Operative Methods"
        /// <summary>
        /// Starts the committed tasks and the exporter, then moves the device to Capturing. The
        /// digital task is started and armed first, then the analog task, then the exporter,
        /// because the digital task waits for the analog start trigger. The event period argument
        /// is not read here.
        /// </summary>
        public void StartFromSensorADC(DataAvailableEventPeriod dataAvailableEventPeriod)
        {
            //Check if the action is possible
            if (_noChannelEnabled)
            {                
                // With no enabled channel, the state still moves to Capturing, but no task, read
                // or exporter is started.
                _device.State = DeviceState.Capturing;
                return;
            }

            try
            {
                // The device state decides whether starting is allowed.
                if (_device.IsActionAllowed(DeviceAction.StartCapturing))
                {
                    try
                    {
                        // Clearing these lets the callbacks of the new read chain run their
                        // bodies, and resumes queueing after an earlier stop.
                        _paused = false;
                        _readingTaskTempDisposed = false;
                        _digitalTaskTempDisposed = false;

                        //Variables
                        _internalTriggerOnReq = false;
                        _internalTriggerOffReq = false;

                        // The digital reader runs only in digital trigger mode. It must be started
                        // and armed before the analog task starts, because its start trigger is
                        // the analog start trigger.
                        if (_digitalTriggerTask != null && _triggerMode == AnalogTriggerMode.DigitalTrigger)
                        {
                            //Digital Reader
                            digitalTriggerReader = new DigitalSingleChannelReader(_digitalTriggerTask.Stream) { SynchronizeCallbacks = false };
                            //Callback function
                            digitalCallback = new AsyncCallback(DigitalInCallback);

                            //--Start digital task
                            _digitalTriggerTask.Start();
                            // The first read is issued here, and each callback issues the next
                            // one, so reading continues until a callback returns early or throws.
                            digitalTriggerReader.BeginReadMultiSamplePortUInt32(_samplesPerChannel, digitalCallback, _digitalTriggerTask);
                        }
                            
                        if (_readingTask != null)
                        {
                            //Analog Reader
                            analogInReader = new AnalogMultiChannelReader(_readingTask.Stream) { SynchronizeCallbacks = false };
                            //Callback function
                            analogCallback = new AsyncCallback(AnalogInCallback);

                            //--Start analog task
                            _readingTask.Start();
                            // Passing the task as the async state is not needed for the callback,
                            // which reads analogInReader directly.
                            analogInReader.BeginReadWaveform(_samplesPerChannel, analogCallback, _readingTask);
                        }
                        else
                        {
                            throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing);
                        }

                        // The exporter is restarted after the reads are issued. It stops any
                        // earlier exporter first.
                        StartTaskDataExport();

                    }
                    catch (Exception)
                    {
                        throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing);
                    }

                    // Reached only after both starts and the exporter succeeded.
                    _device.State = DeviceState.Capturing;
                }
                else
                { 
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
                }
            }
            catch
            {
                // This outer catch replaces any exception from the block, including the
                // disallowed-action one thrown just above, with a plain unableToStartCapturing.
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStartCapturing);
            }
        }

        /// <summary>
        /// Handles one completed digital packet. It looks for rising and falling edges of the
        /// trigger line, turns a rising edge plus the delay into a start position (possibly in a
        /// later packet), queues the flags in queue 1 and starts the next read. The digital task
        /// shares the analog clock, so the scan indices found here refer to the matching analog
        /// packet.
        /// </summary>
        private void DigitalInCallback(IAsyncResult ar)
        {
            // Returning here ends the read without a follow-up read, which stops the digital read
            // chain.
            if (_digitalTaskTempDisposed) return;

            try
            {
                // The start and stop flags describe only this packet. _firstStartTriggerDetected
                // and the pending delayed start carry over to later packets.
                _startTriggerDetected = false;
                _stopTriggerDetected = false;

                //Get digital listened data
                UInt32[] digitalData = digitalTriggerReader.EndReadMultiSamplePortUInt32(ar);

                // Each packet moves a pending delayed start one packet closer. This happens before
                // the scan, so a countdown set in this packet cannot also expire in this packet.
                if (_digitalPackagesTriggerCountdown > 0)
                {
                    _digitalPackagesTriggerCountdown--;
                }

                // Starts at 1 because each sample is compared with the one before it. A change
                // between the last sample of one packet and the first sample of the next is not
                // compared.
                for (int scan = 1; scan < _samplesPerChannel; scan++)
                    {
                        //Start trigger detection
                        if (digitalData[scan - 1] == (UInt32)0 && digitalData[scan] > (UInt32)0 && !_startTriggerDetected) //Analog channel 0 -> Digital channel 12 
                        {
                            // Any line value above zero counts as high. The first start edge
                            // enables stop detection for the rest of the capture.
                            _firstStartTriggerDetected = true;

                            // Example: with 100 samples per packet and a delay of 150 samples, an
                            // edge at scan 30 gives 180 > 100, so countdown 1 and remainder 80.
                            // The next packet decrements the countdown to 0, and the check after
                            // its loop reports a start at scan 80. An edge at scan 60 gives 210,
                            // so countdown 2 and remainder 10.
                            if (scan + _triggerDelay_samples > _samplesPerChannel)
                            {
                                _digitalPackagesTriggerCountdown = (scan + _triggerDelay_samples) / _samplesPerChannel;
                                _remainingDigitalSamples = (scan + _triggerDelay_samples) % _samplesPerChannel;

                                _pendingDigitalTrigger = true;

                            }
                            else
                            {
                                // The delay fits inside this packet, so the start is reported
                                // here. The !_startTriggerDetected test lets only the first start
                                // edge of a packet count.
                                _startTriggerDetected = true;
                                _startTriggerScan = scan + _triggerDelay_samples;
                            }


                            _stopTriggerDetected = false;
                        }
                        //Stop trigger detection
                        if (digitalData[scan-1] > (UInt32)0 && digitalData[scan] == (UInt32)0 && _firstStartTriggerDetected && !_stopTriggerDetected) //Analog channel 0 -> Digital channel 12 
                        {
                            // No delay is applied to the stop position. A stop clears this
                            // packet's start, so a packet holding both reports only the stop.
                            _stopTriggerDetected = true;
                            _stopTriggerScan = scan;
                            _startTriggerDetected = false;
                        }
                    }

                    // Fires on the packet where the countdown has reached zero, reporting the
                    // remainder as the start scan. Clearing the pending flag keeps later packets
                    // from repeating it.
                    if (_digitalPackagesTriggerCountdown == 0 && _pendingDigitalTrigger)
                    {
                        _startTriggerDetected = true;
                        _startTriggerScan = _remainingDigitalSamples;
                        _pendingDigitalTrigger = false;
                    }

                // While paused, no digital packet is queued, but the semaphore is still released
                // below, which gives the exporter extra empty passes.
                if(!_paused) dataBuffer.Enqueue(1, new DataAvailableEventArgs()
                {
                    StartAnalogTriggerDetected = _startTriggerDetected,
                    StartAnalogTriggerScan = _startTriggerScan,
                    StopAnalogTriggerDetected = _stopTriggerDetected,
                    StopAnalogTriggerScan = _stopTriggerScan,
                });

                // avisa al worker
                _dataAvailable.Release();

                // Re-arms the read so the next packet arrives through this same callback.
                digitalTriggerReader.BeginReadMultiSamplePortUInt32(_samplesPerChannel, digitalCallback, _digitalTriggerTask);
            }
            catch
            {
                // Setting the flag makes later digital callbacks return at once. The exception is
                // raised on the driver's callback thread.
                _digitalTaskTempDisposed = true;
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCptureADeviceDigitalData);
            }
        }

        /// <summary>
        /// Handles one completed analog packet. It copies each enabled channel into a 32-row array,
        /// runs the threshold trigger on channel 0 in analog trigger mode, queues the packet in
        /// queue 0 with flags chosen by the trigger mode, signals the exporter and issues the next
        /// read.
        /// </summary>
        private void AnalogInCallback(IAsyncResult ar)
        {
            // As in the digital callback, returning here ends this read chain.
            if (_readingTaskTempDisposed) return;

            try
            {
                // In the digital mode these flags are the digital callback's, which runs at the
                // same time, so they are left to it.
                if (_triggerMode != AnalogTriggerMode.DigitalTrigger)
                {
                    _startTriggerDetected = false;
                    _stopTriggerDetected = false;
                }

                // i walks the waveform array, which holds only the enabled channels. j walks the
                // device channel index.
                int i = 0;
                // EnabledAnalogChannel is indexed with this device count, so it must have at least
                // this many entries.
                var numChannels = _device.deviceInfo.DeviceAnalogChannels.Length;

                if (_readingTask != null)
                {
                    // Copy the acquired samples from the HW buffer to the circular buffer
                    float[,] analogData = new float[32, _samplesPerChannel];
                    // Both arrays have 32 rows whatever the channel count. Rows for disabled or
                    // absent channels stay zero, and their state stays 0.
                    short[] states = new short[32];
                    // Ending the read returns one waveform per channel in the task, in the order
                    // of the channel list built in GetReady.
                    AnalogWaveform<double>[] wfm = analogInReader.EndReadWaveform(ar);
                    
                    // Same countdown step as in the digital callback, before this packet is
                    // scanned.
                    if (_analogPackagesTriggerCountdown > 0)
                    {
                        _analogPackagesTriggerCountdown--;
                    }

                    // Example: with channels 0 and 2 enabled, wfm[0] fills row 0 and wfm[1] fills
                    // row 2, while row 1 and states[1] stay zero.
                    for (int j = 0; j < numChannels; j++)
                    {
                        if (_captureConfiguration.EnabledAnalogChannel[j])
                        {
                            states[j] = 1; //All enabled, by default

                            int scanNumber = 0;

                            // Each enabled channel fills its row from index 0 up to the packet
                            // size.
                            foreach (var d in wfm[i].Samples)
                            {
                                analogData[j, scanNumber] = (float)d.Value;

                                //Trigger derivated from patient wearable transducer
                                if (j == 0 && scanNumber > 0 && _triggerMode == AnalogTriggerMode.AnalogTrigger)
                                {

                                    //Start trigger detection
                                    if (analogData[j, scanNumber - 1] < 2.4 && analogData[j, scanNumber] > 2.4 && !_startTriggerDetected) //Analog channel 0 -> Digital channel 12 
                                    {
                                        // This is reached on a strict crossing of 2.4 on channel 0
                                        // from one sample to the next. A sample exactly at 2.4
                                        // counts as neither above nor below.
                                        _firstStartTriggerDetected = true;

                                        // Same split as the digital callback: a start beyond this
                                        // packet becomes a packet countdown plus a remainder.
                                        if (scanNumber + _triggerDelay_samples > _samplesPerChannel)
                                        {
                                            _analogPackagesTriggerCountdown = (scanNumber + _triggerDelay_samples) / _samplesPerChannel;
                                            _remainingAnalogSamples = (scanNumber + _triggerDelay_samples) % _samplesPerChannel;

                                            _pendingAnalogTrigger = true;

                                        } else
                                        {
                                            _startTriggerDetected = true;
                                            _startTriggerScan = scanNumber + _triggerDelay_samples;

                                        }

                                        _stopTriggerDetected = false;
                                    }
                                    //Stop trigger detection
                                    if (analogData[j, scanNumber - 1] > 2.4 && analogData[j, scanNumber] < 2.4 && !_stopTriggerDetected) //Analog channel 0 -> Digital channel 12 
                                    {
                                        // Unlike the digital callback, this stop needs no earlier
                                        // start edge. It clears this packet's start.
                                        _stopTriggerDetected = true;
                                        _stopTriggerScan = scanNumber;
                                        _startTriggerDetected = false;
                                    }
                                }
                                scanNumber++;
                            }
                            i++;
                        }
                    }

                    // Reports a delayed start once its countdown reaches zero, as the digital
                    // callback does.
                    if (_analogPackagesTriggerCountdown == 0 && _pendingAnalogTrigger)
                    {
                        _startTriggerDetected = true;
                        _startTriggerScan = _remainingAnalogSamples;
                        _pendingAnalogTrigger = false;
                    }

                    // While paused, the packet is neither queued nor signalled, but the read chain
                    // keeps running.
                    if (!_paused)
                    {
                        if (_triggerMode == AnalogTriggerMode.AnalogTrigger)
                        {
                            // In analog trigger mode, the edges found on channel 0 above travel
                            // with the samples.
                            dataBuffer.Enqueue(0, new DataAvailableEventArgs()
                            {
                                AnalogSamples = analogData,
                                AnalogScanNumber = _samplesPerChannel,
                                StartAnalogTriggerDetected = _startTriggerDetected,
                                StartAnalogTriggerScan = _startTriggerScan,
                                StopAnalogTriggerDetected = _stopTriggerDetected,
                                StopAnalogTriggerScan = _stopTriggerScan,
                                AnalogStates = states
                            });
                        }
                        else if (_triggerMode == AnalogTriggerMode.NoTrigger)
                        {
                            // Without a hardware trigger, a requested internal ON or OFF is placed
                            // in the middle of the packet. For example, 100 samples per packet
                            // puts it at scan 50.
                            dataBuffer.Enqueue(0, new DataAvailableEventArgs()
                            {
                                AnalogSamples = analogData,
                                AnalogScanNumber = _samplesPerChannel,
                                StartAnalogTriggerDetected = _internalTriggerOnReq,
                                StartAnalogTriggerScan = _internalTriggerOnReq ? _samplesPerChannel / 2 : 0,
                                StopAnalogTriggerDetected = _internalTriggerOffReq,
                                StopAnalogTriggerScan = _internalTriggerOffReq ? _samplesPerChannel / 2 : 0,
                                AnalogStates = states
                            });

                            // The requests are cleared after queueing, so each call to
                            // TurnInternalTrigger_ON or _OFF marks exactly one queued packet.
                            _internalTriggerOffReq = false;
                            _internalTriggerOnReq = false;
                        } else
                        {
                            // Digital trigger mode queues samples only. The trigger flags come
                            // from the matching packet in queue 1.
                            dataBuffer.Enqueue(0, new DataAvailableEventArgs()
                            {
                                AnalogSamples = analogData,
                                AnalogScanNumber = _samplesPerChannel,
                                AnalogStates = states
                            });
                        }

                        // avisa al worker
                        _dataAvailable.Release();
                    }

                    // The samples were already copied into a new array, so reusing the waveform
                    // array for the next read leaves the queued packet untouched.
                    analogInReader.BeginMemoryOptimizedReadWaveform(Convert.ToInt32(_samplesPerChannel), analogCallback, _readingTask, wfm);
                }
                
            }
            catch
            {
                // The exception is raised on the driver callback thread.
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToCptureADeviceAnalogData);
            }

        }

        #region "Data availability"

        /// <summary>
        /// Only one exporter runs at a time, because any earlier one is cancelled and awaited
        /// first.
        /// </summary>
        private void StartTaskDataExport()
        {
            // Detener el exportador anterior si existe
            StopTaskDataExport();

            // Each run gets its own token source, so cancelling an old exporter cannot stop the
            // new one.
            exportThreadCancellationToken = new CancellationTokenSource();
            var token = exportThreadCancellationToken.Token;

            // The token is also passed to Task.Run, so a cancel that arrives before the task
            // starts means the loop never runs.
            _exportTask = System.Threading.Tasks.Task.Run(async () =>
            {
                await DataExportAsync(token);
            }, token);
        }

        /// <summary>
        /// Cancels the exporter and blocks until it ends. The fields are cleared even when waiting
        /// throws.
        /// </summary>
        private void StopTaskDataExport()
        {
            try
            {
                // Cancelling ends the exporter at its next semaphore wait or delay, where the
                // token is checked.
                exportThreadCancellationToken?.Cancel();
                // A cancelled exporter ends in the Canceled state, and waiting on it throws. The
                // catch below absorbs that.
                _exportTask?.Wait(); // Espera a que el hilo termine
            }
            catch
            {
                // Evita excepciones si ya fue cancelado
            }
            finally
            {
                // The task has finished or faulted by this point, so it can be disposed.
                _exportTask?.Dispose();
                _exportTask = null;
                exportThreadCancellationToken = null;
            }
        }

        /// <summary>
        /// Each pass takes one semaphore count, forwards at most one packet (or one analog/digital
        /// pair), and then waits 10 ms before looping. Cancellation ends the loop through the
        /// awaited calls.
        /// </summary>
        private async System.Threading.Tasks.Task DataExportAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Esper hasta que haya al menos un scan disponible
                await _dataAvailable.WaitAsync(token);

                // The mode is read on every pass from the value GetReady stored.
                if (_triggerMode == AnalogTriggerMode.DigitalTrigger)
                {
                    DataAvailableEventArgs analogSample;
                    DataAvailableEventArgs digitalSample;
                    // Both heads are peeked before either is dequeued, so an analog packet is not
                    // removed while its digital partner is still missing. Pairing by queue
                    // position relies on the shared sample clock, which makes both queues advance
                    // together.
                    if (dataBuffer.TryPeek(0, out analogSample) && dataBuffer.TryPeek(1, out digitalSample))
                    {
                        dataBuffer.TryDequeue(0, out analogSample);
                        dataBuffer.TryDequeue(1, out digitalSample);
                    }
                    else { analogSample = null; digitalSample = null; }
                    // When either side is missing, the pass waits 10 ms and tries again on a later
                    // count.
                    if (!Equals(analogSample, null) && !Equals(digitalSample, null))
                    {
                        // The merged event takes its samples and states from the analog packet and
                        // its start and stop flags from the digital packet. AnalogScanNumber is
                        // the current packet size, not a value stored in the queued packet.
                        DataAvailable?.Invoke(this, new DataAvailableEventArgs()
                        {
                            AnalogSamples = analogSample.AnalogSamples,
                            AnalogScanNumber = _samplesPerChannel,
                            StartAnalogTriggerDetected = digitalSample.StartAnalogTriggerDetected,
                            StartAnalogTriggerScan = digitalSample.StartAnalogTriggerScan,
                            StopAnalogTriggerDetected = digitalSample.StopAnalogTriggerDetected,
                            StopAnalogTriggerScan = digitalSample.StopAnalogTriggerScan,
                            AnalogStates = analogSample.AnalogStates
                        });
                    }
                    else await System.Threading.Tasks.Task.Delay(10, token);
                    analogSample = null;
                    digitalSample = null;
                }
                else if (_triggerMode == AnalogTriggerMode.AnalogTrigger)
                {
                    DataAvailableEventArgs analogSamples;
                    // Each queued packet already carries its own threshold trigger flags, so it is
                    // forwarded as is.
                    if (dataBuffer.TryDequeue(0, out analogSamples))
                    {
                        DataAvailable?.Invoke(this, new DataAvailableEventArgs()
                        {
                            AnalogSamples = analogSamples.AnalogSamples,
                            AnalogScanNumber = _samplesPerChannel,
                            StartAnalogTriggerDetected = analogSamples.StartAnalogTriggerDetected,
                            StartAnalogTriggerScan = analogSamples.StartAnalogTriggerScan,
                            StopAnalogTriggerDetected = analogSamples.StopAnalogTriggerDetected,
                            StopAnalogTriggerScan = analogSamples.StopAnalogTriggerScan,
                            AnalogStates = analogSamples.AnalogStates
                        });
                    }
                    else await System.Threading.Tasks.Task.Delay(10, token);
                    analogSamples = null;
                } else if (_triggerMode == AnalogTriggerMode.NoTrigger)
                {
                    DataAvailableEventArgs analogSamples;
                    // Unlike the other branches, an empty queue here skips only the event. The 10
                    // ms delay below still runs.
                    if (dataBuffer.TryDequeue(0, out analogSamples))
                    {
                        DataAvailable?.Invoke(this, new DataAvailableEventArgs()
                        {
                            AnalogSamples = analogSamples.AnalogSamples,
                            AnalogScanNumber = _samplesPerChannel,
                            StartAnalogTriggerDetected = analogSamples.StartAnalogTriggerDetected,
                            StartAnalogTriggerScan = analogSamples.StartAnalogTriggerScan,
                            StopAnalogTriggerDetected = analogSamples.StopAnalogTriggerDetected,
                            StopAnalogTriggerScan = analogSamples.StopAnalogTriggerScan,
                            AnalogStates = analogSamples.AnalogStates
                        });
                    }
                    analogSamples = null;
                }
                // This delay runs after every pass, so at most one packet is forwarded per 10 ms
                // whatever the packet period.
                await System.Threading.Tasks.Task.Delay(10, token);
            }
        }

        /// <summary>
        /// Passes an event on as coming from this object, but not once disposal has begun or when
        /// nobody is subscribed.
        /// </summary>
        private void _dataGeneration_DataAvailable(object sender, DataAvailableEventArgs e)
        {
            // Forwarding the data generation method event
            if (DataAvailable != null && !IsDisposing)
            {
                DataAvailable(this, e);
            }

        }
        #endregion


        /// <summary>
        /// Stops the hardware reads if any data channel is enabled, then pauses queueing and moves
        /// the device to Idle. The tasks are stopped but not disposed, so StartFromSensorADC can
        /// start them again without GetReady.
        /// </summary>
        public void StopFromSensorADC()
        {
            if (_device.IsActionAllowed(DeviceAction.StopCapturing))
            {
                try
                {
                    // The count uses the same rule as Configure. In analog trigger mode channel 0
                    // is the trigger source and does not count, so channels 0 and 3 enabled gives
                    // 1, and channel 0 alone gives 0.
                    int sensorCounter = 0;

                    for (int j = 0; j < _captureConfiguration.EnabledAnalogChannel.Length; j++)
                    {
                        if ((j != 0 || _captureConfiguration.Analog_TriggerMode != AnalogTriggerMode.AnalogTrigger) && _captureConfiguration.EnabledAnalogChannel[j]) sensorCounter++;
                    }

                    // With a count of zero, the tasks are left as they are and only the pause and
                    // state change below take effect.
                    if (sensorCounter > 0)
                    {                        
                        // As when the tasks are replaced: reads still in flight return without
                        // ending them. StartFromSensorADC clears both flags.
                        _readingTaskTempDisposed = true;
                        _digitalTaskTempDisposed = true;
                        // Abort ends the pending reads, and Stop then returns the task to a state
                        // from which Start can run again.
                        _readingTask?.Control(TaskAction.Abort);
                        _readingTask?.Control(TaskAction.Stop);

                        if (_captureConfiguration.Analog_TriggerMode == AnalogTriggerMode.DigitalTrigger)
                        {
                            _digitalTriggerTask?.Control(TaskAction.Abort);
                            _digitalTriggerTask?.Control(TaskAction.Stop);
                        }
                    }
                    
                    // Pausing stops the callbacks from queueing packets that are still in flight.
                    // StartFromSensorADC clears it.
                    _paused = true;
                }
                catch (Exception)
                {
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing);
                }

                // Reached only if no step above threw.
                _device.State = DeviceState.Idle;
            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToStopCapturing, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }

        }

        /// <summary>
        /// Copies every setting into the internal configuration, derives the sampling rate and the
        /// delay in samples, and calls GetReady. The hardware is therefore rebuilt each time a
        /// configuration is applied. Only channel and insole entries up to the internal array
        /// lengths are copied, so the source arrays must be at least that long.
        /// </summary>
        public void Configure(ICaptureConfiguration captureConfiguration)
        {
            //Check if the action is possible
            if (_device.IsActionAllowed(DeviceAction.ConfigureCapture))
            {
                // Set first, because both the delay in samples below and GetReady read it.
                _samplingRate = AnalogAcqTypeHelper.GetAnalogSampleRateFromAnalogAcqType(captureConfiguration.Analog_AcqType);

                #region General Parameters
                _captureConfiguration.ExternalTriggerEnabled = captureConfiguration.ExternalTriggerEnabled;
                _captureConfiguration.ExternalTriggerActiveLevel = captureConfiguration.ExternalTriggerActiveLevel;
                _captureConfiguration.ExternalTriggerStopDisabled = captureConfiguration.ExternalTriggerStopDisabled;
                _captureConfiguration.ExternalEventActiveLevel = captureConfiguration.ExternalEventActiveLevel;
                _captureConfiguration.FootSwProtocol = captureConfiguration.FootSwProtocol;
                _captureConfiguration.IMU_AcqXType = captureConfiguration.IMU_AcqXType;
                _captureConfiguration.EMG_AcqXType = captureConfiguration.EMG_AcqXType;
                _captureConfiguration.EMG_IMU_AcqXType = captureConfiguration.EMG_IMU_AcqXType;
                _captureConfiguration.IMU_AcqPType = captureConfiguration.IMU_AcqPType;
                _captureConfiguration.EMG_AcqPType = captureConfiguration.EMG_AcqPType;
                _captureConfiguration.IMU_AcqBType = captureConfiguration.IMU_AcqBType;
                _captureConfiguration.EMG_AcqBType = captureConfiguration.EMG_AcqBType;
                _captureConfiguration.Insole_BtAcqType = captureConfiguration.Insole_BtAcqType;
                _captureConfiguration.Insole_RfAcqType = captureConfiguration.Insole_RfAcqType;
                _captureConfiguration.Analog_AcqType = captureConfiguration.Analog_AcqType;
                #endregion

                #region FootSwA Parameters
                _captureConfiguration.FootSwATransducerEnabled.T_A = captureConfiguration.FootSwATransducerEnabled.T_A;
                _captureConfiguration.FootSwATransducerEnabled.T_1 = captureConfiguration.FootSwATransducerEnabled.T_1;
                _captureConfiguration.FootSwATransducerEnabled.T_5 = captureConfiguration.FootSwATransducerEnabled.T_5;
                _captureConfiguration.FootSwATransducerEnabled.T_T = captureConfiguration.FootSwATransducerEnabled.T_T;
                #endregion

                #region FootSwB Parameters
                _captureConfiguration.FootSwBTransducerEnabled.T_A = captureConfiguration.FootSwBTransducerEnabled.T_A;
                _captureConfiguration.FootSwBTransducerEnabled.T_1 = captureConfiguration.FootSwBTransducerEnabled.T_1;
                _captureConfiguration.FootSwBTransducerEnabled.T_5 = captureConfiguration.FootSwBTransducerEnabled.T_5;
                _captureConfiguration.FootSwBTransducerEnabled.T_T = captureConfiguration.FootSwBTransducerEnabled.T_T;
                #endregion

                #region FootSwA Threshold
                _captureConfiguration.FootSwATransducerThreshold.T_A = captureConfiguration.FootSwATransducerThreshold.T_A;
                _captureConfiguration.FootSwATransducerThreshold.T_1 = captureConfiguration.FootSwATransducerThreshold.T_1;
                _captureConfiguration.FootSwATransducerThreshold.T_5 = captureConfiguration.FootSwATransducerThreshold.T_5;
                _captureConfiguration.FootSwATransducerThreshold.T_T = captureConfiguration.FootSwATransducerThreshold.T_T;
                #endregion

                #region FootSwB Threshold
                _captureConfiguration.FootSwBTransducerThreshold.T_A = captureConfiguration.FootSwBTransducerThreshold.T_A;
                _captureConfiguration.FootSwBTransducerThreshold.T_1 = captureConfiguration.FootSwBTransducerThreshold.T_1;
                _captureConfiguration.FootSwBTransducerThreshold.T_5 = captureConfiguration.FootSwBTransducerThreshold.T_5;
                _captureConfiguration.FootSwBTransducerThreshold.T_T = captureConfiguration.FootSwBTransducerThreshold.T_T;
                #endregion

                _captureConfiguration.Insole_AccelerometerFullScale = captureConfiguration.Insole_AccelerometerFullScale;
                _captureConfiguration.Insole_GyroscopeFullScale = captureConfiguration.Insole_GyroscopeFullScale;
                _captureConfiguration.Insole_RfProtocol = captureConfiguration.Insole_RfProtocol;

                _captureConfiguration.Analog_TriggerMode = captureConfiguration.Analog_TriggerMode;
                _captureConfiguration.Analog_VoltageFullScale = captureConfiguration.Analog_VoltageFullScale;
                _captureConfiguration.Analog_ChannelDelay_ms = captureConfiguration.Analog_ChannelDelay_ms;

                // The loop runs over the internal array's length.
                for (int i = 0; i < _captureConfiguration.EnabledInsole.Length; i++) _captureConfiguration.EnabledInsole[i] = captureConfiguration.EnabledInsole[i];
                int sensorCounter = 0;
                for (int i = 0; i < _captureConfiguration.EnabledAnalogChannel.Length; i++)
                {
                    _captureConfiguration.EnabledAnalogChannel[i] = captureConfiguration.EnabledAnalogChannel[i];

                    // The count is taken from the incoming settings and uses the same rule as
                    // StopFromSensorADC: channel 0 is excluded in analog trigger mode.
                    if((i != 0 || _captureConfiguration.Analog_TriggerMode != AnalogTriggerMode.AnalogTrigger) && captureConfiguration.EnabledAnalogChannel[i]) sensorCounter++;
                }
                // In analog trigger mode, channel 0 is switched on whenever another channel is
                // enabled. The callback looks for the trigger on device channel 0, which becomes
                // the first waveform. For example, enabling only channel 2 also enables 0.
                if (_captureConfiguration.Analog_TriggerMode == AnalogTriggerMode.AnalogTrigger && sensorCounter > 0) _captureConfiguration.EnabledAnalogChannel[0] = true;

                _triggerDelay_time = (int)captureConfiguration.Analog_ChannelDelay_ms;
                // The delay in samples follows _samplingRate: 50 ms gives 50 samples at 1000 Hz
                // and 100 at 2000 Hz. The int cast drops fractional milliseconds.
                _triggerDelay_samples = _triggerDelay_time * _samplingRate / 1000;

                // The configuration takes effect on the hardware here. Any DAQmx failure comes out
                // of GetReady as DaqDeviceException.
                GetReady();

            }
            else
            {
                throw new DaqDeviceException(DaqDeviceExceptionType.unableToSetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
            }
        }

        /// <summary>
        /// Returns a copy of the current configuration, so callers cannot change the stored
        /// settings through the result.
        /// </summary>
        public ICaptureConfiguration Configuration()
        {
            if (_device.IsActionAllowed(DeviceAction.GetCaptureConfiguration))
            {
                // Nested initializers of the form Name = { ... } set the properties of objects the
                // CaptureConfiguration constructor already created. They do not replace those
                // objects.
                ICaptureConfiguration captureConfiguration = new CaptureConfiguration()
                {
                    #region General Parameters
                    ExternalTriggerEnabled = _captureConfiguration.ExternalTriggerEnabled,
                    ExternalTriggerActiveLevel = _captureConfiguration.ExternalTriggerActiveLevel,
                    ExternalTriggerStopDisabled = _captureConfiguration.ExternalTriggerStopDisabled,
                    ExternalEventActiveLevel = _captureConfiguration.ExternalEventActiveLevel,
                    FootSwProtocol = _captureConfiguration.FootSwProtocol,
                    IMU_AcqPType = _captureConfiguration.IMU_AcqPType,
                    IMU_AcqXType = _captureConfiguration.IMU_AcqXType,
                    IMU_AcqBType = _captureConfiguration.IMU_AcqBType,
                    EMG_AcqPType = _captureConfiguration.EMG_AcqPType,
                    EMG_AcqXType = _captureConfiguration.EMG_AcqXType,
                    EMG_AcqBType = _captureConfiguration.EMG_AcqBType,
                    EMG_IMU_AcqXType = _captureConfiguration.EMG_IMU_AcqXType,
                    Insole_BtAcqType = _captureConfiguration.Insole_BtAcqType,
                    Insole_RfAcqType = _captureConfiguration.Insole_RfAcqType,
                    Analog_AcqType = _captureConfiguration.Analog_AcqType,
                    #endregion
                    #region FootSwA Parameters
                    FootSwATransducerEnabled =
                    {
                        T_A = _captureConfiguration.FootSwATransducerEnabled.T_A,
                        T_1 = _captureConfiguration.FootSwATransducerEnabled.T_1,
                        T_5 = _captureConfiguration.FootSwATransducerEnabled.T_5,
                        T_T = _captureConfiguration.FootSwATransducerEnabled.T_T,
                    },
                    #endregion
                    #region FootSwB Parameters
                    FootSwBTransducerEnabled =
                    {
                        T_A = _captureConfiguration.FootSwBTransducerEnabled.T_A,
                        T_1 = _captureConfiguration.FootSwBTransducerEnabled.T_1,
                        T_5 = _captureConfiguration.FootSwBTransducerEnabled.T_5,
                        T_T = _captureConfiguration.FootSwBTransducerEnabled.T_T,
                    },
                    #endregion
                    #region FootSwA Threshold
                    FootSwATransducerThreshold =
                    {
                        T_A = _captureConfiguration.FootSwATransducerThreshold.T_A,
                        T_1 = _captureConfiguration.FootSwATransducerThreshold.T_1,
                        T_5 = _captureConfiguration.FootSwATransducerThreshold.T_5,
                        T_T = _captureConfiguration.FootSwATransducerThreshold.T_T
                    },
                    #endregion
                    #region FootSwB Threshold
                    FootSwBTransducerThreshold =
                    {
                        T_A = _captureConfiguration.FootSwBTransducerThreshold.T_A,
                        T_1 = _captureConfiguration.FootSwBTransducerThreshold.T_1,
                        T_5 = _captureConfiguration.FootSwBTransducerThreshold.T_5,
                        T_T = _captureConfiguration.FootSwBTransducerThreshold.T_T,
                    },
                    #endregion
                    Insole_RfProtocol = _captureConfiguration.Insole_RfProtocol,
                    Insole_AccelerometerFullScale = _captureConfiguration.Insole_AccelerometerFullScale,
                    Insole_GyroscopeFullScale = _captureConfiguration.Insole_GyroscopeFullScale,
                    Analog_VoltageFullScale = _captureConfiguration.Analog_VoltageFullScale,
                    Analog_TriggerMode = _captureConfiguration.Analog_TriggerMode,
                    Analog_ChannelDelay_ms = _captureConfiguration.Analog_ChannelDelay_ms
                };


                // Arrays are copied element by element into the new object's own arrays, which
                // must be at least as long as the internal ones.
                for (int i = 0; i < _captureConfiguration.EnabledInsole.Length; i++)
                    captureConfiguration.EnabledInsole[i] = _captureConfiguration.EnabledInsole[i];

                for (int i = 0; i < _captureConfiguration.EnabledAnalogChannel.Length; i++)
                    captureConfiguration.EnabledAnalogChannel[i] = _captureConfiguration.EnabledAnalogChannel[i];


                // The caller gets a separate object. Changes to it take effect only when passed
                // back through Configure.
                return captureConfiguration;

            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToGetCaptureConfiguration, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Requests an OFF mark. Only the analog callback in NoTrigger mode reads and clears it. In
        /// the other modes it stays set until StartFromSensorADC clears it.
        /// </summary>
        public void TurnInternalTrigger_OFF() //Transition ON->OFF
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                // A plain flag, so two calls before the next packet still produce one mark.
                _internalTriggerOffReq = true;
            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_OFF, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }

        /// <summary>
        /// Requests an ON mark, read and cleared the same way as the OFF request.
        /// </summary>
        public void TurnInternalTrigger_ON() //Transition OFF->ON
        {
            if (_device.IsActionAllowed(DeviceAction.ChangeInternalTriggerStatus))
            {
                // The mark lands in the next analog packet queued in NoTrigger mode, at the middle
                // scan.
                _internalTriggerOnReq = true;
            }
            else throw new DaqDeviceException(DaqDeviceExceptionType.unableToTurnInternalTrigger_ON, DeviceError.ActionNotAllowedInTheCurrentDeviceState);
        }


        /// <summary>
        /// Loads the starting settings used by the constructor. The trigger mode defaults to
        /// digital with a zero delay. EnabledAnalogChannel is not changed here.
        /// </summary>
        internal void SetDefaultConfiguration()
        {
            //General configuration
            _captureConfiguration.ExternalTriggerEnabled = false;
            _captureConfiguration.ExternalTriggerActiveLevel = 0;
            _captureConfiguration.ExternalTriggerStopDisabled = false;
            _captureConfiguration.ExternalEventActiveLevel = 1;
            _captureConfiguration.FootSwProtocol = FootSwProtocol.FullFoot;
            _captureConfiguration.IMU_AcqXType = ImuAcqXType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqXType = EmgAcqXType.Emg_2kHz;
            _captureConfiguration.EMG_IMU_AcqXType = EmgImuAcqXType.Emg_2kHz;
            _captureConfiguration.IMU_AcqPType = ImuAcqPType.RawAccGyroMagData_284Hz;
            _captureConfiguration.EMG_AcqPType = EmgAcqPType.Emg_2kHz_Acc_142Hz;
            _captureConfiguration.IMU_AcqBType = ImuAcqBType.RawAccGyroMagData_400Hz;
            _captureConfiguration.EMG_AcqBType = EmgAcqBType.Emg_1kHz;
            _captureConfiguration.Insole_BtAcqType = InsoleBtAcqType.Insole_100Hz;
            _captureConfiguration.Insole_RfAcqType = InsoleRfAcqType.Insole_100Hz;
            _captureConfiguration.Analog_AcqType = AnalogAcqType.Analog_1kHz;

            //FootSwA Parameters
            _captureConfiguration.FootSwATransducerEnabled.T_A = true;
            _captureConfiguration.FootSwATransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwATransducerEnabled.T_T = true;

            //FootSwB Parameters
            _captureConfiguration.FootSwBTransducerEnabled.T_A = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_1 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_5 = true;
            _captureConfiguration.FootSwBTransducerEnabled.T_T = true;

            //FootSwA Threshold
            _captureConfiguration.FootSwATransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwATransducerThreshold.T_T = 20;

            //FootSwB Threshold
            _captureConfiguration.FootSwBTransducerThreshold.T_A = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_1 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_5 = 20;
            _captureConfiguration.FootSwBTransducerThreshold.T_T = 20;

            // Keeps _samplingRate matched to the default acquisition type, so a GetReady run
            // before any Configure uses 1 kHz.
            _samplingRate = AnalogAcqTypeHelper.GetAnalogSampleRateFromAnalogAcqType(AnalogAcqType.Analog_1kHz);

            //Insole configuration
            _captureConfiguration.Insole_RfProtocol = InsoleRfProtocol.BT_PROTOCOL;
            _captureConfiguration.Insole_AccelerometerFullScale = AccelerometerFullScale.g_2;
            _captureConfiguration.Insole_GyroscopeFullScale = GyroscopeFullScale.dps_2000;

            //Analog inputs configuration
            _captureConfiguration.Analog_TriggerMode = AnalogTriggerMode.DigitalTrigger;
            // This full scale gives a symmetric channel range in GetReady.
            _captureConfiguration.Analog_VoltageFullScale = VoltageFullScale.volt_5;
            _captureConfiguration.Analog_ChannelDelay_ms = 0;

            // Writes the first two entries, so EnabledInsole must have at least two.
            for (int j = 0; j < 2; j++) _captureConfiguration.EnabledInsole[j] = false;
        }
        
        // Dispose
        private bool IsDisposing
        {
            // The lock keeps reads and writes of the flag ordered between the disposal path and
            // the event forwarding in _dataGeneration_DataAvailable.
            get
            {
                bool returnValue;
                lock (_isDisposingLocker)
                {
                    returnValue = _isDisposing;
                }
                return returnValue;
            }
            set
            {
                lock (_isDisposingLocker)
                {
                    _isDisposing = value;
                }
            }
        }
        // Destructor
        ~ACapture()
        {
            // Dispose(bool) does not branch on its argument, so the finalizer also stops the
            // exporter and disposes the tasks.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Disposal has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Set before anything is freed, so callbacks that complete during disposal return
            // without touching disposed readers.
            _digitalTaskTempDisposed = true;
            _readingTaskTempDisposed = true;

            // Runs on every call. Its null-conditional calls make it a no-op once the exporter is
            // gone.
            StopTaskDataExport();

            // The tasks are freed only once, even if Dispose is called again.
            if (!_disposed)
            {
                IsDisposing = true;

                // DisposeTask nulls both fields, so later null-conditional calls in
                // StopFromSensorADC skip them.
                DisposeTask(ref _readingTask);
                DisposeTask(ref _digitalTriggerTask);
                
                // Unmanaged resources -none if no objID are used-

                _disposed = true;
            }
        }

        #endregion

    }
}
