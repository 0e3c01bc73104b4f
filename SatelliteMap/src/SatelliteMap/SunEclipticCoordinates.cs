using System;

namespace SatelliteMap
{
    /// <summary>
    /// Where the sun stands over the Earth, from the usual low-precision formulas. The time is
    /// taken as UTC, and the results are in radians.
    /// </summary>
    public static class SunEclipticCoordinates
    {
        /// <summary>
        /// The sun's declination: about +23.4 degrees at the June solstice, -23.4 at the December one.
        /// </summary>
        public static double ApproximateSunDeclination(DateTime time)
        {
            // Days from J2000.0 (2000-01-01 12:00 UTC).
            double n = (time - new DateTime(2000, 1, 1, 12, 0, 0)).TotalDays;
            double meanLongitude = 280.460 + 0.9856474 * n;
            double meanAnomaly = Angles.DegreeToRadian(357.528 + 0.9856003 * n);
            double eclipticLongitude = Angles.DegreeToRadian(meanLongitude + 1.915 * Math.Sin(meanAnomaly) + 0.020 * Math.Sin(2 * meanAnomaly));
            double obliquity = Angles.DegreeToRadian(23.439 - 0.0000004 * n);
            return Math.Asin(Math.Sin(obliquity) * Math.Sin(eclipticLongitude));
        }

        /// <summary>
        /// The longitude where it is noon: 0 at 12:00 UTC, 90 degrees east at 06:00 UTC, west
        /// negative, within -180 to 180 degrees.
        /// </summary>
        public static double SunHourAngle(DateTime time)
        {
            return Angles.DegreeToRadian((12 - time.TimeOfDay.TotalHours) * 15);
        }
    }
}
