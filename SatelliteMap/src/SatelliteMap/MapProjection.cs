using One_Sgp4;
using System;

namespace SatelliteMap
{
    /// <summary>
    /// This static class contains projection method implementations
    /// to project world map coordinates (lat, lon) to map point
    /// ins a specified area (x, y)
    /// </summary>
    public static class MapProjection
    {
        public struct MapPosition
        {
            public double x;
            public double y;

            public MapPosition(double _x, double _y)
            {
                this.x = _x;
                this.y = _y;
            }
        }

        public struct Container
        {
            public int x;
            public int y;
            public int Width;
            public int Height;

            public Container(int x, int y, int width, int height)
            {
                this.x = x;
                this.y = y;
                this.Width = width;
                this.Height = height;
            }
        }


        /// <summary>
        /// These static bounds are shared by every caller and are neither set nor read in this
        /// class.
        /// </summary>
        public static double LowestX;
        public static double LowestY;
        public static double HighestX;
        public static double HighestY;

        #region Equirectangular Projection

        /// <summary>
        /// Equirectangular projection.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="mapWidth"></param>
        /// <param name="mapHeight"></param>
        /// <returns></returns>
        public static MapPosition EquirectangularProjection(Coordinate pos, double mapWidth, double mapHeight)
        {
            // Longitude -180 maps to x = 0 and +180 to mapWidth; y is flipped so that latitude +90
            // is at the top (y = 0).
            return new MapPosition
            {
                x = Proportion(pos.getLongitude() + 180, 360, mapWidth),
                y = mapHeight - Proportion(pos.getLatitude() + 90, 180, mapHeight)
            };
        }


        /// <summary>
        /// InverseEquirectangularProjection
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="mapWidth"></param>
        /// <param name="mapHeight"></param>
        /// <returns></returns>
        public static Coordinate InverseEquirectangularProjection(MapPosition pos, double mapWidth, double mapHeight)
        {
            // Calculate lontitude
            var longitude = Proportion(pos.x, mapWidth, 360) - 180;

            // Calculate latitude
            var latitude = Proportion(mapHeight - pos.y, mapHeight, 180) - 90;

            // Create map coordinate.
            return new Coordinate(latitude, longitude, 0);
        }
        #endregion

        #region Cylindrical Projection


        /// <summary>
        /// Lambert equal-area style: y is linear in sin(latitude), so the rows crowd together
        /// toward the poles.
        /// </summary>
        public static MapPosition CylindricalProjection(Coordinate pos, double mapWidth, double mapHeight)
        {
            MapPosition coord;

            // Calculate longitude
            var lon = pos.getLongitude();

            // Latitude
            var lat = Math.Sin(Angles.DegreeToRadian(pos.getLatitude()));

            var x = Proportion(lon + 180, 360, mapWidth);
            // sin(lat) lies in [-1, 1]; shifting it by 1 gives [0, 2], which is then scaled to the
            // map height.
            var y = mapHeight - Proportion(lat + 1, 2, mapHeight);

            coord = new MapPosition
            {
                x = x,
                y = y
            };
            return coord;
        }


        public static Coordinate InverseCylindricalProjection(MapPosition pos, double mapWidth, double mapHeight)
        {
            // Calculate lontitude
            var longitude = Proportion(pos.x, mapWidth, 360) - 180;

            // Calculate sinus lat (lat = asin( proportion/2 -1 ) )
            var sinLatitude = Proportion(mapHeight - pos.y, mapHeight, 2) - 1;

            // Very important in this method
            var latitude = Angles.RadianToDegree(Math.Asin(sinLatitude));

            // Create map coordinate.
            return new Coordinate(latitude, longitude, 0);
        }
        #endregion

        #region Bonne Projection


        /// <summary>
        /// Bonne projection
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static MapPosition BonneProjection(Coordinate pos, double mapWidth, double mapHeight, double standardParallel = 45, double centralMeridian = 0)
        {
            // Convert to radian coordinates
            pos = ConvertToRadianCoordinate(pos);

            // convert central latitude and meridia to radian
            standardParallel = Angles.DegreeToRadian(standardParallel);
            // The standard parallel must not be 0, because 1/tan(0) is infinite and the projection
            // breaks down.
            centralMeridian = Angles.DegreeToRadian(centralMeridian);

            // Bonne projection
            // Calculate rho
            var rho = 1 / Math.Tan(standardParallel) + standardParallel - pos.getLatitude();

            // Calculate E
            var E = (pos.getLongitude() - centralMeridian) * Math.Cos(pos.getLatitude()) / rho;

            // Bonne keeps the arcs concentric around a point at distance cot(standardParallel)
            // from the standard parallel; E is the angle along each arc.
            var x = rho * Math.Sin(E);
            var y = 1 / Math.Tan(standardParallel) - rho * Math.Cos(E);

            // The plane is mapped from the window [-pi/2, pi/2] in both axes, so points projected
            // outside it land off the map.
            MapPosition output = new MapPosition
            {
                x = Proportion(x + Math.PI / 2, Math.PI, mapWidth),
                y = mapHeight - Proportion(y + Math.PI / 2, Math.PI, mapHeight)
            };
            return output;

        }

