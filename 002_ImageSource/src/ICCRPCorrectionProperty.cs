/*
 * Makes a lens-correction filter property holding two elements: a value element with a switch
 * interface given false, and a calibration element with a push item.
 */
using System.Collections.Generic;

namespace ImageSource
{
    public class ICCRPCorrectionProperty : ICFilterProperty
    {
        public ICCRPCorrectionProperty(ICImageSource source)
            : base(source, PropertyID.CRACorrection, "Lens Correction")
        {
            // Each element gets its item list at construction and its interface is added
            // afterwards, because that interface takes the element itself.
            List<PropertyInterface> corection_item_list = new List<PropertyInterface>();
            var value_elem1 = new ICPropertyElement(this, PropertyElementID.Value, corection_item_list, ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            corection_item_list.Add(new CustomSwitchInterface(value_elem1, false));

            List<PropertyInterface> calibration_item_list = new List<PropertyInterface>();
            var calibration_elem = new ICPropertyElement(this, PropertyElementID.CRACalibration, calibration_item_list, ICPropertyFactory.ElementGuid(PropertyElementID.CRACalibration));
            calibration_item_list.Add(new CustomPushProperty(calibration_elem));

            Elements = new List<ICPropertyElement>() { value_elem1, calibration_elem };
        }
    }
}
