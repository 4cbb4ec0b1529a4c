/*
 * Holds shared static save state (the EasyStorage save device plus file and container names) and
 * parsing helpers that turn saved option strings into floats, ints and booleans, mapping null to 0
 * or false.
 */
using System;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;

namespace HeightmapCollision
{
    public class Global
    {
        /// <summary>
        /// Static and not assigned in this class, so it must be set before any save or load code
        /// uses it.
        /// </summary>
        public static IAsyncSaveDevice SaveDevice;

        public static string fileName_options = "YourGame_Options";
        public static string containerName = "YourGame_Save";

        public static float ParseFloat(string val)
        {
            // safety to return a float if a value was left out of the vector string e.g. <0,0> for a vector2 (rather than <0,0,0>)
            if (val == null)
            {
                return 0;
            }
            // The invariant culture makes "1.5" parse the same whatever the system locale is;
            // malformed text still throws FormatException.
            return Single.Parse(val, CultureInfo.InvariantCulture);
        }
        public static int ParseInt(string val)
        {
            // safety to return an int if a value was left out
            if (val == null)
            {
                return 0;
            }

            return Int32.Parse(val, CultureInfo.InvariantCulture);
        }
        public static bool ParseBool(string val)
        {
            if (val == null)
            {
                return false;
            }
            // Boolean.Parse accepts "true" or "false" in any letter case and throws
            // FormatException on anything else.
            return Boolean.Parse(val);
        }
    }
}
