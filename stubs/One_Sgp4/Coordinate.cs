// Stand-in for the One_Sgp4 library, which the NuGet registry here does not serve. It holds only
// what SatelliteMap calls, and propagates with plain Kepler motion instead of SGP4.
using System;

namespace One_Sgp4
{
    /// <summary>
    /// A point over the Earth: latitude and longitude in degrees, height in km.
    /// </summary>
    public class Coordinate
    {
        private readonly double latitude;
        private readonly double longitude;
        private readonly double height;

        public Coordinate(double latitude, double longitude, double height)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.height = height;
        }

        public double getLatitude() { return latitude; }
        public double getLongitude() { return longitude; }
        public double getHeight() { return height; }
    }

    /// <summary>
    /// A moment in UTC.
    /// </summary>
    public class EpochTime
    {
        private readonly DateTime time;

        public EpochTime(DateTime time)
        {
            this.time = time;
        }

        public DateTime toDateTime() { return time; }

        /// <summary>
        /// Greenwich mean sidereal time in radians.
        /// </summary>
        internal double Gmst()
        {
            double days = (time - new DateTime(2000, 1, 1, 12, 0, 0)).TotalDays;
            double degrees = (280.46061837 + 360.98564736629 * days) % 360;
            return degrees * Math.PI / 180;
        }

        public static bool operator <(EpochTime a, EpochTime b) { return a.time < b.time; }
        public static bool operator >(EpochTime a, EpochTime b) { return a.time > b.time; }
        public static bool operator <=(EpochTime a, EpochTime b) { return a.time <= b.time; }
        public static bool operator >=(EpochTime a, EpochTime b) { return a.time >= b.time; }
    }
}
