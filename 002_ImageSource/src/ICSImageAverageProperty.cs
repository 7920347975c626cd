using System.Collections.Generic;

namespace ImageSource
{
    public class ICSImageAverageProperty : ICFilterProperty
    {
        public ICSImageAverageProperty(ICImageSource source)
            : base(source, PropertyID.ImageAverage, "Image")
        {

            List<PropertyInterface> item_list = new List<PropertyInterface>();
            // The Stacking element has the stacking element guid of the multi-frame output, so it
            // stays apart from the Value element; its switch starts on.
            var elem1 = new ICPropertyElement(this, PropertyElementID.Stacking, item_list, ICMultiFrameOutput_Elements.ICMultiFrameOutputStackingElement);
            item_list.Add(new CustomSwitchInterface(elem1, true));
            var elements = new List<ICPropertyElement>();
            elements.Add(elem1);
            // Averaging offers fixed frame counts; "Disabled" is both the default and the first
            // choice.
            elements.Add(AddListElem(PropertyElementID.Value,"Disabled", "Disabled", new string[] { "Disabled",  "2 Frames", "4 Frames", "8 Frames", "16 Frames", "32 Frames" }));
            // Elements is assigned once the list is complete, keeping Stacking before Value.
            Elements = elements;
        }
    }
}
