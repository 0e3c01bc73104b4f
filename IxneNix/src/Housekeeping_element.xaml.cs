/*
 * Shows one housekeeping telemetry channel as a WPF control with up to four sub-values, each with
 * a text box, a label, a unit and an OxyPlot line series. The constructor builds the plot, hides
 * unused slots and starts a background thread. AddDataPoint parses a packet's comma-separated
 * ASCII payload, calibrates each value, updates the boxes and series, and restarts a stopwatch.
 * The background thread waits for the first packet, then refreshes a label about once a second
 * with the time since the latest packet. UI changes from either thread go through the Dispatcher.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Timers;
using OxyPlot.Wpf;
using System.Linq.Expressions;
using System.Globalization;

namespace IxneNix
{
    /// <summary>
    /// Interaction with housekeeping_element.xaml
    /// </summary>
    public partial class housekeeping_element : UserControl
    {
        /// <summary>
        /// Setting it also rewrites the packet label through Dispatcher.Invoke, which runs
        /// synchronously on the UI thread, so the setter can be used from any thread.
        /// </summary>
        public int PacketCount { 
            get { return number_of_packets; } 
            set 
            {
            number_of_packets = value;
            this.Dispatcher.Invoke(() =>
                {
                    lbl_packet_count.Content = "Packets: " + number_of_packets;
                });
            } 
        }
        private int number_of_packets;

        public int TargetID;
        public int CommandID;

        /// <summary>
        /// Calibration is raw * ConversionFactorMultiplication[i] + ConversionFactorOffset[i], so
        /// both arrays need an entry for every value a packet carries.
        /// </summary>
        public double[] ConversionFactorMultiplication;
        public double[] ConversionFactorOffset;
        private string Type = "";
        private string Specifier = "";

        private LineSeries[] series;

        private List<DataPoint> dataPoints = new List<DataPoint>();
        private Stopwatch watch = new Stopwatch();

        /// <summary>
        /// Constructor that takes a type, subtype, subvalues and units. Then initializes the UI based on them.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="subtype"></param>
        /// <param name="units"></param>
        public housekeeping_element(string type, string subtype,string subvalues, string units, double[] convFactorMulti, double[] convFactorOff, int targetID, int commandID)
        {
            InitializeComponent();
            PacketCount = 0;
            Type = type;
            Specifier = subtype;
            ConversionFactorMultiplication = convFactorMulti;
            ConversionFactorOffset = convFactorOff;
            TargetID = targetID;
            CommandID = commandID;

            // Set name and type
            lbl_name.Content = type;
            lbl_specifier.Text = subtype;

            /// Initialize GraphView
            PlotModel model = new PlotModel();
            // One colour per sub-value slot: slot i uses colour i for its label and text box, and
            // the i-th series added takes colour i automatically.
            model.DefaultColors = new List<OxyColor>()
            {
                 OxyColor.FromRgb(0, 203, 255) ,
                 OxyColor.FromRgb(255, 0, 139) ,
                 OxyColor.FromRgb(255, 224, 0) ,
                 OxyColor.FromRgb(32, 74, 135),
            };
            model.PlotAreaBorderColor = OxyColors.White;
            LinearAxis axisX = new LinearAxis();
            axisX.TicklineColor = OxyColors.White;
            axisX.MinorTicklineColor = OxyColors.Gray;
            axisX.Position = AxisPosition.Bottom;
            model.Axes.Add(axisX);
            LinearAxis axisY = new LinearAxis();
            axisY.TicklineColor = OxyColors.White;
            axisY.MinorTicklineColor = OxyColors.Gray;
            axisY.Position = AxisPosition.Left;
            model.Axes.Add(axisY);
            model.TextColor = OxyColors.White;

            plot.Model = model;

            TextBox[] subvalue_boxes = new TextBox[] { latest_value1, latest_value2, latest_value3, latest_value4 };
            Label[] sublabel_boxes = new Label[] { lbl_latest_value1, lbl_latest_value2, lbl_latest_value3, lbl_latest_value4 };
            Label[] unitsLabels = new Label[] { lbl_unit1, lbl_unit2, lbl_unit3, lbl_unit4 };

            series = new LineSeries[4];
            // Sub-value names are '|'-separated and only the first four are shown; for "x|y" slots
            // 0 and 1 get the names, every shown slot gets the same units string, and slots 2 and
            // 3 are hidden with no series created.
            String[] splitSubvalues = subvalues.Split('|');
            for (int i = 0; i < 4; i++)
            {
                if (splitSubvalues.Length > i)
                {
                    // Set name and type
                    sublabel_boxes[i].Content = splitSubvalues[i];
                    sublabel_boxes[i].Foreground = model.DefaultColors[i].ToBrush();
                    unitsLabels[i].Content = units;

                    // Add graph series
                    series[i] = new LineSeries();
                    plot.Model.Series.Add(series[i]);

                    // Set textbox text color
                    subvalue_boxes[i].Foreground = model.DefaultColors[i].ToBrush();
                }
                else
                {
                    subvalue_boxes[i].Visibility = Visibility.Hidden;
                    sublabel_boxes[i].Visibility = Visibility.Hidden;
                    unitsLabels[i].Visibility = Visibility.Hidden;
                }
            }

            // As a background thread it does not keep the process alive once the foreground
            // threads end.
            Thread t = new Thread(TimeTracker);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Function for adding a new DataPoint with new values.
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="precision"></param>
        public void AddDataPoint(DownstreamPacket packet, int precision = 2)
        {
            // Value i of a packet goes to slot i, so a packet must carry no more values than there
            // are named sub-values, since only those slots have a series.
            TextBox[] subvalue_boxes = new TextBox[] { latest_value1, latest_value2, latest_value3, latest_value4 };

            DataPoint point;
            point.systemtimestamp = packet.timeStamp;
            // Milliseconds since MainWindow.bootTime, later plotted as seconds: 2500 ms becomes x
            // = 2.5.
            point.timestamp = (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - MainWindow.bootTime);
            double[] values = CalibrateValues(packet);
            point.values = values;
            for (int i = 0; i < values.Length; i++)
            {
                double value = values[i];
                // Invoke blocks until the UI thread has run the lambda, so the captured loop
                // variable i is read before the loop moves it on.
                this.Dispatcher.Invoke(() =>
                {
                    subvalue_boxes[i].Text = floatToString(value, precision);
                });

                LineSeries s = series[i];
                s.Points.Add(new OxyPlot.DataPoint(point.timestamp/1000.0, value));
                // Keeps a rolling window of the latest 100 points per series, dropping the oldest
                // first.
                if (s.Points.Count > 100)
                {
                    s.Points.RemoveAt(0);
                }

            }
            this.Dispatcher.Invoke(() =>
            {
                plot.Model.InvalidatePlot(true);
            });

            // Restarting the stopwatch makes the timer label count from this packet, and the
            // UpdateTimer call shows "0 s" right away instead of waiting for the next tick.
            watch.Reset();
            watch.Start();
            UpdateTimer();
            PacketCount++;
        }

        /// <summary>
        /// Its name hides OxyPlot.DataPoint in this class, which is why the series points use the
        /// qualified name.
        /// </summary>
        private struct DataPoint
        {
            public int timestamp;
            public int systemtimestamp;
            public double[] values;   
        }

        private double[] CalibrateValues(DownstreamPacket packet)
        {
            // The payload is ASCII text such as "1.5,2,-0.3"; parsing uses the invariant culture
            // so '.' is the decimal point whatever the system locale, and a field that is not a
            // number throws FormatException.
            string[] stringValues = Encoding.ASCII.GetString(packet.data).Split(',');

            double[] calibratedValues = new double[stringValues.Length];

            for (int i = 0; i < stringValues.Length; i++)
            {
                // With raw "1.5", factor 2 and offset 1 the stored value is 1.5 * 2 + 1 = 4.
                calibratedValues[i] = double.Parse(stringValues[i], CultureInfo.InvariantCulture) * ConversionFactorMultiplication[i] + ConversionFactorOffset[i];
            }

            return calibratedValues;
        }

        /// <summary>
        ///     Converts a float to a string with a given precision.
        ///     Used to reduce the amount of decoded text on screen
        /// </summary>
        /// <param name="value"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        private string floatToString(double value, int precision)
        {
            // A new NumberFormatInfo uses '.' as separator and NumberDecimalDigits sets the digits
            // for "F", so 3.14159 with precision 2 gives "3.14".
            return String.Format(new NumberFormatInfo { NumberDecimalDigits = precision}, "{0:F}", value);
        }

        /// <summary>
        /// Sets Button_Click event that resets the plot.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Reset axes
            plot.ResetAllAxes();
        }

        /// <summary>
        /// Measures the time 
        /// </summary>
        private void TimeTracker()
        {
            // Polls every 500 ms until AddDataPoint has counted a packet, so the stopwatch does
            // not start before data arrives.
            while (PacketCount == 0) // Wait untill packets are received
            {
                Thread.Sleep(500);
            }

            watch.Start();

            while (true) 
            {
                // The loop never ends; it relies on the thread being a background thread.
                Thread.Sleep(999);
                UpdateTimer();
            }
        }

        /// <summary>
        /// Update normal timer
        /// </summary>
        private void UpdateTimer()
        {
            String s = "";
            TimeSpan time = watch.Elapsed;
            // Zero hours and minutes are left out while seconds always show, so 65 s reads "1 min
            // 5 s" and 3725 s reads "1 h 2 min 5 s".
            if (time.Hours > 0) s += time.Hours.ToString() + " h ";
            if (time.Minutes > 0) s += time.Minutes.ToString() + " min ";
            s += watch.Elapsed.Seconds.ToString() + " s";
            this.Dispatcher.Invoke(() =>
            {
                lbl_timer.Content = s;
            });
        }

        /// <summary>
        /// Marking the event handled makes later handlers on its route skip it by default.
        /// </summary>
        private void Lbl_specifier_GotFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void Lbl_specifier_MouseEnter(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }
    }
}
