using System;

namespace SatelliteMap
{
    /// <summary>
    /// Static class contains methods for angle calculations
    /// such as angular distance, compass points & conversion.
    /// </summary>
    public static class Angles
    {
        #region Angle Conversions
        /// <summary>
        /// Degree to Radian conversion.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double DegreeToRadian(double angle)
        {
            // The factor is pi/180 truncated to ten digits, so a round trip through RadianToDegree
            // drifts slightly, for example 180 degrees gives about 3.14159265 rather than Math.PI.
            return angle * 0.0174532925;
        }

        /// <summary>
        /// Radian to Degree conversion.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double RadianToDegree(double angle)
        {
            // The factor is 180/pi truncated to seven decimals, so conversions back and forth do
            // not return the exact input.
            return angle * 57.2957795;
        }
        #endregion

        #region Angular Distance
        /// <summary>
        /// Function calculates the angular distance between two angles.
        /// </summary>
        /// <param name="angle1"></param>
        /// <param name="angle2"></param>
        /// <returns></returns>
        public static double AngularDistance(double angle1, double angle2, bool degrees = false)
        {
            // Full circe as radiants & difference.
            double fullCircle = Math.PI * 2;
            // With degrees set, both angles must be in degrees; mixing units gives a wrong wrap.
            if (degrees) fullCircle = 360;
            // The result is signed and runs from angle1 to angle2, wrapped into [-half circle,
            // +half circle]; for example 350 to 10 degrees gives 20, not -340.
            var dif = angle2 - angle1;

            // Add/remove full circle to get the expected answer.
            if (dif > 0.5 * fullCircle)
            {
                return dif - fullCircle;
            }
            else if (dif < -0.5 * fullCircle)
            {
                return dif + fullCircle;
            }
            else
            {
                return dif;
            }
        }
        #endregion

        #region Antipodal Points

        /// <summary>
        /// Converts an angle to its antipodal equivalent on a circle.
        /// For example; 100 degrees -> 280 degrees
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double CircleAntiPode(double angle)
        {
            // Return antipodal angle
            if (angle > 0)
            {
                // Only a single half turn is added or removed, so inputs already in (-180, 180]
                // come back in the same range; 100 gives -80 and 0 gives 180.
                return angle - 180.0;
            }
            else
            {
                return angle + 180.0;
            }
        }


        public struct AngularPosition
        {
            public double elevation;
            public double azimuth;
            public AngularPosition(double el, double az)
            {
                elevation = el;
                azimuth = az;
            }
        }


        /// <summary>
        /// Converts an azimuth, elevation angles to its antipodal equivalent
        /// on the sphere. For example; rotating the point (0, 25) 180 degrees
        /// around the sphere returns the point (-25, 180).
        /// </summary>
        /// <param name="azimuth"></param>
        /// <param name="elevation"></param>
        /// <returns></returns>
        public static AngularPosition SphereAntiPode(double azimuth, double elevation)
        {
            // Azimuth
            var newAzimuth = CircleAntiPode(azimuth);

            // Elevation
            var newElevation = -elevation;

            // The constructor takes elevation first, the reverse of this method's parameter order.
            return new AngularPosition(newElevation, newAzimuth);
        }

        #endregion
        #region Orthodromic / Loxodromic

        /// Distance between two pairs of latitude/longitude given as Radianss.
        /// Return the distance in Degrees if specified.
        public static double OrthodromicDistance(double lat1, double lon1, double lat2, double lon2, double radius = 1, bool degrees = false)
        {
            // Convert to radians if arguments are degrees.
            if (degrees)
            {
                // Do conversion
                lat1 = DegreeToRadian(lat1);
                // Latitudes and longitudes are converted together, so all four inputs must share
                // the same unit.
                lat2 = DegreeToRadian(lat2);
                lon1 = DegreeToRadian(lon1);
                lon2 = DegreeToRadian(lon2);
            }

            var dLat = (lat2 - lat1) * 0.5;
            var dLon = (lon2 - lon1) * 0.5;

            // This is the haversine term; it stays within [0, 1] for valid latitudes, which keeps
            // both square roots real.
            var a = Math.Sin(dLat) * Math.Sin(dLat) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon) * Math.Sin(dLon);
            // Atan2 of sqrt(a) and sqrt(1 - a) keeps precision for tiny and near-antipodal
            // distances, where an arc sine or arc cosine would lose it.
            var b = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            // The result is the central angle times the radius, so with the default radius of 1 it
            // is in radians, whatever the degrees flag says.
            return radius * b;
        }

