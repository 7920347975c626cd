/*
 * Defines the polarization property by passing its base the strings "Image" and "polarization" and
 * a map from three names to Value, PolarizationMode and PolarizationAngle.
 */
using System.Collections.Generic;

namespace ImageSource
{
    public class PolarizationProperty : GenericFilterProperty
    {
        public PolarizationProperty(VideoCaptureDevice device) : base(device, PropertyID.Polarization, "Image", "polarization", new Dictionary<string, PropertyElementID>() {
                { "enabled", PropertyElementID.Value },
                { "mode", PropertyElementID.PolarizationMode },
                { "Custom Polarization Direction", PropertyElementID.PolarizationAngle }
            })
        {

        }
    }
}
