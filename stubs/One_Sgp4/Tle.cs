// Stand-in for the One_Sgp4 library, which the NuGet registry here does not serve. It holds only
// what SatelliteMap calls, and propagates with plain Kepler motion instead of SGP4.
using System;
using System.Globalization;

namespace One_Sgp4
{
    /// <summary>
    /// The orbital elements of a two-line element set; angles in degrees, mean motion in
    /// revolutions a day.
    /// </summary>
    public class Tle
    {
        internal int satNumber;
        internal DateTime epoch;
        internal double inclination;
        internal double rightAscension;
        internal double eccentricity;
        internal double argumentOfPerigee;
        internal double meanAnomaly;
        internal double meanMotion;
    }

    public static class ParserTLE
    {
        public static Tle parseTle(string line1, string line2, string name)
        {
            // The epoch is YYDDD.DDDDDDDD: two-digit year (57 to 99 are 19xx) and day of the year.
            int year = (int)Field(line1, 18, 2);
            year += year < 57 ? 2000 : 1900;
            return new Tle
            {
                satNumber = (int)Field(line1, 2, 5),
                epoch = new DateTime(year, 1, 1).AddDays(Field(line1, 20, 12) - 1),
                inclination = Field(line2, 8, 8),
                rightAscension = Field(line2, 17, 8),
                // The eccentricity's leading decimal point is implied.
                eccentricity = Field(line2, 26, 7) * 1e-7,
                argumentOfPerigee = Field(line2, 34, 8),
                meanAnomaly = Field(line2, 43, 8),
                meanMotion = Field(line2, 52, 11)
            };
        }

        private static double Field(string line, int start, int length)
        {
            return double.Parse(line.Substring(start, length).Trim(), CultureInfo.InvariantCulture);
        }
    }
}