        #endregion
        #region Findings coordinates
        public static Tuple<double, double> FindHorizonLatitude(double pointLat, double pointLon, double newLon, double radius, double sphereRadius = 1, bool degrees = false)
        {

            if (degrees)
            {
                pointLat = DegreeToRadian(pointLat);
                pointLon = DegreeToRadian(pointLon);
                newLon = DegreeToRadian(newLon);
            }

            var c = 1 - Math.Cos(newLon - pointLon);

            // The radius is a ground distance along the sphere, so dividing by sphereRadius turns
            // it into a central angle before it is halved.
            var h = 2 * Math.Pow(Math.Sin(radius / (2 * sphereRadius)), 2) - 1;

            var d = Math.Sqrt(Square(c) * Square(Math.Cos(pointLat)) - 2 * c * Square(Math.Cos(pointLat)) + Square(Math.Sin(pointLat)) + Square(Math.Cos(pointLat)));

            // h is minus the cosine of that central angle. Atan2 gives the latitude on the
            // meridian newLon nearest the point, and the two latitudes lie either side of it; one
            // beyond 90 lies across the pole.
            var v = Math.Atan2(Math.Sin(pointLat), Math.Cos(pointLat) * (1 - c)) + Math.Acos(-h / d);
            var vv = Math.Atan2(Math.Sin(pointLat), Math.Cos(pointLat) * (1 - c)) - Math.Acos(-h / d);
            Console.WriteLine("Lat1: {0}, lat2: {1}", RadianToDegree(v), RadianToDegree(vv));

            // Both values are returned in degrees even when the inputs were given in radians.
            return new Tuple<double, double>(RadianToDegree(v), RadianToDegree(vv));
        }
        public static Tuple<double, double> FindHorizonLongitudes(double pointLat, double pointLon, double newLat, double radius, double sphereRadius = 1)
        {

            // Unlike FindHorizonLatitude, the inputs are always taken as degrees, but radius and
            // sphereRadius must share one length unit.
            pointLat = DegreeToRadian(pointLat);
            pointLon = DegreeToRadian(pointLon);
            newLat = DegreeToRadian(newLat);

            var a = Square(Math.Sin(radius / (2 * sphereRadius)));
            var b = a - Haversine(newLat - pointLat);
            var c = a - Haversine(newLat + pointLat);

            // Dividing by the cosines becomes unbounded when either latitude is at a pole.
            var base2 = 2 * (b / (Math.Cos(newLat) * Math.Cos(pointLat)));
            var base1 = 1 - base2;
            // Clamping to 1 gives d = 0 when the circle does not reach newLat, so both longitudes
            // collapse to pointLon; values below -1 are not clamped and make Acos return NaN.
            if (base1 > 1) base1 = 1;
            var d = Math.Acos(base1);
            // The two longitudes are symmetric about pointLon and are not wrapped, so they can
            // fall outside the range -180 to 180.
            return new Tuple<double, double>(RadianToDegree(pointLon - d), RadianToDegree(pointLon + d));

        }

        #endregion

        /// <summary>
        /// Square(value) = value^2
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static double Square(double val)
        {
            return Math.Pow(val, 2);
        }
        #region Haverisina
        /// <summary>
        /// Haversin(angle) = (1-cos(angle))/2 
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static double Haversine(double value1, double value2)
        {
            var angularDistance = AngularDistance(value1, value2, false);
            return Haversine(angularDistance);
        }


        /// <summary>
        /// Haverisin(angle) = (1-cos(angle))/2 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Haversine(double value)
        {
            return (1 - Math.Cos(value)) / 2;
        }

        #endregion
        #region Horizon distance functions
        public static double HorizonDistance(double altitude, double radius = 6371)
        {
            // Altitude and radius must be in the same unit; the default radius is Earth's mean
            // radius in kilometres, so altitude is then in kilometres. This gives the
            // straight-line distance to the horizon.
            return Math.Sqrt((altitude) * (2 * radius + altitude));
        }
        public static double HorizonGroundDistance(double altitude, double radius = 6371)
        {
            // This gives the arc length along the surface to the horizon; at altitude 0 it is 0.
            return radius * Math.Acos(radius / (radius + altitude));
        }
        #endregion
    }
}
