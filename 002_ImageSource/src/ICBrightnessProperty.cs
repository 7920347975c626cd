/*
 * Makes a brightness filter property by passing -50, 50, 0 and "Exposure" upward.
 */
namespace ImageSource
{
    public class ICBrightnessProperty : ICFilterProperty
    {
        public ICBrightnessProperty(ICImageSource source)
           : base(source, PropertyID.Brightness, -50, 50, 0, "Exposure")
        {
        }
    }
}
