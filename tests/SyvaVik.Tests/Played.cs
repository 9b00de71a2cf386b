/*
 * Polls a condition every 10 ms until it holds or a timeout passes, and runs the tests one at a
 * time, since each played device attaches to the shared static device list.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyvaVik.Tests
{
    /// <summary>Helpers shared by the tests that play a device through the stand-ins.</summary>
    internal static class Played
    {
        internal static void WaitUntil(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The default 10 s bounds a wait for data that never arrives.
                if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }
    }
}
