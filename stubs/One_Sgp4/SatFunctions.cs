// Stand-in for the One_Sgp4 library, which the NuGet registry here does not serve. It holds only
// what SatelliteMap calls, and propagates with plain Kepler motion instead of SGP4.
using System;
using System.Collections.Generic;

namespace One_Sgp4
{
    public class Pass
    {
        private readonly EpochTime start;

        public Pass(EpochTime start)
        {
            this.start = start;
        }

        public EpochTime getStartEpoch() { return start; }
    }

    public static class SatFunctions
    {
        /// <summary>
        /// The point under the satellite, with its height over a spherical Earth.
        /// </summary>
        public static Coordinate calcSatSubPoint(EpochTime time, Sgp4Data data, Sgp4.wgsConstant id)
        {
            double x = data.getX(), y = data.getY(), z = data.getZ();
            double longitude = (Math.Atan2(y, x) - time.Gmst()) * 180 / Math.PI;
            longitude = ((longitude % 360) + 540) % 360 - 180;
            double latitude = Math.Atan2(z, Math.Sqrt(x * x + y * y)) * 180 / Math.PI;
            double height = Math.Sqrt(x * x + y * y + z * z) - Sgp4.EarthRadius(id);
            return new Coordinate(latitude, longitude, height);
        }

        public static bool isSatVisible(Coordinate position, double minElevation, EpochTime time, Sgp4Data data)
        {
            return Elevation(position, time, data, Sgp4.wgsConstant.WGS_84) > minElevation;
        }

        /// <summary>
        /// Steps accuracy seconds from start over the given days; a pass starts where the
        /// elevation rises above zero, or at start when the satellite is already up.
        /// </summary>
        public static List<Pass> CalculatePasses(Coordinate position, Tle tle, EpochTime start, int accuracy, int days, Sgp4.wgsConstant constant)
        {
            List<Pass> passes = new List<Pass>();
            bool up = false;
            DateTime end = start.toDateTime().AddDays(days);
            for (DateTime t = start.toDateTime(); t <= end; t = t.AddSeconds(accuracy))
            {
                EpochTime time = new EpochTime(t);
                bool nowUp = Elevation(position, time, Sgp4.Propagate(tle, time, constant), constant) > 0;
                if (nowUp && !up)
                {
                    passes.Add(new Pass(time));
                }
                up = nowUp;
            }
            return passes;
        }

        /// <summary>
        /// The satellite's elevation in degrees over the horizon of a ground position.
        /// </summary>
        private static double Elevation(Coordinate position, EpochTime time, Sgp4Data data, Sgp4.wgsConstant constant)
        {
            double lat = Sgp4.Radians(position.getLatitude());
            double lon = Sgp4.Radians(position.getLongitude());
            double r = Sgp4.EarthRadius(constant) + position.getHeight();
            double[] up = { Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat) };

            // The satellite turned from the inertial frame into the Earth-fixed one.
            double theta = time.Gmst();
            double sx = data.getX() * Math.Cos(theta) + data.getY() * Math.Sin(theta);
            double sy = -data.getX() * Math.Sin(theta) + data.getY() * Math.Cos(theta);
            double[] range = { sx - r * up[0], sy - r * up[1], data.getZ() - r * up[2] };

            double distance = Math.Sqrt(range[0] * range[0] + range[1] * range[1] + range[2] * range[2]);
            double sinElevation = (range[0] * up[0] + range[1] * up[1] + range[2] * up[2]) / distance;
            return Math.Asin(sinElevation) * 180 / Math.PI;
        }
    }
}
