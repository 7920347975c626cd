using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PluginMeasurement
{
    /// <summary>
    /// Length units a configuration can measure in.
    /// </summary>
    public enum MeasurementUnit
    {
        Pixel,
        Nanometer,
        Micrometer,
        Millimeter,
        Centimeter,
        Inch
    }

    /// <summary>
    /// Unit texts.
    /// </summary>
    public static class MeasurementUnitExtensions
    {
        /// <summary>
        /// The unit's symbol as shown with the values ("mm", "µm", "px").
        /// </summary>
        public static string ToFriendlyString(this MeasurementUnit unit)
        {
            switch (unit)
            {
                case MeasurementUnit.Nanometer: return "nm";
                case MeasurementUnit.Micrometer: return "µm";
                case MeasurementUnit.Millimeter: return "mm";
                case MeasurementUnit.Centimeter: return "cm";
                case MeasurementUnit.Inch: return "in";
                default: return "px";
            }
        }
    }

    /// <summary>
    /// One microscope configuration: a name, the unit and the calibrated scale, and the
    /// magnifications it offers.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Name shown in the host's configuration list.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Unit of the shown values.
        /// </summary>
        public MeasurementUnit Unit { get; set; }

        /// <summary>
        /// Data pixels per unit at a magnification of 1.
        /// </summary>
        public float Scale { get; set; }

        /// <summary>
        /// The magnifications ("5x", "10x", ...).
        /// </summary>
        public List<string> ZoomFactors { get; set; }

        /// <summary>
        /// The selected magnification.
        /// </summary>
        public string SelectedZoomFactor { get; set; }
    }

    /// <summary>
    /// The configurations and the name of the selected one, as kept between runs.
    /// </summary>
    public class MeasurementConfig
    {
        /// <summary>
        /// All configurations.
        /// </summary>
        public List<Configuration> Configurations { get; set; }

        /// <summary>
        /// Name of the selected configuration.
        /// </summary>
        public string Selected { get; set; }

        /// <summary>
        /// The selected configuration (the first when Selected names none).
        /// </summary>
        [XmlIgnore]
        public Configuration SelectedConfiguration
        {
            get
            {
                return Configurations.FirstOrDefault(c => c.Name == Selected) ?? Configurations[0];
            }
        }

        /// <summary>
        /// The configuration used before any calibration: values in pixels.
        /// </summary>
        public static MeasurementConfig CreateDefault()
        {
            var c = new Configuration()
            {
                Name = "Default",
                Unit = MeasurementUnit.Pixel,
                Scale = 1.0f,
                ZoomFactors = new List<string>() { "1x" },
                SelectedZoomFactor = "1x"
            };
            return new MeasurementConfig() { Configurations = new List<Configuration>() { c }, Selected = c.Name };
        }
    }
}