        public static Coordinate InverseBonneProjection(MapPosition pos, double mapWidth, double mapHeight, double standardParallel = 45, double centralMeridian = 0)
        {

            standardParallel = Angles.DegreeToRadian(standardParallel);
            centralMeridian = Angles.DegreeToRadian(centralMeridian);

            var x = Proportion(pos.x, mapWidth, Math.PI) - Math.PI / 2;
            var y = Proportion(mapHeight - pos.y, mapHeight, Math.PI) - Math.PI / 2;
            // Math.Sign of the parallel gives the correct branch for standard parallels in the
            // southern hemisphere, here and in the arc angle below.
            var rho = Math.Sign(standardParallel) * Math.Sqrt(x * x + Math.Pow(cot(standardParallel) - y, 2));
            var latitude = cot(standardParallel) + standardParallel - rho;
            // When x and cot(standardParallel) - y are both 0, at the cone apex, Atan2 gives 0, so
            // the longitude is the central meridian.
            var longitude = centralMeridian + rho / Math.Cos(latitude) * Math.Atan2(Math.Sign(standardParallel) * x, Math.Sign(standardParallel) * (cot(standardParallel) - y));

            Coordinate output = new Coordinate(latitude, longitude, 0);
            // The inverse works in radians throughout, and only the final coordinate is converted
            // back to degrees.
            return ConvertToDegreeCoordinate(output);
        }
        #endregion

        #region ProjectCoordinates & InverseProjection
        /// <summary>
        /// Projects coordinate to a specified screen.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="projection"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static MapPosition ProjectCoordinates(Coordinate pos, MapProjectionType projection, double width, double height)
        {
            // Switch projection type
            switch (projection)
            {
                case MapProjectionType.Equirectangular:
                    // Uses equqrectangular projection.
                    return EquirectangularProjection(pos, width, height);

                case MapProjectionType.Cylindrical:
                    // Uses cylindrical projection.
                    return CylindricalProjection(pos, width, height);

                case MapProjectionType.Bonne:
                    // Uses bonne projection
                    return BonneProjection(pos, width, height, 45);

                // Default to equirectangular
                default:
                    // Values not listed above fall back to equirectangular, the same as the
                    // inverse does.
                    return EquirectangularProjection(pos, width, height);
            }
        }

        /// <summary>
        /// Inverses a projection back to world coordinate systems (converts (x, y) position to (lat, lon)
        /// ) from a specified projection and area.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="projection"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Coordinate InverseProjection(MapPosition pos, MapProjectionType projection, double width, double height)
        {
            // Switch projection type
            switch (projection)
            {
                case MapProjectionType.Equirectangular:
                    // Uses equqrectangular projection.
                    return InverseEquirectangularProjection(pos, width, height);

                case MapProjectionType.Cylindrical:
                    // Uses cylindrical projection.
                    return InverseCylindricalProjection(pos, width, height);

                case MapProjectionType.Bonne:
                    // Uses bonne projection
                    return InverseBonneProjection(pos, width, height, 45);

                // Default to equirectangular
                default:
                    return InverseEquirectangularProjection(pos, width, height);
            }
        }




        #endregion

        /// <summary>
        /// Return the proportional value from range [0; b1] to [0; b2]
        /// 
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns></returns>
        private static double Proportion(double a1, double b1, double b2)
        {
            // This is plain scaling with no offset or clamping; b1 must not be zero.
            return b2 * (a1 / b1);
        }

        /// <summary>
        /// Cotangent angle.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        private static double cot(double angle)
        {
            return 1 / Math.Tan(angle);
        }

        #region Conversions
        private static Coordinate ConvertToRadianCoordinate(Coordinate coord)
        {
            return (new Coordinate(Angles.DegreeToRadian(coord.getLatitude()), Angles.DegreeToRadian(coord.getLongitude()), 0.0));
        }
        private static Coordinate ConvertToDegreeCoordinate(Coordinate coord)
        {
            return (new Coordinate(Angles.RadianToDegree(coord.getLatitude()), Angles.RadianToDegree(coord.getLongitude()), 0.0));
        }


        #endregion
    }
}
