/*
 * Renders a satellite ground-track map into a WPF image control called mapView. SetMapImage loads
 * the base map and its aspect ratio, and it must run before UpdateMap. Each UpdateMap call builds
 * a GDI+ bitmap sized from the grid height: the base map first, then a night overlay, then
 * footprints, orbit polylines, icons, names and the groundstation, drawn in that order. The night
 * layer is a circle of 10000 km around the point opposite the sun, drawn by ProjectCircleOnSphere.
 * Its pixels are cached in nightImageArray and reused for 60 seconds of map time. The finished
 * bitmap is re-encoded as a BitmapImage and assigned to mapView through the Dispatcher.
 */
using One_Sgp4;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using static SatelliteMap.Angles;
using static SatelliteMap.SunEclipticCoordinates;

namespace SatelliteMap
{
    /// <summary>
    /// Interaction logic for SatelliteMap.xaml
    /// </summary>
    public partial class OrbitalTrajectoryMap : UserControl
    {
        /// <summary>
        /// Dependency property backing MapSource, so the map can be bound in XAML; the Loaded
        /// handler reads it and loads the image.
        /// </summary>
        public static readonly DependencyProperty MapSourceProperty = DependencyProperty.Register(nameof(OrbitalTrajectoryMap.MapSource), typeof(System.Windows.Media.ImageSource), typeof(OrbitalTrajectoryMap));
        public double Timestep { get; set; }
        public double OrbitTrackThickness { get; set; } = 2;
        /// <summary>
        /// Overwritten with 1 in the Loaded handler, so a value set before the control loads does
        /// not survive.
        /// </summary>
        public double FootprintEdgeThickness { get; set; }
        /// <summary>
        /// Scales the rendered bitmap height, icon size and font size relative to the grid's
        /// on-screen height; 2 renders twice as many pixels per axis.
        /// </summary>
        public double DrawResolutionMultiplier { get; set; } = 1;
        /// <summary>
        /// Icon edge length in control units before DrawResolutionMultiplier is applied.
        /// </summary>
        public int IconSize { get; set; } = 10;
        public Bitmap GroundstationImage { get; set; }
        public Bitmap MapImage { get; set; }
        public Coordinate GroundstationPosition { get; set; }
        /// <summary>
        /// Given a translucent black default (alpha 100) in the Loaded handler.
        /// </summary>
        public System.Drawing.Brush NightBrush { get; set; }
        public MapProjectionType MapProjection { get; set; }
        public System.Windows.Media.ImageSource MapSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(MapSourceProperty); }
            set { SetValue(MapSourceProperty, value); }
        }

        /// <summary>
        /// Font size captured at construction; UpdateMap multiplies this by
        /// DrawResolutionMultiplier to size satellite labels.
        /// </summary>
        private double OriginalFontSize = 10;
        /// <summary>
        /// Map time at which nightImageArray was last built; meaningful only once sunUpdatedExists
        /// is true.
        /// </summary>
        private EpochTime sunUpdated;
        private bool sunUpdatedExists = false;
        /// <summary>
        /// ARGB pixels of base map plus night overlay at the size of the render that built it; a
        /// later, smaller render makes the copy into the new bitmap throw, which forces a rebuild.
        /// </summary>
        private int[] nightImageArray = null;
        string nightImagePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MapImage.png");
        /// <summary>
        /// Width divided by height of the loaded map image; stays 1 until SetMapImage runs, and
        /// UpdateMap derives the render width from it.
        /// </summary>
        private double AspectRatio = 1d;

        public OrbitalTrajectoryMap() : this(null, MapProjectionType.Equirectangular){}

        public OrbitalTrajectoryMap(string mapSource, MapProjectionType projectionType)
        {
            // Subscribed before InitializeComponent so a MapSource supplied by XAML or the
            // constructor is turned into MapImage when the control loads.
            Loaded += OrbitalTrajectoryMap_Loaded;
            InitializeComponent();

            if (mapSource != null)
            {
                // ImageSourceConverter turns the path or URI string into an ImageSource; the
                // projection is only stored when a source is given, otherwise it keeps the enum
                // default.
                MapSource = (System.Windows.Media.ImageSource)new System.Windows.Media.ImageSourceConverter().ConvertFromString(mapSource);
                MapProjection = projectionType;
            }
            // FontSize can be NaN here, so 10 is used as the base label size.
            if (double.IsNaN(FontSize))
                FontSize = 10;

            OriginalFontSize = FontSize;

            SizeChanged += OrbitalTrajectoryMap_SizeChanged;
        }

        private void OrbitalTrajectoryMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before loading, grid.ActualHeight and MapImage are not ready. The empty list draws
            // only map, night and groundstation, and forcing rebuilds the night cache at the new
            // size.
            if (IsLoaded)
            {
                UpdateMap(new List<Satellite>(), new EpochTime(DateTime.UtcNow), true);
            }
        }

        private void OrbitalTrajectoryMap_Loaded(object sender, RoutedEventArgs e)
        {
            if (MapSource != null)
            {
                SetMapImage(MapSource, MapProjection);
            }

            //Set default values
            FootprintEdgeThickness = 1;
            NightBrush = new SolidBrush(System.Drawing.Color.FromArgb(100, 0, 0, 0));
        }

        public void SetGroundstationIcon(string path)
        {
            GroundstationImage = new Bitmap(path);
        }

        public void SetGroundstationPosition(double latitude, double longitude)
        {
            GroundstationPosition = new Coordinate(latitude, longitude, 0);
        }

        public void SetMapImage(System.Windows.Media.ImageSource mapSource, MapProjectionType projectionType)
        {
            var mapSourcePath = new System.Windows.Media.ImageSourceConverter().ConvertToInvariantString(mapSource).Replace("file:///", "");
            SetMapImage(mapSourcePath, projectionType);
        }
        public void SetMapImage(string mapSource, MapProjectionType projectionType)
        {
            var maps = new Bitmap(mapSource);
            // For example, a 2048x1024 map gives 2.0, so a render 600 pixels high becomes 1200
            // pixels wide.
            AspectRatio = (double)maps.Width / maps.Height;
            MapImage = maps;
            MapProjection = projectionType;
            // Called with ShowMap false, so the view shows a transparent placeholder until the
            // first UpdateMap.
            InitMapView();
        }
        public void InitMapView(bool ShowMap = false)
        {
            // Works on a copy so disposing it at the end leaves MapImage intact.
            Bitmap map = new Bitmap(MapImage);
            if (ShowMap)
            {
                mapView.Source = BitmapToImageSource(map);
            }
            else
            {
                // A fully transparent image of the map's size keeps the layout size without
                // showing the map.
                Bitmap blankMap = new Bitmap(map.Width, map.Height);
                using (Graphics graph = Graphics.FromImage(blankMap))
                {
                    Rectangle ImageSize = new Rectangle(0, 0, map.Width, map.Height);
                    using (var brush = new SolidBrush(System.Drawing.Color.FromArgb(0,0,0,0)))
                        graph.FillRectangle(brush, ImageSize);
                }

                // BitmapToImageSource has already read the pixels into the BitmapImage, so the
                // GDI+ bitmap can be disposed right after.
                mapView.Source = BitmapToImageSource(blankMap);
                blankMap.Dispose();
            }
            map.Dispose();
        }

        public void UpdateMap(Satellite satellite, EpochTime time)
        {
            // Wraps the single satellite in an array; the night cache rules apply as in the
            // general overload.
            Satellite[] satellites = { satellite };
            UpdateMap(satellites, time);
        }

        public void UpdateMap(IEnumerable<Satellite> satellites, EpochTime time, bool forceMapUpdate = false)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            List<double> timing = new List<double>();
            timing.Add(stopwatch.ElapsedMilliseconds);

            // The height is truncated before scaling: ActualHeight 400.7 with multiplier 1.5 gives
            // 600, and with aspect ratio 2 a width of 1200.
            double MapHeight = ((int)grid.ActualHeight)*DrawResolutionMultiplier;
            double MapWidth = MapHeight * AspectRatio;
            int iconsize = (int)(IconSize * DrawResolutionMultiplier);
            // Shadows the control's FontSize; this scaled value also sets the label offset from
            // the icon.
            int FontSize = (int)(OriginalFontSize * DrawResolutionMultiplier);
            var fontFamily = System.Drawing.SystemFonts.DefaultFont.FontFamily;
            var myFont = new Font(fontFamily, FontSize);
            var myFontBrush = new SolidBrush(System.Drawing.Color.White);
            
            // DirectBitmap exposes its pixel array as Bits, so ProjectCircleOnSphere can write
            // pixels directly while Graphics draws on the same image.
            DirectBitmap map = new DirectBitmap((int)MapWidth, (int)MapHeight);
            using (var graph = Graphics.FromImage(map.Bitmap))
            {
                //Create an overlay of the day and night side of the map

                if (!forceMapUpdate && sunUpdatedExists && Math.Abs(time.toDateTime().Subtract(sunUpdated.toDateTime()).TotalSeconds) <= 60) //Update night only every 60 seconds
                {
                    // Cache path: taken when not forced, a cache exists and the map time is within
                    // 60 seconds (either direction) of the cached one.
                    DirectBitmap nightMap = new DirectBitmap((int)MapWidth, (int)MapHeight);
                    try
                    {
                        // Throws ArgumentException when the cached array is longer than the new
                        // bitmap, for example after the control shrank.
                        Array.Copy(nightImageArray, 0, nightMap.Bits, 0, nightImageArray.Length);
                    }
                    catch (ArgumentException)
                    {
                        // Releases everything created so far and redraws with forceMapUpdate,
                        // which skips the cache; the recursion is therefore at most one level
                        // deep.
                        nightMap.Dispose();
                        graph.Dispose();
                        map.Dispose();
                        myFont.Dispose();
                        myFontBrush.Dispose();
                        UpdateMap(satellites, time, forceMapUpdate:true);
                        return;
                    }
                    graph.DrawImage(nightMap.Bitmap, new Rectangle(0, 0, (int)MapWidth, (int)MapHeight));
                    nightMap.Dispose();
                }
                else
                {
                    //Draw the base map
                    graph.DrawImage(MapImage, new Rectangle(0, 0, (int)MapWidth, (int)MapHeight));

                    //Calculate Anti-sun point on the Globe
                    Coordinate TwilightCenter = AntiPodeCoordinates(ApparentSunCoordinates(time.toDateTime()));

                    //Draw Night side overlay
                    ProjectCircleOnSphere(map, System.Drawing.Color.FromArgb(255, 0, 0, 0), MapProjection, TwilightCenter, 10000);
                    
                    // Snapshot taken before satellites are drawn, so the cache holds only the base
                    // map and night shading.
                    nightImageArray = new int[map.Bits.Length];
                    System.Array.Copy(map.Bits, 0, nightImageArray, 0, nightImageArray.Length);
                    sunUpdatedExists = true;
                    // Stores the map time, not the wall clock, so cache age follows the simulated
                    // time passed to UpdateMap.
                    sunUpdated = time;
                }




                timing.Add(stopwatch.ElapsedMilliseconds);

                //Draw Satellites
                foreach (Satellite sat in satellites)
                {
                    // One pen per satellite in its own track brush, disposed at the end of the
                    // iteration.
                    Pen OrbitPen = new Pen(sat.OrbitTrackBrush, (float)OrbitTrackThickness);

                    //Draw Footprint
                    Sgp4Data satData = sat.ClosestTimestamp(time);
                    // Subsatellite point at the trajectory sample closest to the requested time,
                    // using WGS-72 constants.
                    var subsatPoint = SatFunctions.calcSatSubPoint(satData.getTimestamp(), satData, id: Sgp4.wgsConstant.wgs72);
                    // Footprint radius is the ground distance to the horizon from the satellite's
                    // height over a 6371 km sphere, blended as translucent white.
                    ProjectCircleOnSphere(map, System.Drawing.Color.FromArgb(100, 255, 255, 255), MapProjection, subsatPoint, HorizonGroundDistance(subsatPoint.getHeight(), 6371));

                    timing.Add(stopwatch.ElapsedMilliseconds);

                    //Calculate orbit positions
                    double lastPositionX = double.NegativeInfinity;
                    double lastPositionY = double.NegativeInfinity;
                    // A point is dropped only when both offsets from the last kept point are under
                    // 2 pixels. From (100,50), (101.5,51) is skipped but (103,50.5) is kept; the
                    // infinite start always keeps the first point.
                    double delX = 2, delY = 2; //Distance in pixels between points before they get filtered

                    List<PointF> mapPositions = new List<PointF>();

                    //*****Coordinates to Orbit Lines
                    foreach (Sgp4Data point in sat.Trajectory)
                    {
                        // Converts the sample to its subsatellite point and projects it onto the
                        // render size.
                        var mapPosition = CalculateMapPosition(point, MapProjection, MapWidth, MapHeight);

                        if (Math.Abs(lastPositionX - mapPosition.x) < delX && Math.Abs(lastPositionY - mapPosition.y) < delY)
                        { //If the two points are too close to each other, skip this one
                            continue;
                        }

                        mapPositions.Add(new PointF((float)mapPosition.x, (float)mapPosition.y));

                        lastPositionX = mapPosition.x;
                        lastPositionY = mapPosition.y;
                    }

                    timing.Add(stopwatch.ElapsedMilliseconds);

                    //Remove the breaks on the map
                    List<PointF[]> drawTrajectory = SplitTrajectoryLists(mapPositions);

                    //Draw all lines
                    foreach (PointF[] pointQueque in drawTrajectory)
                    {
                        // DrawLines needs at least two points, so single-point fragments left by
                        // the split are skipped.
                        if (pointQueque.Length < 2)
                            continue;
                        graph.DrawLines(OrbitPen, pointQueque);
                    }

                    timing.Add(stopwatch.ElapsedMilliseconds);

                    //Draw Satellite Icon
                    MapProjection.MapPosition subPoint = SatelliteMap.MapProjection.ProjectCoordinates(subsatPoint, MapProjection, MapWidth, MapHeight);
                    // The icon is centred on the subsatellite point; the name starts FontSize
                    // pixels to its right and 0.75 FontSize above.
                    graph.DrawImage(sat.SatelliteIcon, new RectangleF((float)(subPoint.x - iconsize * 0.5), (float)(subPoint.y - iconsize * 0.5), iconsize, iconsize));
                    graph.DrawString(sat.SatelliteName, myFont, myFontBrush, (float)subPoint.x + FontSize, (float)(subPoint.y - FontSize * 0.75));
                    OrbitPen.Dispose();
                }
                //Draw Groundstation if it exists
                if (GroundstationImage != null && GroundstationPosition != null)
                {
                    // Drawn only when both an icon and a position were set.
                    MapProjection.MapPosition GSMapPosition = SatelliteMap.MapProjection.ProjectCoordinates(GroundstationPosition, MapProjection, MapWidth, MapHeight);
                    graph.DrawImage(GroundstationImage, new RectangleF((float)(GSMapPosition.x - iconsize * 0.5), (float)(GSMapPosition.y - iconsize * 0.5), iconsize, iconsize));
                }
            }
            // The timing list only collects elapsed milliseconds at each stage.
            timing.Add(stopwatch.ElapsedMilliseconds);


            //Update Map
            this.Dispatcher.Invoke(() => { mapView.Source = BitmapToImageSource(map.Bitmap); });

            //Dispose
            map.Dispose();
            // Font and brush are created on every call, so they are released here.
            myFont.Dispose();
            myFontBrush.Dispose();
        }

        /// <summary>
        /// Splits the polyline wherever consecutive x positions jump by more than 100 pixels,
        /// treated as crossing the ±180° edge. For example, x 1195 followed by x 3 starts a new
        /// fragment. Needs at least one point, because First throws on an empty list.
        /// </summary>
        private List<PointF[]> SplitTrajectoryLists(List<PointF> trajectoryPoints)
        {
            //Remove the breaks between -180/180 degrees longitude 
            List<List<PointF>> plots = new List<List<PointF>>();
            float prevX = trajectoryPoints.First().X;
            int numberOfFragments = 0;
            plots.Add(new List<PointF>());
            foreach (PointF point in trajectoryPoints)
            {
                if (Math.Abs(prevX-point.X) > 100)
                {
                    plots.Add(new List<PointF>());
                    numberOfFragments ++;
                }
                prevX = point.X;
                plots[numberOfFragments].Add(point);
            }

            List<PointF[]> drawTrajectory = new List<PointF[]>();
            foreach (var item in plots)
            {
                drawTrajectory.Add(item.ToArray());
            }

            return drawTrajectory;
        }

        /// <summary>
        /// Blends color into every pixel whose great-circle distance from point is under radius
        /// (km), filling one row segment per latitude. The row band uses 0.009 degrees per km:
        /// 10000 km gives ±90°, which covers the whole height after clamping. South maps to larger
        /// y, so yMin is the lower edge and the loop runs from yMax to yMin.
        /// </summary>
        private void ProjectCircleOnSphere(DirectBitmap picture, System.Drawing.Color color, MapProjectionType projection, Coordinate point, double radius)
        {
            int width = picture.Width;
            int height = picture.Height;
            //Limits
            double latMin = point.getLatitude() - radius * 0.009; //Assumes 1 deg lat = 111.111km
            double latMax = point.getLatitude() + radius * 0.009;
            int yMin = (int)Math.Floor(SatelliteMap.MapProjection.ProjectCoordinates(new Coordinate(latMin, point.getLongitude(), 0), projection, width, height).y);
            int yMax = (int)Math.Ceiling(SatelliteMap.MapProjection.ProjectCoordinates(new Coordinate(latMax, point.getLongitude(), 0), projection, width, height).y);

            if (yMin > height)
                yMin = height;
            if (yMax < 0)
                yMax = 0;

            int[] bits = picture.Bits;

            int col = color.ToArgb();

            int def = width;

            // Each row writes a disjoint slice of bits, so rows can be filled in parallel.
            Parallel.For(yMax, yMin, (int y) =>
             {
                 // Linear row-to-latitude mapping: y 0 is 90°, y height is −90°, so with height
                 // 600, y 150 is 45°.
                 double lat = (height - y) * 180d / height - 90;
                 // The two longitudes where the circle crosses this latitude; NaN stands for no
                 // crossing.
                 var boundary = Angles.FindHorizonLongitudes(point.getLatitude(), point.getLongitude(), lat, radius, 6371);
                 // A NaN boundary falls back to 0 on the left and width on the right, so a row
                 // with no crossing is filled completely.
                 int xmin = LongitudeToPosition(boundary.Item1, 0, width);
                 int xmax = LongitudeToPosition(boundary.Item2, def, width);
                 int length = Math.Abs(xmin - xmax);

                 // The start lies right of the end, so the segment crosses the map edge and is
                 // filled in two parts: 0 to xmax and xmin to the right edge.
                 if (xmin > xmax) //Handles if the horizon drawing wraps around the edge of the map
                 {
                     OverlayRow(bits, y, width, 0, xmax, col);
                     OverlayRow(bits, y, width, xmin, width - xmin, col);
                 }
                 else
                 {
                     OverlayRow(bits, y, width, xmin, length, col);
                 }
             });
        }
        /// <summary>
        /// Maps longitude to a pixel column, wrapping with modulo: with width 1200, 90° gives 900
        /// and 180° gives 0. NaN returns def unchanged.
        /// </summary>
        int LongitudeToPosition(double longitude, int def, int width)
        {
            if (Double.IsNaN(longitude))
            {
                return def;
            }
            else
            {
                return (int)((longitude + 180) * width / 360) % width;
            }
        }
        /// <summary>
        /// Blends count consecutive pixels starting at column offset of the given row in the
        /// row-major array.
        /// </summary>
        void OverlayRow(int[] picture, int row, int width, int offset, int count, int color)
        {
            int y = row * width + offset;
            for (int x = y; x < y + count; x++)
            {
                picture[x] = AddColor(picture[x], color);
            }
        }
        /// <summary>
        /// Scans columns x_min to x_max at one row's latitude, comparing great-circle distance with
        /// radius. A row starting inside returns (re-entry, exit), so the first value can exceed
        /// the second; a row starting outside returns (entry, exit).
        /// </summary>
        private Tuple<int, int> FindHorizonLongitudes(int x_min, int x_max, int y, double pointLat, double pointLon, double radius, int width, int height)
        {
            //Longitudes are true longitudes, not map position coordinates
            double lat = (height - y) * 180d / height - 90;
            int x = x_min;
            bool findFirst = false;

            double lon = x_min * 360d / width - 180;
            double diff = OrthodromicDistance(pointLat, pointLon, lat, lon) - radius;

            if (diff < 0)
            {
                for (var i = x_min; i < x_max; i += 1)
                {
                    lon = i * 360d / width - 180;

                    diff = OrthodromicDistance(pointLat, pointLon, lat, lon) - radius; //Calculate distance

                    if (!findFirst && diff > 0)
                    {
                        findFirst = true;
                        x = i;
                    }
                    else if (findFirst && diff < 0) //Found End
                    {
                        return new Tuple<int, int>(i, x);
                    }
                }
                return findFirst ? null : new Tuple<int, int>(x_min, x_max); //If no segment is found, return either null, or the whole row
            }
            else
            {
                for (var i = x_min; i < x_max; i += 1)
                {
                    lon = i * 360d / width - 180;

                    diff = OrthodromicDistance(pointLat, pointLon, lat, lon) - radius; //Calculate distance

                    if (!findFirst && diff < 0)
                    {
                        findFirst = true;
                        x = i;
                    }
                    else if (findFirst && diff > 0) //Found End
                    {
                        return new Tuple<int, int>(x, i);
                    }
                }
                return findFirst ? new Tuple<int, int>(x, x_max) : null; //If no segment is found, return either null, or the whole row
            }

        }
        /// <summary>
        /// Per-pixel variant: inverse-projects the pixel, returns NaN outside valid latitude and
        /// longitude, otherwise blends color when inside radius and returns the distance.
        /// </summary>
        private double DrawPointOfRadius(int[] picture, int color, MapProjectionType projection, Coordinate point, double radius, int width, int height, int x, int y)
        {
            //Convert from Map Pixel location to Lat Lon
            Coordinate pixelLocation = SatelliteMap.MapProjection.InverseProjection(new MapProjection.MapPosition(x, y), projection, width, height);
            if (pixelLocation.getLatitude() < -90 || pixelLocation.getLatitude() > 90 || pixelLocation.getLongitude() < -180 || pixelLocation.getLongitude() > 180)
            {
                return double.NaN;
            }
            //Calculate Distance from the Center of the circle and the longitude
            double delta = OrthodromicDistance(pixelLocation.getLatitude(), pixelLocation.getLongitude(), point.getLatitude(), point.getLongitude());

            //If the point is within the radius of the center
            if (delta < radius)
            {
                picture[x + y * width] = AddColor(picture[x + y * width], color);
            }
            return delta;
        }
        /// <summary>
        /// BitConverter bytes come in little-endian order, B, G, R, A; the overlay's alpha weights
        /// each channel and the result is always opaque.
        /// </summary>
        private int AddColor(int backGround, int newColor)
        {
            byte[] backgroundBytes = BitConverter.GetBytes(backGround);
            byte[] overlayBytes = BitConverter.GetBytes(newColor);
            byte overlayWeight = overlayBytes[3];

            byte a = 255; //fix background alpha

            byte b = OverlayChannel(backgroundBytes[0], overlayBytes[0], overlayWeight);
            byte g = OverlayChannel(backgroundBytes[1], overlayBytes[1], overlayWeight);
            byte r = OverlayChannel(backgroundBytes[2], overlayBytes[2], overlayWeight);

            byte[] output = new byte[] { b, g, r, a };

            return BitConverter.ToInt32(output, 0);

        }
        /// <summary>
        /// Weighted average with a fixed background weight of 255. Opaque black halves a channel
        /// (200 becomes 100); white at alpha 100 lifts 100 to 143. The maximum stays 255, so the
        /// byte cast never overflows.
        /// </summary>
        private byte OverlayChannel(byte value1, byte value2, byte value2Weight)
        {
            int val1 = value1 * 255;
            int val2 = value2 * value2Weight;
            return (byte)((val1 + val2) / (255 + value2Weight));
        }
        private Coordinate AntiPodeCoordinates(Coordinate coord)
        {
            // SphereAntiPode takes longitude first; its elevation becomes the latitude and its
            // azimuth the longitude.
            Angles.AngularPosition angle = Angles.SphereAntiPode(coord.getLongitude(), coord.getLatitude());
            return new Coordinate(angle.elevation, angle.azimuth, 0);
        }
        private Coordinate ApparentSunCoordinates(DateTime time)
        {
            double solarDecAngle = SunEclipticCoordinates.ApproximateSunDeclination(time);
            double SHA = SunEclipticCoordinates.SunHourAngle(time);
            // Declination and hour angle come in radians and are used, in degrees, as latitude and
            // longitude of the subsolar point.
            return new Coordinate(RadianToDegree(solarDecAngle), RadianToDegree(SHA), 0);

        }
        
        private static MapProjection.MapPosition CalculateMapPosition(Sgp4Data point, MapProjectionType projectionType, double mapWidth, double mapHeight, Sgp4.wgsConstant wgsConstant = Sgp4.wgsConstant.wgs72)
        {
            // Subsatellite point of the sample at its own timestamp, computed with WGS-72
            // constants.
            Coordinate subpoint = SatFunctions.calcSatSubPoint(point.getTimestamp(), point, id: Sgp4.wgsConstant.wgs72);
            return SatelliteMap.MapProjection.ProjectCoordinates(subpoint, projectionType, mapWidth, mapHeight);
        }
        /// <summary>
        /// Scales a1 from range b1 to range b2: (5, 10, 200) gives 100.
        /// </summary>
        private static double Proportion(double a1, double b1, double b2)
        {
            //Normalize a1 from b1 to b2
            return (b2 * (a1 / b1));
        }
        private BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            BitmapImage bmpImg = new BitmapImage();
            using (MemoryStream memory = new MemoryStream())
            {
                // BMP encoding into memory keeps alpha and needs no file.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                memory.Position = 0;
                bmpImg.BeginInit();
                bmpImg.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream, so the stream can be disposed when
                // the using block ends.
                bmpImg.CacheOption = BitmapCacheOption.OnLoad;
                bmpImg.EndInit();
            }

            return bmpImg;
        }
        
        private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                // A GDI+ Bitmap built from a stream depends on that stream, so a copy independent
                // of the disposed stream is returned.
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

    }
}
