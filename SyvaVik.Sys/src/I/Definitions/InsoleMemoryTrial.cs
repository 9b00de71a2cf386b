using System;
using SyvaVik.Common.Definitions;
using SyvaVik.Sys.I.Interfaces;

namespace SyvaVik.Sys.I.Definitions
{
    /// <summary>
    /// Ordering compares only Id, while equality compares Id and InsoleBtAcq, so two trials can
    /// sort as equal without being Equals.
    /// </summary>
    public class InsoleMemoryTrial : IInsoleMemoryTrial, IComparable<InsoleMemoryTrial>, IEquatable<InsoleMemoryTrial>
    {
        /// <value>
        /// Return the InsoleMemoryTrail Id in the insole memory
        /// </value>
        public int Id { get; set; } = 0xFFFF;
        /// <value>
        /// Return the InsoleMemoryTrail record duration in second
        /// </value>
        public int DurationSec { get; set; } = 0;
        /// <value>
        /// Return the InsoleMemoryTrail type BT acquisition (Mixed or Fused)
        /// </value>
        public InsoleBtAcqType InsoleBtAcq { get; set; } = InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz;
        /// <value>
        /// Return the InsoleMemoryTrail insole size dimention
        /// </value>
        public InsoleSize[] InsoleSize { get; set; } = new InsoleSize[2];
        /// <value>
        /// Return the InsoleMemoryTrail an array of two boolean that store the used side information
        /// </value>
        public bool[] UsedSensors { get; set; } = new bool[2];

        /// <summary>
        /// The constructor reassigns the same defaults as the property initializers. 0xFFFF (65535)
        /// is the Id of a trial that has not been read from memory yet.
        /// </summary>
        public InsoleMemoryTrial()
        {
            Id = 0xFFFF;
            DurationSec = 0;
            InsoleBtAcq = InsoleBtAcqType.Insole_100Hz_RawAccGyroData_500Hz;
            InsoleSize = new InsoleSize[2];
            UsedSensors = new bool[2];
        }

        /// <summary>
        /// A null argument sorts before every trial, so nulls come first in an ascending sort.
        /// </summary>
        public int CompareTo(InsoleMemoryTrial compareInsoleMemoryTrial)
        {
            // A null value means that this object is greater.
            if (compareInsoleMemoryTrial == null)
                return 1;
            else
                return this.Id.CompareTo(compareInsoleMemoryTrial.Id);
        }
        /// <summary>
        /// Only the typed IEquatable overload is defined here. object.Equals and GetHashCode keep
        /// their reference-based behaviour, so hash collections and non-generic comparisons do not
        /// use this rule.
        /// </summary>
        public bool Equals(InsoleMemoryTrial equalInsoleMemoryTrial)
        {
            if (equalInsoleMemoryTrial == null)
                return false;

            return (this.Id == equalInsoleMemoryTrial.Id && this.InsoleBtAcq == equalInsoleMemoryTrial.InsoleBtAcq);
        }
    }
}
