/*
 * Makes a saturation filter property, passing 0, 200, 64 and "Color" upward.
 */
namespace ImageSource
{
    public class ICSaturationProperty : ICFilterProperty
    {
        public ICSaturationProperty(ICImageSource source)
            : base(source, PropertyID.Saturation, 0, 200, 64, "Color")
        {
        }
    }
}
