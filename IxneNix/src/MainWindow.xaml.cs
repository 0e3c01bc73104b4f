/*
 * Loads command, housekeeping and orbit definitions from the cfg folder at start, then wires the
 * modem, the command box and a one-minute map timer to the window. Incoming packets are routed by
 * their target and command IDs to the housekeeping panels, and unmatched packets go to the log.
 * Finished images are read from disk and opened in a new frame. Typed lines and script files both
 * go to RunScript, which steps through the script on a background thread, sending satellite
 * commands through the modem, setting variables and sleeping. Log and the status and image
 * handlers reach the controls through Dispatcher.Invoke, since their callers can run off the UI
 * thread.
 */
using Microsoft.Win32;
using One_Sgp4;
using SatelliteMap;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace IxneNix
{
    /// <summary>
    /// Joins the modem, the housekeeping panels, the command box, the scripts and the map.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The folder the program runs in: temp.jpg is written here and cfg\ is read from here.
        /// </summary>
        public static string folderPath = Environment.CurrentDirectory;
        /// <summary>
        /// Unix milliseconds at start; housekeeping plots count their time from it.
        /// </summary>
        public static readonly long bootTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        private LorderioModem modem = new LorderioModem();
        /// <summary>
        /// Filled once in the constructor and then only read, including by script threads, which
        /// match typed names against each entry's command field.
        /// </summary>
        private List<LorderioCommand> commands = new List<LorderioCommand>();
        /// <summary>
        /// Each packet is offered to every element in this list, in file order.
        /// </summary>
        private List<housekeeping_element> housekeeping = new List<housekeeping_element>();
        private Satellite satellite = new Satellite();
        /// <summary>
        /// A DispatcherTimer, so each tick runs UpdateMap on the UI thread.
        /// </summary>
        private DispatcherTimer mapTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };

        public MainWindow()
        {
            InitializeComponent();

            // Rows are command,target_id,command_id,parameter_types,explanation,parameter_explanation.
            foreach (string[] row in ReadCfgRows("commands.csv"))
            {
                // A row with fewer than six fields, or a non-integer ID, throws here and stops the
                // window from being built. With the '|' split, "a|b|" gives two parameter types,
                // and an empty field gives none.
                commands.Add(new LorderioCommand
                {
                    command = row[0],
                    target_id = int.Parse(row[1]),
                    command_id = int.Parse(row[2]),
                    parameter_types = row[3].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                    explanation = row[4],
                    parameter_explanation = row[5]
                });
            }
            commandBox.AddSuggestions(commands.Select(c => c.command));

            // Rows are type,subtype,subvalues,units,multipliers,offsets,targetID,commandID.
            foreach (string[] row in ReadCfgRows("housekeeping.csv"))
            {
                // Multipliers and offsets go through ReadNumbers. The element is both kept for
                // packet routing and shown in the panel.
                housekeeping_element element = new housekeeping_element(row[0], row[1], row[2], row[3], ReadNumbers(row[4]), ReadNumbers(row[5]), int.Parse(row[6]), int.Parse(row[7]));
                housekeeping.Add(element);
                housekeepingPanel.Children.Add(element);
            }

            // The name, then the two TLE lines.
            string[] tle = File.ReadAllLines(CfgPath("satellite.tle"));
            // A file with fewer than three lines throws IndexOutOfRangeException here.
            satellite.setTLE(tle[1], tle[2], tle[0]);
            satellite.SatelliteName = tle[0];
            map.SetMapImage(CfgPath("map.png"), MapProjectionType.Equirectangular);
            mapTimer.Tick += (sender, e) => UpdateMap();
            // The timer starts only after the first draw on Loaded, so no tick comes before the
            // map has been drawn once.
            Loaded += (sender, e) =>
            {
                UpdateMap();
                mapTimer.Start();
            };

            // The modem raises these on its own threads.
            modem.OnSatelliteConnect += (sender, e) => Dispatcher.Invoke(() => status.Text = "Connected: " + e.DeviceType);
            modem.OnSatelliteDisconnect += (sender, e) => Dispatcher.Invoke(() => status.Text = "Disconnected: " + e.DeviceType);
            modem.OnPacketReceive += Modem_OnPacketReceive;
            modem.OnImageComplete += Modem_OnImageComplete;
            // Started last, after every handler is attached, so events raised as soon as it runs
            // already have handlers.
            modem.StartModem();
        }

        private static string CfgPath(string name)
        {
            // Reads the current directory at each call, while folderPath keeps the value it had at
            // start.
            return Environment.CurrentDirectory + "\\cfg\\" + name;
        }

        private static IEnumerable<string[]> ReadCfgRows(string name)
        {
            // Lines that are empty or only whitespace are dropped. Every other line is split on
            // each comma, so a field cannot contain one.
            return File.ReadAllLines(CfgPath(name)).Where(line => line.Trim().Length > 0).Select(line => line.Split(','));
        }

        /// <summary>
        /// Numbers separated by '|', with '.' as the decimal separator.
        /// </summary>
        private static double[] ReadNumbers(string field)
        {
            // For example, "1|0.5" gives {1, 0.5}. An empty field, or one with an empty part,
            // throws FormatException.
            return field.Split('|').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        private void Log(string text)
        {
            // Invoke waits until the UI thread has appended the text, so calls from one thread
            // reach the log in the order they were made.
            Dispatcher.Invoke(() =>
            {
                log.AppendText(text + "\n");
                log.ScrollToEnd();
            });
        }

        /// <summary>
        /// The track from 45 minutes before now to 45 after, and the satellite where it is now.
        /// </summary>
        private void UpdateMap()
        {
            DateTime now = DateTime.UtcNow;
            // The track is recomputed on every tick over a 90-minute window centred on now.
            satellite.updateTrajectory(new EpochTime(now.AddMinutes(-45)), new EpochTime(now.AddMinutes(45)), 1);
            map.UpdateMap(satellite, new EpochTime(now));
        }

        /// <summary>
        /// Every housekeeping element with the packet's IDs takes it; a packet that none takes is logged.
        /// </summary>
        private void Modem_OnPacketReceive(object sender, PacketEventArgs e)
        {
            DownstreamPacket packet = e.Packet;
            bool taken = false;
            foreach (housekeeping_element element in housekeeping)
            {
                // Both IDs must match. Several elements with the same pair all receive the packet.
                if (element.TargetID == packet.targetID && element.CommandID == packet.commandID)
                {
                    element.AddDataPoint(packet);
                    taken = true;
                }
            }
            if (!taken)
            {
                Log("Packet " + packet.targetID + "/" + packet.commandID + ": " + Encoding.ASCII.GetString(packet.data));
            }
        }

        /// <summary>
        /// The image is read wholly into memory, so the next image can overwrite temp.jpg.
        /// </summary>
        private void Modem_OnImageComplete(object sender, PacketEventArgs e)
        {
            // The file is read on the raising thread; only building and showing the image need the
            // UI thread.
            byte[] bytes = File.ReadAllBytes(folderPath + "/temp.jpg");
            Dispatcher.Invoke(() =>
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                // OnLoad decodes the whole image at EndInit, so the bitmap no longer needs the
                // stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();

                ImageFrame frame = new ImageFrame("Image");
                frame.image.Source = image;
                frame.Show();
            });
        }

        private void NodeIDs_Click(object sender, RoutedEventArgs e)
        {
            new NodeIDSettings.NodeIDSettings().Show();
        }

        private void RunScript_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // ShowDialog returns a nullable bool, so both a cancel and null skip the run.
            if (dialog.ShowDialog() == true)
            {
                RunScript(File.ReadAllText(dialog.FileName));
            }
        }

        private void CommandBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            string text = commandBox.Text;
            commandBox.AddPreviousCommand(text);
            commandBox.Text = "";
            RunScript(text);
        }

        /// <summary>
        /// Runs the script on a background thread. An exception ends the run with its message in
        /// the log.
        /// </summary>
        private void RunScript(string code)
        {
            // Each run gets a new thread, so waits do not freeze the window, and two runs can go
            // at once.
            Thread thread = new Thread(() =>
            {
                try
                {
                    LorderioScript script = new LorderioScript(code, commands);
                    SystemCommand command;
                    while ((command = script.NextLine()) != null)
                    {
                        string[] words = command.line.Split(' ');
                        if (command.type == SystemCommandType.SatelliteCommand)
                        {
                            // The first word names the command. First throws when no definition
                            // matches, which ends the run through the catch below.
                            LorderioCommand lorderioCommand = commands.First(c => c.command == words[0]);
                            string[] parameters = words.Skip(1).Select(script.parseVariable).ToArray();
                            // If sentCount did not grow during SendCommand, nothing was sent, and
                            // the log says so.
                            int sent = modem.sentCount;
                            modem.SendCommand(LorderioModem.EncodeCommand(lorderioCommand, parameters));
                            Log((modem.sentCount > sent ? "Sent: " : "Not sent, no device: ") + string.Join(" ", words.Take(1).Concat(parameters)));
                        }
                        else if (command.type == SystemCommandType.Assigment)
                        {
                            // For "x = 5 + y", words[0] is x and the "=" at words[1] is skipped,
                            // leaving the terms for Evaluate.
                            script.GetVariable(words[0]).value = Evaluate(script, words.Skip(2).ToArray());
                        }
                        else if (command.type == SystemCommandType.BackEndCommand)
                        {
                            int time = int.Parse(script.parseVariable(words[1]));
                            // wait counts seconds and any other back-end word counts milliseconds:
                            // "wait 2" sleeps 2000 ms, while "wait_ms 2" sleeps 2 ms.
                            Thread.Sleep(words[0] == "wait" ? time * 1000 : time);
                        }
                        else
                        {
                            // An unknown line is logged, and the script goes on.
                            Log(command.line + ": not a known command");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the lines after the failing one are not run.
                    Log(ex.Message);
                }
            });
            // As a background thread, it does not keep the process alive once the window closes.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// A single term is read as it is; terms with + or - between them are integers, added and
        /// subtracted left to right. For example, "5 + y - 2" with y = 3 gives "6".
        /// </summary>
        private static string Evaluate(LorderioScript script, string[] terms)
        {
            // A single term is returned without parsing, so it can be text.
            if (terms.Length == 1) return script.parseVariable(terms[0]);
            int value = int.Parse(script.parseVariable(terms[0]));
            // Operators sit at odd indexes, with their operands after them. Any operator other
            // than "-" adds, and a trailing operator without an operand is ignored:
            // {"10","-","4","+"} gives 6.
            for (int i = 1; i + 1 < terms.Length; i += 2)
            {
                int term = int.Parse(script.parseVariable(terms[i + 1]));
                value = terms[i] == "-" ? value - term : value + term;
            }
            return value.ToString();
        }
    }
}
