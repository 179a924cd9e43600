/*
 * Estimates throughput from a running byte total. AddEntry queues the increase since its previous
 * call, with a timestamp, in a shared queue. Reading BytesPerSecond first drops an aged entry from
 * the head, then divides the sum of the queued increases by five seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace TelmeTo
{
    class SpeedCalc
    {
        private struct Entry
        {
            public long Bytes;
            public long Ticks;
        }
        long nLastEntry;

        /// <summary>
        /// nBytes is a cumulative total. Because nLastEntry starts at 0, calls with 1000 and then
        /// 3000 queue deltas of 1000 and 2000.
        /// </summary>
        public void AddEntry(long nBytes)
        {
            Entry newEntry;
            newEntry.Bytes = nBytes - nLastEntry;
            nLastEntry = nBytes;
            newEntry.Ticks = DateTime.Now.Ticks;
            Queue.Enqueue(newEntry);
        }

        public long BytesPerSecond
        {
            get
            {
                try
                {
                    int nSecondsToAverage = 5;

                    ClearOldEntries(DateTime.Now.Ticks, nSecondsToAverage);
                    long nAverage = 0;
                    long nCount = 0;
                    foreach (Entry entry in Queue)
                    {
                        nAverage += entry.Bytes;
                        nCount += 1;
                    }
                    if (nCount == 0)
                    {
                        return 0;
                    }
                    // Sums the stored deltas, then divides by five; deltas of 1000 and 2000
                    // give 3000 / 5 = 600.
                    return nAverage / nSecondsToAverage;
                }
                catch
                {
                    // Any exception while reading the queue reports a speed of zero.
                    return 0;
                }
            }
        }

        /// <summary>
        /// Removes at most the head entry per call, and only when it lies more than five seconds
        /// from the given time by absolute difference.
        /// </summary>
        private void ClearOldEntries(long Ticks, int nSecondsToAverage)
        {
            if (Queue.Count == 0)
            {
                return;
            }
            Entry entry = (Entry)Queue.Peek();
            if ((Math.Abs(Ticks - entry.Ticks)) > (TimeSpan.TicksPerSecond * nSecondsToAverage))
            {
                Queue.Dequeue();
            }
        }

        /// <summary>
        /// Non-generic queue of boxed Entry values, oldest at the head, shared by AddEntry,
        /// BytesPerSecond and ClearOldEntries.
        /// </summary>
        System.Collections.Queue Queue = new System.Collections.Queue();
    }
}
