using System;

namespace RecorderLibrary
{
    /// <summary>
    /// Carries one peak pair for an audio meter; both values are fixed at construction and
    /// read-only afterwards.
    /// </summary>
    public class MaxSampleEventArgs : EventArgs
    {

        /// <summary/>
        /// <param name="minValue">Min sample</param>
        /// <param name="maxValue">Max sample</param>
        public MaxSampleEventArgs(float minValue, float maxValue) {
            MaxSample = maxValue;
            MinSample = minValue;
        }

        /// <summary>
        /// Max sample value
        /// </summary>
        public float MaxSample { get; private set; }

        /// <summary>
        /// Min sample value
        /// </summary>
        public float MinSample { get; private set; }
    }
}
