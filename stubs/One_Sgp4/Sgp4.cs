// Stand-in for the One_Sgp4 library, which the NuGet registry here does not serve. It holds only
// what SatelliteMap calls, and propagates with plain Kepler motion instead of SGP4.
using System;
using System.Collections.Generic;

namespace One_Sgp4
{
    public class Sgp4
    {
        public enum wgsConstant { wgs72, WGS_84 }

        private readonly Tle tle;
        private readonly wgsConstant constant;
        private readonly List<Sgp4Data> results = new List<Sgp4Data>();

        public Sgp4(Tle tle, wgsConstant constant)
        {
            this.tle = tle;
            this.constant = constant;
        }

        /// <summary>
        /// Positions from start to stop, both included, every step minutes.
        /// </summary>
        public void runSgp4Cal(EpochTime start, EpochTime stop, double step)
        {
            results.Clear();
            for (DateTime t = start.toDateTime(); t <= stop.toDateTime(); t = t.AddMinutes(step))
            {
                results.Add(Propagate(tle, new EpochTime(t), constant));
            }
        }

        public List<Sgp4Data> getResults()
        {
            return results;
        }

        /// <summary>
        /// The Earth's gravitational parameter in km^3/s^2.
        /// </summary>
        internal static double Mu(wgsConstant constant)
        {
            return constant == wgsConstant.wgs72 ? 398600.8 : 398600.5;
        }

        /// <summary>
        /// The Earth's equatorial radius in km.
        /// </summary>
        internal static double EarthRadius(wgsConstant constant)
        {
            return constant == wgsConstant.wgs72 ? 6378.135 : 6378.137;
        }

        /// <summary>
        /// Two-body Kepler motion from the TLE epoch, in an Earth-centred inertial frame (km, km/s).
        /// </summary>
        internal static Sgp4Data Propagate(Tle tle, EpochTime time, wgsConstant constant)
        {
            double mu = Mu(constant);
            double e = tle.eccentricity;
            double n = tle.meanMotion * 2 * Math.PI / 86400;
            double a = Math.Pow(mu / (n * n), 1.0 / 3);
            double seconds = (time.toDateTime() - tle.epoch).TotalSeconds;
            double meanAnomaly = Radians(tle.meanAnomaly) + n * seconds;

            // Kepler's equation E - e sin E = M, by Newton's method.
            double E = meanAnomaly;
            for (int i = 0; i < 10; i++)
            {
                E -= (E - e * Math.Sin(E) - meanAnomaly) / (1 - e * Math.Cos(E));
            }
            double nu = 2 * Math.Atan2(Math.Sqrt(1 + e) * Math.Sin(E / 2), Math.Sqrt(1 - e) * Math.Cos(E / 2));
            double r = a * (1 - e * Math.Cos(E));
            double speed = Math.Sqrt(mu / (a * (1 - e * e)));

            // In the orbit's plane, x towards the perigee.
            double px = r * Math.Cos(nu), py = r * Math.Sin(nu);
            double vx = -speed * Math.Sin(nu), vy = speed * (e + Math.Cos(nu));

            double O = Radians(tle.rightAscension), inc = Radians(tle.inclination), w = Radians(tle.argumentOfPerigee);
            double r11 = Math.Cos(O) * Math.Cos(w) - Math.Sin(O) * Math.Sin(w) * Math.Cos(inc);
            double r12 = -Math.Cos(O) * Math.Sin(w) - Math.Sin(O) * Math.Cos(w) * Math.Cos(inc);
            double r21 = Math.Sin(O) * Math.Cos(w) + Math.Cos(O) * Math.Sin(w) * Math.Cos(inc);
            double r22 = -Math.Sin(O) * Math.Sin(w) + Math.Cos(O) * Math.Cos(w) * Math.Cos(inc);
            double r31 = Math.Sin(w) * Math.Sin(inc);
            double r32 = Math.Cos(w) * Math.Sin(inc);

            Sgp4Data data = new Sgp4Data(tle.satNumber);
            data.setTimestamp(time);
            data.setX(r11 * px + r12 * py);
            data.setY(r21 * px + r22 * py);
            data.setZ(r31 * px + r32 * py);
            data.setXDot(r11 * vx + r12 * vy);
            data.setYDot(r21 * vx + r22 * vy);
            data.setZDot(r31 * vx + r32 * vy);
            return data;
        }

        internal static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }

    /// <summary>
    /// A satellite's position (km) and velocity (km/s) in the inertial frame at a moment.
    /// </summary>
    public class Sgp4Data
    {
        private int satNumber;
        private EpochTime timestamp;
        private double x, y, z, xDot, yDot, zDot;

        public Sgp4Data(int satNumber)
        {
            this.satNumber = satNumber;
        }

        public int getSatNumber() { return satNumber; }
        public void setSatNumber(int value) { satNumber = value; }
        public EpochTime getTimestamp() { return timestamp; }
        public void setTimestamp(EpochTime value) { timestamp = value; }
        public double getX() { return x; }
        public void setX(double value) { x = value; }
        public double getY() { return y; }
        public void setY(double value) { y = value; }
        public double getZ() { return z; }
        public void setZ(double value) { z = value; }
        public double getXDot() { return xDot; }
        public void setXDot(double value) { xDot = value; }
        public double getYDot() { return yDot; }
        public void setYDot(double value) { yDot = value; }
        public double getZDot() { return zDot; }
        public void setZDot(double value) { zDot = value; }
    }
}
