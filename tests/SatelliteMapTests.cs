/*
 * Checks the map and orbit helpers: MapProjection's forward and inverse projections, spherical
 * geometry in Angles, and the sun position in SunEclipticCoordinates. It also checks Satellite's
 * sampled trajectory, built from a two-line element set. The orbit tests call updateTrajectory
 * first, because ClosestTimestamp and IsVisible read from the samples it stores.
 */
using System;
using One_Sgp4;
using SatelliteMap;
using Xunit;

namespace Tests
{
    public class MapProjectionTests
    {
        [Theory]
        [InlineData(MapProjectionType.Equirectangular, 30, 40)]
        [InlineData(MapProjectionType.Cylindrical, 30, 40)]
        [InlineData(MapProjectionType.Bonne, 30, 40)]
        [InlineData(MapProjectionType.Bonne, 70, 170)]
        public void ProjectAndInverse_GiveTheCoordinateBack(MapProjectionType type, double latitude, double longitude)
        {
            // Projects onto an 800 by 400 map and inverts the result. The second Bonne case also
            // probes a high latitude far from the centre.
            var position = MapProjection.ProjectCoordinates(new Coordinate(latitude, longitude, 0), type, 800, 400);

            Coordinate back = MapProjection.InverseProjection(position, type, 800, 400);

            Assert.Equal(latitude, back.getLatitude(), 5);
            Assert.Equal(longitude, back.getLongitude(), 5);
        }

        [Fact]
        public void Equirectangular_PutsTheNorthWestCornerAtTheOrigin()
        {
            // The north-west corner lands on the origin, so x grows eastward and y grows
            // southward.
            var corner = MapProjection.ProjectCoordinates(new Coordinate(90, -180, 0), MapProjectionType.Equirectangular, 800, 400);

            Assert.Equal(0, corner.x, 9);
            Assert.Equal(0, corner.y, 9);
        }
    }

    public class AnglesTests
    {
        [Fact]
        public void AngularDistance_WrapsAroundTheCircle()
        {
            // The distance takes the short way across 0/360, giving 20 degrees rather than 340.
            Assert.Equal(20, Angles.AngularDistance(350, 10, true), 9);
        }

        [Fact]
        public void OrthodromicDistance_OfAQuarterCircle()
        {
            // Without a radius the result is the central angle in radians: π/2 between two equator
            // points 90 degrees apart.
            Assert.Equal(Math.PI / 2, Angles.OrthodromicDistance(0, 0, 0, 90, degrees: true), 6);
        }

        [Fact]
        public void FindHorizonLongitudes_AreSymmetricAboutThePoint()
        {
            // The two longitudes returned bracket the point's longitude of 30, the first lying
            // west. Their mean equals 30.
            var longitudes = Angles.FindHorizonLongitudes(10, 30, 12, 1000, 6371);

            Assert.True(longitudes.Item1 < 30);
            Assert.Equal(30, (longitudes.Item1 + longitudes.Item2) / 2, 5);
        }

        [Fact]
        public void FindHorizonLatitude_LiesAtTheRadiusFromThePoint()
        {
            // Both latitudes at longitude 32 must lie exactly the given distance of 1000 from (10,
            // 30) along the sphere, in the units of the radius passed.
            var latitudes = Angles.FindHorizonLatitude(10, 30, 32, 1000, 6371, degrees: true);

            Assert.Equal(1000, Angles.OrthodromicDistance(latitudes.Item1, 32, 10, 30, 6371, degrees: true), 2);
            Assert.Equal(1000, Angles.OrthodromicDistance(latitudes.Item2, 32, 10, 30, 6371, degrees: true), 2);
        }

        [Fact]
        public void HorizonGroundDistance_IsZeroOnTheGround()
        {
            // A height of zero gives a horizon distance of zero.
            Assert.Equal(0, Angles.HorizonGroundDistance(0), 9);
        }
    }

