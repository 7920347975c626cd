/*
 * Makes a contrast filter property, passing -100, 100, 0 and "Exposure" upward.
 */
namespace ImageSource
{
    public class ICContrastProperty : ICFilterProperty
    {
        public ICContrastProperty(ICImageSource source)
           : base(source, PropertyID.Contrast, -100, 100, 0, "Exposure")
        {
        }
    }
}
