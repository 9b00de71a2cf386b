/*
 * Keeps one fixed-size ring of T per device, indexed 0 to deviceCount-1, which callers fill with
 * Enqueue and drain with TryDequeue. Each ring has its own head (next write slot), tail (next read
 * slot) and count. A single lock guards every ring, so calls on different devices still wait on
 * each other.
 */
using SyvaVik.Common.Definitions;
using SyvaVik.Common.Exceptions;
using System;

namespace SyvaVik.Sys.A
{
    public class CircularBuffer<T>
    {
        internal readonly T[][] buffer;
        internal readonly int[] heads;
        internal readonly int[] tails;
        private readonly int deviceCount;
        private readonly int bufferSize;
        private readonly object lockObj = new object();
        private int counter = 0;
        /// <summary>
        /// counts[d] is the number of samples held in ring d; every method here keeps heads[d]
        /// equal to (tails[d] + counts[d]) mod bufferSize. These arrays are internal, so code
        /// elsewhere in the assembly can read them without taking the lock.
        /// </summary>
        internal readonly int[] counts;

        public CircularBuffer(int deviceCount, int bufferSize)
        {
            if (deviceCount <= 0 || bufferSize <= 0)
            {
                GC.SuppressFinalize(this);
            }

            this.deviceCount = deviceCount;
            this.bufferSize = bufferSize;

            // Initialize buffers, heads, tails, and counts for each device
            buffer = new T[deviceCount][];
            heads = new int[deviceCount];
            tails = new int[deviceCount];
            counts = new int[deviceCount];

            for (int i = 0; i < deviceCount; i++)
            {
                buffer[i] = new T[bufferSize];
                heads[i] = 0;
                tails[i] = 0;
                counts[i] = 0;
            }
        }

        /// <summary>
        /// Neither check locks or validates device, so a bad index throws IndexOutOfRangeException
        /// from the array.
        /// </summary>
        public bool IsEmpty(int device) => counts[device] == 0;
        public bool IsFull(int device) => counts[device] == bufferSize;

        public void Enqueue(int device, T sample)
        {
            if (device < 0 || device >= deviceCount)
                throw new ArgumentOutOfRangeException("device", "Invalid channel index.");
            lock (lockObj)
            {
                // Example with bufferSize 4 and 4 samples stored: the tail moves on one slot, the
                // count drops to 3 and the exception is thrown. The oldest sample and the new one
                // are both lost, and the next Enqueue succeeds.
                if (IsFull(device))
                {
                    tails[device] = (tails[device] + 1) % bufferSize;
                    counts[device]--;
                    throw new DaqDeviceException(DaqDeviceExceptionType.unableToEmptyADeviceBuffer, DeviceError.SyncBufferAOverrun);
                }

                buffer[device][heads[device]] = sample;
                heads[device] = (heads[device] + 1) % bufferSize;
                counts[device]++;
            }
        }

        public bool TryDequeue(int device, out T sample)
        {
            if (device < 0 || device >= deviceCount)
                throw new ArgumentOutOfRangeException("device", "Invalid device index.");

            lock (lockObj)
            {
                if (IsEmpty(device))
                {
                    sample = default(T);
                    return false;
                }

                // Reads the oldest sample; the slot keeps its value until a later Enqueue
                // overwrites it.
                sample = buffer[device][tails[device]];
                tails[device] = (tails[device] + 1) % bufferSize;
                counts[device]--;
                return true;
            }
        }

        public bool TryPeek(int device, out T sample)
        {
            if (device < 0 || device >= deviceCount)
                throw new ArgumentOutOfRangeException("device");

            lock (lockObj)
            {
                if (IsEmpty(device))
                {
                    sample = default(T);
                    return false;
                }

                // Same read as TryDequeue, but the tail and count stay unchanged.
                sample = buffer[device][tails[device]];
                return true;
            }
        }
    }
}
