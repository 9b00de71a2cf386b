/*
 * Event data reporting how far a running command has progressed, in whole percent.
 */
using System;

namespace SyvaVik.Common.Definitions
{
    public class CommandProgressEventArgs : EventArgs
    {        
        public int ProgressInPercent;
    }
}
