/*
 * Holds one packet decoded by SensorDataHelper.ConvertDataBuffer: number, battery levels and
 * samples.
 */
using System;

namespace WelvoRo.DaqSys.EventArgs
{
    internal class SensorDataAvailableEventArgs : System.EventArgs
    {
        public int BatteryLevel;
        public int BatteryLevelOld;

        public int PacketNum;

        public int ScanNumber;

        public float[] Samples;
    }
}
