/*
 * Payload of IWelvoRoDaq.DataAvailable: samples, per-sensor battery levels and a scan count.
 */
using System;

namespace WelvoRo.DaqSys.EventArgs
{
    public class DataAvailableEventArgs : System.EventArgs
    {
        public int[] BatteryLevel;

        public float[,] Samples;

        public int ScanNumber { get; internal set; }
    }
}
