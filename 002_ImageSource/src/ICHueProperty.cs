/*
 * Makes a hue filter property, passing -180, 180, 0 and "Color".
 */
namespace ImageSource
{
    public class ICHueProperty : ICFilterProperty
    {
        public ICHueProperty(ICImageSource source)
            : base(source, PropertyID.Hue, -180, 180, 0, "Color")
        {
        }
    }
}