    public class SunEclipticCoordinatesTests
    {
        [Fact]
        public void Declination_AtTheSolstices()
        {
            // Times near the June and December solstices should give declinations of plus and
            // minus 23.44 degrees, to one decimal place.
            double june = Angles.RadianToDegree(SunEclipticCoordinates.ApproximateSunDeclination(new DateTime(2024, 6, 20, 20, 51, 0)));
            double december = Angles.RadianToDegree(SunEclipticCoordinates.ApproximateSunDeclination(new DateTime(2024, 12, 21, 9, 20, 0)));

            Assert.Equal(23.44, june, 1);
            Assert.Equal(-23.44, december, 1);
        }

        [Fact]
        public void HourAngle_IsTheLongitudeOfNoon()
        {
            // The hour angle is zero at 12:00 and 90 degrees at 06:00, so it grows by 15 degrees
            // for each hour before noon.
            Assert.Equal(0, Angles.RadianToDegree(SunEclipticCoordinates.SunHourAngle(new DateTime(2024, 3, 1, 12, 0, 0))), 3);
            Assert.Equal(90, Angles.RadianToDegree(SunEclipticCoordinates.SunHourAngle(new DateTime(2024, 3, 1, 6, 0, 0))), 3);
        }
    }

    public class SatelliteTests
    {
        private static readonly DateTime Start = new DateTime(2008, 9, 20, 12, 0, 0);

        private static Satellite Iss()
        {
            var satellite = new Satellite();
            // A fixed element set means every test propagates the same orbit.
            satellite.setTLE("1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927",
                             "2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537", "ISS (ZARYA)");
            return satellite;
        }

        [Fact]
        public void UpdateTrajectory_SamplesEveryStep()
        {
            var satellite = Iss();

            // One hour at a one-minute step gives 61 samples, because both ends are included.
            satellite.updateTrajectory(new EpochTime(Start), new EpochTime(Start.AddHours(1)), 1);

            Assert.Equal(61, satellite.Trajectory.Count);
            Assert.Equal(Start.AddMinutes(1), satellite.Trajectory[1].getTimestamp().toDateTime());
        }

        [Fact]
        public void ClosestTimestamp_ClampsBeforeTheFirstAndInterpolatesBetween()
        {
            var satellite = Iss();
            satellite.updateTrajectory(new EpochTime(Start), new EpochTime(Start.AddHours(1)), 1);
            Sgp4Data first = satellite.Trajectory[0], second = satellite.Trajectory[1];

            // A time before the first sample returns that sample object itself rather than an
            // extrapolated one.
            Assert.Same(first, satellite.ClosestTimestamp(Start.AddMinutes(-5)));

            Sgp4Data between = satellite.ClosestTimestamp(Start.AddSeconds(20));
            // A time 20 seconds into a one-minute step weights the first sample 2/3 and the second
            // 1/3, for position and velocity alike. The result carries the requested time.
            Assert.Equal(first.getX() * 2 / 3 + second.getX() / 3, between.getX(), 6);
            Assert.Equal(first.getZDot() * 2 / 3 + second.getZDot() / 3, between.getZDot(), 9);
            Assert.Equal(Start.AddSeconds(20), between.getTimestamp().toDateTime());
        }

        [Fact]
        public void NextOverPass_IsVisibleOnlyOnceItHasBegun()
        {
            var satellite = Iss();
            var groundStation = new Coordinate(50, 10, 0);

            DateTime passStart = satellite.GetNextOverPass(groundStation, Start).getStartEpoch().toDateTime();
            // The samples cover ten minutes either side of the pass start, because IsVisible reads
            // them. One minute after the start the satellite is visible; one minute before it is
            // not.
            satellite.updateTrajectory(new EpochTime(passStart.AddMinutes(-10)), new EpochTime(passStart.AddMinutes(10)), 1);

            Assert.True(passStart > Start);
            Assert.True(satellite.IsVisible(groundStation, passStart.AddMinutes(1)));
            Assert.False(satellite.IsVisible(groundStation, passStart.AddMinutes(-1)));
        }
    }
}
