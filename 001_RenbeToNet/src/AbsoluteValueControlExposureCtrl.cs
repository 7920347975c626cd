/*
 * Specializes AbsoluteValueControl for exposure times: snapValue pulls a value onto a nearby
 * standard time, and getValueText shows short times as fractions.
 */
using System;
using System.Windows.Forms;

namespace RenbeTo.Net
{
    class AbsoluteValueControlExposureCtrl : AbsoluteValueControl
    {
        protected override double snapValue(double val)
        {
            try
            {
                Func<double, double> dim;
                if (DimFunction == ImageSource.AbsoluteValueDimFunction.Exponential)
                    dim = (value) => Math.Log(value);
                else
                    dim = (value) => value;

                double minimum = Minimum;
                double maximum = Maximum;
                var range = dim(maximum) - dim(minimum);

                // The tolerance is half of one slider step in the current scale, and a later entry
                // wins if two are in range. For example, exponential 0.0001 to 4 gives a half-step
                // of ln(40000)/200 ≈ 0.053, so 0.0166 becomes 1/60.
                double[] snaps = new double[] { 0.0001, 0.00025, 0.0005, 0.001, 0.002, 0.004, 1 / 120.0, 1 / 60.0, 1 / 30.0, 1 / 15.0, 1 / 8.0, 1 / 4.0, 1 / 2.0, 1, 2, 4 };
                for (int i = 0; i < snaps.Length; i++)
                {
                    var snap = dim(snaps[i]);
                    var value = dim(val);
                    var diff = Math.Abs(snap - value);
                    var distTolerance = range / ABSVAL_SLIDER_TICKS / 2;
                    if (diff < distTolerance)
                        val = snaps[i];
                }

                return val;
            }
            catch
            {
                return val;
            }
        }

        protected override String getValueText(double x)
        {
            // Up to 0.25 the rounded reciprocal is shown, so 0.004 shows "1/250" and 0.3 shows
            // "0.3".
            if (x <= 0.25)
            {
                var rec = 1 / x;
                var rec_i = (int)(rec + 0.5);
                return "1/" + rec_i.ToString();
            }
            return Math.Round(x, 3).ToString();
        }
    }
}
