/*
 * Makes a gamma filter property, passing 0, 255, 100 and "Image".
 */
namespace ImageSource
{
    public class ICGammaProperty : ICFilterProperty
    {
        public ICGammaProperty(ICImageSource source)
           : base(source, PropertyID.Gamma, 0, 255, 100, "Image")
        {
        }
    }
}
