/*
 * Merges progress from several child reporters into one value. Each child made by GetChild gets
 * its own slot starting at 0, and every child report sends the average of all slots to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivaRix.Common.Stages.Lobby
{
    public class CompositeProgress
    {
        private int _counter;
        private readonly IProgress<float> _progress;
        private Dictionary<int, float> _values = new Dictionary<int, float>();

        public CompositeProgress(IProgress<float> progress)
        {
            _progress = progress;
        }

        public IProgress<float> GetChild()
        {
            var idx = _counter++;
            _values[idx] = 0.0f;
            return new Progress<float>(v => { Process(v, idx); });
        }

        private void Process(float value, int childNumber)
        {
            _values[childNumber] = value;
            // With three children where only one has reported 0.9, the parent receives 0.3.
            _progress.Report(_values.Values.Average());
        }
    }
}
