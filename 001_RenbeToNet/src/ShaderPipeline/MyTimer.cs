/*
 * Times one section per Start/Stop pair and keeps the mean of the last 30 readings.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace RenbeTo.Net.ShaderPipeline
{
    class MyTimer
    {
        Stopwatch _sw = new Stopwatch();
        List<double> _values = new List<double>();
        private volatile float _millis;

        public void Start()
        {
            _sw.Reset();
            _sw.Start();
        }

        public void Stop()
        {
            _sw.Stop();
            // Seconds times 1,000,000, so each reading is in microseconds, e.g. 0.002 s gives
            // 2000.
            double ms = (((double)_sw.ElapsedTicks) / (double)Stopwatch.Frequency) * 1000000.0;
            _values.Add(ms);
            if (_values.Count > 30)
                _values.RemoveAt(0);

            this._millis = (float)_values.Sum() / _values.Count;
        }

        public float Millisecs { get { return _millis; } }
    }
}
