using One_Sgp4;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SatelliteMap
{
    /// <summary>
    /// Contains the satellite's TLE, trajectory and drawing settings.
    /// </summary>
    public class Satellite
    {
        /// <summary>
        /// Gets/sets Two Line Element(TLE)
        /// </summary>
        public Tle TLE { get; set; }

        /// <summary>
        /// Gets/sets bitmap image for the satellite used
        /// when drawing on a map.
        /// </summary>
        public Bitmap SatelliteIcon { get; set; }

        /// <summary>
        /// Gets/sets solid brush for the footprint.
        /// </summary>
        public Brush FootprintBrush { get; set; }

        /// <summary>
        /// Gets/sets brush for the footprint edges.
        /// </summary>
        public Brush FootprintEdgeBrush { get; set; }

        /// <summary>
        /// Gets/sets brush for drawing the orbit track.
        /// </summary>
        public Brush OrbitTrackBrush { get; set; }

        /// <summary>
        /// Gets/secs satellite name.
        /// </summary>
        public string SatelliteName { get; set; }

        /// <summary>
        /// Null until updateTrajectory runs; ClosestTimestamp dereferences it and assumes it is
        /// sorted by ascending timestamp.
        /// </summary>
        public List<Sgp4Data> Trajectory { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Satellite()
        {
            // setup brushes.
            FootprintBrush = new SolidBrush(Color.FromArgb(50, 0, 0,0));
            // The alpha values of 50 and 20 out of 255 keep the footprint and its edge translucent
            // over the map.
            FootprintEdgeBrush = new SolidBrush(Color.FromArgb(20, 0, 0, 0));

            // Orbit track brush
            OrbitTrackBrush = new SolidBrush(Color.Red);

            // Set default icon for the satellite
            SatelliteIcon = CircleBitMap(5);
        }

        public Bitmap CircleBitMap(double radius)
        {
            // Create the circle
            Bitmap myBitmap = new Bitmap((int)(2 * radius), (int)(2 * radius));

            // Get a graphics object from the image so that we can draw on it.
            using (Graphics g = Graphics.FromImage(myBitmap))
            {
                // Create a rectangle to bound our ellipse.
                Rectangle ellipseBounds = new Rectangle(0, 0,
                    (int)radius * 2, (int)radius * 2);

                // Draw the ellipse.
                g.FillEllipse(Brushes.LightGreen, ellipseBounds);
            }
            return myBitmap;
        }

        /// <summary>
        /// Sets satellite icon from specified path.
        /// </summary>
        /// <param name="path"></param>
        public void SetSatelliteIcon(string path)
        {
            // The bitmap keeps the file locked while it exists, and the previous icon is not
            // disposed.
            SatelliteIcon = new Bitmap(path);
        }



        /// <summary>
        /// Gets/sets TLE if name is given.
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        public void setTLE(String line1, String line2, String name = "")
        {
            if (name == "")
            {
                // An empty name is passed to the parser as null rather than as an empty string.
                TLE = ParserTLE.parseTle(line1, line2, null);
            }
            else
            {
                TLE = ParserTLE.parseTle(line1, line2, name);
            }
        }


        /// <summary>
        /// Returns next pass over the specified position.
        /// Use accuracy 1 or higher when finding pass over as
        /// 1 would pretty much be the same time..
        /// </summary>
        /// <param name="GroundStationPosition"></param>
        /// <param name="StartTime"></param>
        /// <returns></returns>
        public Pass GetNextOverPass(Coordinate GroundStationPosition, DateTime StartTime, int accuracy = 1)
        {
            // The passes are searched from StartTime with accuracy as the step and WGS-84
            // constants; the 2 is passed through to the library unchanged.
            var passes = SatFunctions.CalculatePasses(GroundStationPosition, TLE, new EpochTime(StartTime), accuracy, 2, Sgp4.wgsConstant.WGS_84);
            if (passes.Count > 0)
            {
                // A pass starting within accuracy + 2 seconds of StartTime is treated as the pass
                // already in progress, and the next one is returned, but only if there is a next
                // one.
                if (passes.First().getStartEpoch() < new EpochTime(StartTime.AddSeconds(accuracy + 2)) && passes.Count > 1)
                {
                    return passes[1];
                }
                else
                    return passes.First();
            }

            // No passes
            return null;
        }

        /// <summary>
        /// Checks if the satellite is visible at the specified time
        /// from the specified ground-station location.
        /// </summary>
        /// <param name="GroundStationPosition"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool IsVisible(Coordinate GroundStationPosition, DateTime time)
        {
            // Find the closets data to specified time without actually
            // calculating sgp4 data as it would be too time consuming.
            Sgp4Data sat = ClosestTimestamp(time);

            // Check if the satellite is visible given the information provided.
            return SatFunctions.isSatVisible(GroundStationPosition, 0, new EpochTime(time), sat);
        }


        public void updateTrajectory(EpochTime start, EpochTime stop, double step)
        {
            Sgp4 sgp4 = new Sgp4(TLE, Sgp4.wgsConstant.WGS_84);
            // Each call replaces the whole trajectory; it is not appended to.
            sgp4.runSgp4Cal(start, stop, step);
            Trajectory = sgp4.getResults();
        }

        public Sgp4Data ClosestTimestamp(DateTime time)
        {
            return ClosestTimestamp(new EpochTime(time));
        }
        /// <summary>
        /// Finds the closest two timestamps and interpolates the values given
        /// the time difference. Good for predictions.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public Sgp4Data ClosestTimestamp(EpochTime time)
        {
            // cannot find the sgp4 data if there is none
            if (Trajectory.Count == 0)
                return null;

            // Time is before all timestamps?
            if (Trajectory.First().getTimestamp() >= time)
            {
                return Trajectory.First();
            }
            // Time is after the last timestamp?
            else if (Trajectory.Last().getTimestamp() <= time)
            {
                return Trajectory.Last();
            }
            else
            {
                // Here we need to interpolate..
                Sgp4Data old = null;

                // Go through every satellite position.
                foreach (Sgp4Data sat in Trajectory)
                {
                    // Is the current position before the specified time?
                    if (sat.getTimestamp() < time)
                    {
                        // Remembers the last sample strictly before the requested time; because
                        // the first sample is earlier than time here, old is set before the else
                        // branch is reached.
                        old = sat;
                    }
                    else
                    {
                        // Ok now i can interpolate..
                        // time -> newest_closest_date (1->x)

                        double dif1 = time.toDateTime().Subtract(old.getTimestamp().toDateTime()).TotalMilliseconds;
                        double dif2 = sat.getTimestamp().toDateTime().Subtract(time.toDateTime()).TotalMilliseconds;

                        // weight2 is the fraction of the gap already elapsed; for example, 20 s
                        // after a sample in a 60 s gap gives weight2 = 1/3 and weight1 = 2/3.
                        double weight2 = dif1 / (dif1 + dif2);
                        double weight1 = 1 - weight2;

                        // Interpolate difference..
                        var output = InterpolateDataPoints(old, sat, weight1, weight2);

                        // Update the timestamp
                        output.setTimestamp(time);
                        return output;
                    }
                }
                // This is reached only if timestamps are out of order, since the bounds checks
                // above otherwise guarantee a return inside the loop.
                return null;
            }
        }


        /// <summary>
        /// Interpolate between two sgp4 data results given weights
        /// 
        /// Interpolated value = value_1 * weight1 + value2 * weight2;
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <param name="weight1"></param>
        /// <param name="weight2"></param>
        /// <returns></returns>
        private static Sgp4Data InterpolateDataPoints(Sgp4Data data1, Sgp4Data data2, double weight1, double weight2)
        {
            // At an exact endpoint the original object is returned as is, not a copy, so the
            // caller's setTimestamp changes the stored trajectory sample.
            if (weight1 == 0) return data2;
            else if (weight2 == 0) return data1;
            else
            {
                // Only the satellite number, position and velocity are carried over; every other
                // field of the new data keeps its default value.
                Sgp4Data output = new Sgp4Data(-1);
                output.setSatNumber(data1.getSatNumber());
                output.setX(Interpolate(data1.getX(), data2.getX(), weight1, weight2));
                output.setY(Interpolate(data1.getY(), data2.getY(), weight1, weight2));
                output.setZ(Interpolate(data1.getZ(), data2.getZ(), weight1, weight2));

                output.setXDot(Interpolate(data1.getXDot(), data2.getXDot(), weight1, weight2));
                output.setYDot(Interpolate(data1.getYDot(), data2.getYDot(), weight1, weight2));
                output.setZDot(Interpolate(data1.getZDot(), data2.getZDot(), weight1, weight2));

                return output;
            }
        }

        private static double Interpolate(double value1, double value2, double weight1, double weight2)
        {
            return (value1 * weight1 + value2 * weight2);
        }
    }
}
