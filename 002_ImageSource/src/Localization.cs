/*
 * Serves the part's English display texts through a ResourceManager subclass whose GetString
 * overrides read a fixed in-memory dictionary. Callers such as ToFriendlyString ask for a key and
 * use their own fallback text when the answer is null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace ImageSource
{
    /// <summary>
    /// The part's texts (English), reached through a ResourceManager as the localisation code
    /// expects.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Keys are a prefix plus an enum name, matched case-sensitively, so both spellings of some
        /// IDs (VideoFormat and Videoformat) are listed with the same text.
        /// </summary>
        static readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "Import_Image", "Import Image" },

            { "PropertyIDStr_BinningSkipping", "Binning" },
            { "PropertyIDStr_VideoFormat", "Video Format" },
            { "PropertyIDStr_Videoformat", "Video Format" },
            { "PropertyIDStr_Framerate", "Frame Rate" },
            { "PropertyIDStr_FrameRate", "Frame Rate" },
            { "PropertyIDStr_InputChannel", "Input Channel" },
            { "PropertyIDStr_VideoNorm", "Video Norm" },
            { "PropertyIDStr_Videonorm", "Video Norm" },
            { "PropertyIDStr_WhiteBalance", "White Balance" },
            { "PropertyIDStr_MultiFrameOutputMode", "Multi Frame Output" },
            { "PropertyIDStr_ToneMapping", "Tone Mapping" },
            { "PropertyIDStr_Highlightreduction", "Highlight Reduction" },

            { "PropertyElementIDStr_Value", "Value" },
            { "PropertyElementIDStr_Auto", "Auto" },
            { "PropertyElementIDStr_Auto_Reference", "Auto Reference" },
            { "PropertyElementIDStr_One_Push", "One Push" },
            { "PropertyElementIDStr_White_Balance_Red", "Red" },
            { "PropertyElementIDStr_White_Balance_Green", "Green" },
            { "PropertyElementIDStr_White_Balance_Blue", "Blue" },
        };

        static readonly ResourceManager _resourceManager = new StringResourceManager();

        /// <summary>The part's texts; GetString gives null for an unknown key.</summary>
        public static ResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        /// <summary>
        /// Only the two GetString overloads are replaced; every other ResourceManager member keeps
        /// its base behaviour.
        /// </summary>
        class StringResourceManager : ResourceManager
        {
            public override string GetString(string name)
            {
                // Passes a null culture, so both overloads give the same text.
                return GetString(name, null);
            }

            public override string GetString(string name, CultureInfo culture)
            {
                // The culture is ignored, so every culture gets the English text.
                // "PropertyIDStr_Gain" is absent and gives null, so ToFriendlyString spaces the
                // enum name instead. A null name throws from TryGetValue.
                string text;
                return _strings.TryGetValue(name, out text) ? text : null;
            }
        }
    }
}
