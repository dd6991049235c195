/*
 * Maps between MIDI-style note numbers and note names for WPF bindings. Convert splits a number
 * into pitch class and octave. ConvertBack and IsNoteName share ToNoteNumber, which parses a name
 * back to a number.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorvonia.Windows.Data
{
    /// <summary>
    /// Converts a note number 0..127 to its name and back: 0 is "C-1", 60 is "C4", 61 is "C#4" and
    /// 127 is "G9".
    /// </summary>
    public class NoteNameValueConverter : IValueConverter
    {
        private static readonly string[] Names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int noteNumber = System.Convert.ToInt32(value);
            // n % 12 picks the name and n / 12 - 1 the octave. For 61 that gives index 1 and
            // octave 4, so "C#4". The input must not be negative, or the index falls outside
            // Names.
            return Names[noteNumber % 12] + (noteNumber / 12 - 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a boxed -1 when the text is null or names no note.
            return ToNoteNumber(value as string);
        }

        public static bool IsNoteName(string text)
        {
            return 0 <= ToNoteNumber(text);
        }

        /// <summary>
        /// Returns -1 for text that names no note in 0..127.
        /// </summary>
        private static int ToNoteNumber(string text)
        {
            text = text?.Trim() ?? "";
            // Tries each name from B down to C, and the first whose remainder parses as an octave
            // wins. For "C#4", plain "C" cannot match, because "#4" does not parse.
            for (int name = Names.Length - 1; 0 <= name; name--)
            {
                // Matching ignores case, and only a sign may come before the digits. So "C 4"
                // fails, while "C-1" and "c+4" pass.
                if (text.StartsWith(Names[name], StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(text.Substring(Names[name].Length), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int octave)
                    && -1 <= octave && octave <= 9)
                {
                    // Example: "G9" gives (9 + 1) * 12 + 7 = 127, while "G#9" gives 128 and is
                    // rejected on the next line.
                    int noteNumber = (octave + 1) * 12 + name;
                    return noteNumber <= 127 ? noteNumber : -1;
                }
            }
            return -1;
        }
    }
}
