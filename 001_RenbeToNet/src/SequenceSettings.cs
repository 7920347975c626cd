using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace RenbeTo.Net
{
    /// <summary>
    /// One optional part of an image sequence file name, added after the prefix when Enabled.
    /// </summary>
    public class SequenceSettingsAttribute
    {
        /// <summary>
        /// What a file name part can show.
        /// </summary>
        public enum AttributeKind
        {
            /// <summary>The frame counter.</summary>
            Counter,
            /// <summary>The date of the snap, yyyyMMdd.</summary>
            Date,
            /// <summary>The time of the snap, HHmmss.</summary>
            Time
        }

        /// <summary>
        /// What this part shows.
        /// </summary>
        public AttributeKind Kind { get; set; }

        /// <summary>
        /// Whether the part is added to file names.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The part's text for the next file: the counter given, or the current date or time.
        /// </summary>
        public string Update(string counter)
        {
            switch (Kind)
            {
                case AttributeKind.Date:
                    return DateTime.Now.ToString("yyyyMMdd");
                case AttributeKind.Time:
                    return DateTime.Now.ToString("HHmmss");
                default:
                    return counter;
            }
        }
    }

    /// <summary>
    /// Settings of timed image sequences, kept between runs.
    /// </summary>
    public class SequenceSettings
    {
        /// <summary>
        /// Key that snaps one sequence image while the live view has the focus.
        /// </summary>
        public Keys HotKey { get; set; } = Keys.F5;
        /// <summary>
        /// Minutes part of the interval between two snaps.
        /// </summary>
        public int IntervallMinutes { get; set; }
        /// <summary>
        /// Seconds part of the interval between two snaps.
        /// </summary>
        public int IntervallSeconds { get; set; } = 10;
        /// <summary>
        /// Whether the sequence ends after EndAfterFrames snaps.
        /// </summary>
        public bool EndAfterFramesEnabled { get; set; }
        /// <summary>
        /// Number of snaps after which the sequence ends.
        /// </summary>
        public int EndAfterFrames { get; set; } = 10;
        /// <summary>
        /// Whether the sequence ends after EndAfterMinutes and EndAfterSeconds.
        /// </summary>
        public bool EndAfterIntervallEnabled { get; set; }
        /// <summary>
        /// Minutes part of the time after which the sequence ends.
        /// </summary>
        public int EndAfterMinutes { get; set; } = 1;
        /// <summary>
        /// Seconds part of the time after which the sequence ends.
        /// </summary>
        public int EndAfterSeconds { get; set; }
        /// <summary>
        /// Start of every file name.
        /// </summary>
        public string FilenamePrefix { get; set; } = "Image";
        /// <summary>
        /// Folder the images are written to.
        /// </summary>
        public string TargetDir { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        /// <summary>
        /// File name parts after the prefix, in order. An array, so reading the settings file
        /// replaces these defaults instead of adding to them.
        /// </summary>
        public SequenceSettingsAttribute[] Attributes { get; set; } = new SequenceSettingsAttribute[]
        {
            new SequenceSettingsAttribute() { Kind = SequenceSettingsAttribute.AttributeKind.Counter, Enabled = true },
            new SequenceSettingsAttribute() { Kind = SequenceSettingsAttribute.AttributeKind.Date },
            new SequenceSettingsAttribute() { Kind = SequenceSettingsAttribute.AttributeKind.Time },
        };
        /// <summary>
        /// Format the images are written in.
        /// </summary>
        [XmlIgnore]
        public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
        /// <summary>
        /// ImageFormat by its name (Png, Jpeg, Bmp, Tiff...), the form it is stored in.
        /// </summary>
        public string ImageFormatName
        {
            get { return ImageFormat.ToString(); }
            set { ImageFormat = (ImageFormat)typeof(ImageFormat).GetProperty(value).GetValue(null, null); }
        }
    }
}
