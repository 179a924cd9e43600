using System;

namespace RecorderLibrary
{
    /// <summary>
    /// Gathers audio samples and, after every NotificationCount of them, reports the lowest and highest
    /// sample of that block through MaximumCalculated; then starts a new block.
    /// </summary>
    public class SampleAggregator
    {
        public event EventHandler<MaxSampleEventArgs> MaximumCalculated;

        public int NotificationCount { get; set; }

        private float maxValue;
        private float minValue;
        private int count;

        public void Add(float value)
        {
            maxValue = Math.Max(maxValue, value);
            minValue = Math.Min(minValue, value);
            count++;
            if (count >= NotificationCount && NotificationCount > 0)
            {
                MaximumCalculated?.Invoke(this, new MaxSampleEventArgs(minValue, maxValue));
                Reset();
            }
        }

        public void Reset()
        {
            count = 0;
            maxValue = minValue = 0;
        }
    }
}
