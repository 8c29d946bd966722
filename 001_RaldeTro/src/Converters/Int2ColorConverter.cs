/*
 * Holds the fixed speaker palette that a speaker's colour number indexes into.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace RaldeTro.Converters
{
    /// <summary>
    /// 说话人颜色：说话人的颜色序号对表长取模后的颜色
    /// </summary>
    public class Int2ColorConverter
    {
        /// <summary>
        /// Eight entries, so colour numbers 0 to 7 from GetOrCreateRole map directly and number 8
        /// wraps back to the first entry.
        /// </summary>
        public static List<Color> userColors = new List<Color>
        {
            Color.FromRgb(0x0A, 0x59, 0xF7),
            Color.FromRgb(0xE8, 0x40, 0x26),
            Color.FromRgb(0x00, 0x9B, 0x74),
            Color.FromRgb(0x8A, 0x4B, 0xD9),
            Color.FromRgb(0xED, 0x6F, 0x21),
            Color.FromRgb(0x17, 0x9F, 0xC9),
            Color.FromRgb(0xD9, 0x3A, 0x8C),
            Color.FromRgb(0x6B, 0x8E, 0x23)
        };
    }
}
