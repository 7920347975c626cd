/*
 * Keeps a sliding window of the last cnt values and returns their median or mean after adding a
 * new value. Update and Average share one window. For an even count the median takes the upper
 * middle value, so 1, 2, 3, 4 gives 3.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenbeTo.Net
{
    class MedianValue
    {
        int _cnt = 0;
        public List<float> _values = new List<float>();

        public MedianValue(int cnt)
        {
            _cnt = cnt;
        }

        public float Update(float value)
        {
            _values.Add(value);
            if (_values.Count > _cnt)
            {
                _values.RemoveAt(0);
            }
            List<float> values_temp = _values.ToList();
            values_temp.Sort();
            return values_temp[values_temp.Count / 2];
        }

        public float Average(float value)
        {
            _values.Add(value);
            if (_values.Count > _cnt)
            {
                _values.RemoveAt(0);
            }
            return _values.Sum() / _values.Count;
        }

        public void Reset()
        {
            _values.Clear();
        }
    }
}
