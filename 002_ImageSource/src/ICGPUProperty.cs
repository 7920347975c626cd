/*
 * Makes a GPU filter property in the "Application" group whose single element is a switch built
 * from the value element ID and given true.
 */
using System.Collections.Generic;

namespace ImageSource
{
    public class ICGPUProperty : ICFilterProperty
    {
        public ICGPUProperty(ICImageSource source)
            : base(source, PropertyID.GPU, "Application")
        {
            Elements = new List<ICPropertyElement>() { AddSwitchProperty(PropertyElementID.Value, true) };
        }
    }
}
