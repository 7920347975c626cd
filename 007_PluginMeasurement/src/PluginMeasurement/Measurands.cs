
namespace PluginMeasurement
{
    /// <summary>
    /// An object that measures something and shows its values in its label.
    /// </summary>
    public interface IMeasurand
    {
    }

    /// <summary>
    /// An area in square units of the selected configuration.
    /// </summary>
    public interface IAreaValue
    {
        /// <summary>
        /// Area in square units.
        /// </summary>
        float Area { get; }
    }

    /// <summary>
    /// An object whose label shows its area.
    /// </summary>
    public interface IAreaMeasurand : IAreaValue
    {
    }

    /// <summary>
    /// An object whose label shows its perimeter.
    /// </summary>
    public interface IPerimeterMeasurand
    {
        /// <summary>
        /// Perimeter in units.
        /// </summary>
        float Perimeter { get; }
    }

    /// <summary>
    /// An object whose label shows a radius.
    /// </summary>
    public interface IRadiusMeasurand
    {
        /// <summary>
        /// Radius in units.
        /// </summary>
        float Radius { get; }
    }

    /// <summary>
    /// An object whose label shows a diameter.
    /// </summary>
    public interface IDiameterMeasurand
    {
        /// <summary>
        /// Diameter in units.
        /// </summary>
        float Diameter { get; }
    }

    /// <summary>
    /// A circle in data coordinates.
    /// </summary>
    public interface ICircle
    {
    }

    /// <summary>
    /// An object whose label shows an angle.
    /// </summary>
    public interface IAngleMeasurand
    {
        /// <summary>
        /// Angle in degrees.
        /// </summary>
        float Angle { get; }
    }

    /// <summary>
    /// An object whose label shows the length of an arc.
    /// </summary>
    public interface IArcLength
    {
        /// <summary>
        /// Arc length in units.
        /// </summary>
        float Length { get; }
    }

    /// <summary>
    /// The X side of a hardness indentation.
    /// </summary>
    public interface IHardnessMeasurandX
    {
    }

    /// <summary>
    /// The Y side of a hardness indentation.
    /// </summary>
    public interface IHardnessMeasurandY
    {
    }

    /// <summary>
    /// A rectangle whose label shows its width and height.
    /// </summary>
    public interface IRectMeasurand
    {
        /// <summary>
        /// Width in units.
        /// </summary>
        float Width { get; }

        /// <summary>
        /// Height in units.
        /// </summary>
        float Height { get; }
    }
}
