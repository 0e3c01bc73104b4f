/*
 * Editor window for pairs of node ID and color. The constructor loads pairs from
 * cfg\ColorsAndNodeIDs.csv, one "id,AARRGGBB" line each, and adds one NodeIDItem row per pair.
 * Each row's change and delete events recheck all rows for duplicate IDs and update the status
 * text. Saving, from the Save button or the prompt shown on closing, rewrites the file sorted by
 * ID and keeps only the first row of each ID.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxneNix.NodeIDSettings
{
    /// Used for -checking settings file for duplicate NodeIDs
    //          -modifying duplicate NodeIDs
    //          -creating new NodeIDs
    //          -updating the file when app is closed
    //          -adding/editing/removing color to NodeID
    public partial class NodeIDSettings : Window
    {
        private List<NodeIDItem> NodeItems = new List<NodeIDItem>();
        private bool hasDuplicates = false;
        private bool hasBeenModified = false;
        public NodeIDSettings()
        {
            InitializeComponent();
            // Each dictionary entry becomes one row, in the order the keys enumerate.
            Dictionary<int, Color> prefrences = LoadNodeIDColors();
            for (int i = 0; i < prefrences.Count; i++)
            {
                int[] keys = prefrences.Keys.ToArray();
                AddSettingsItem(keys[i], prefrences[keys[i]]);
            }

            // Hooking Closing lets the window ask about saving before it closes.
            this.Closing += NodeIDSettings_Closing;
        }
        private void AddSettingsItem(int nodeID, Color color)
        {
            NodeIDItem item = new NodeIDItem(nodeID, color);
            item.OnSettingsChanged += SettingsItem_OnSettingsChanged;
            item.OnDeleteRequest += SettingsItem_OnDeleteRequest;

            NodeItems.Add(item);
            // Thickness is a struct, so the margin is copied, changed and assigned back; changing
            // item.Margin.Bottom in place would not compile.
            Thickness margin = item.Margin;
            margin.Bottom = 5;
            margin.Top = 5;
            item.Margin = margin;
            stackPanel.Children.Add(item);
        }
        private void NodeIDSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var result = MessageBox.Show("Do you want to save changes?", "Save changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // No closes without writing, and Yes writes and then closes. Any other result, such as
            // Cancel, sets e.Cancel so the window stays open.
            if (result == MessageBoxResult.No)
            {
                return;
            }
            else if (result == MessageBoxResult.Yes)
            {
                UpdateSettingsFile();
            }
            else
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Builds uppercase AARRGGBB, for example opaque white gives "FFFFFFFF". This is the byte
        /// order that LoadNodeIDColors reads back through StringToByteArray.
        /// </summary>
        private string colorToHex(Color color)
        {
            string hex = "";
            hex += color.A.ToString("X2");
            hex += color.R.ToString("X2");
            hex += color.G.ToString("X2");
            hex += color.B.ToString("X2");
            return hex;
        }
        private void UpdateSettingsFile()
        {
           // OrderBy is stable, so among rows sharing an ID the earliest one in NodeItems is
           // written and later ones are skipped. For example, rows 3, 1, 3 write ID 1, then ID 3
           // with the first row's color.
           var temp = NodeItems.OrderBy(x => x.nodeID);
            var newFile = "";
            List<int> keys = new List<int>();
            foreach (NodeIDItem item in temp)
            {
                if (keys.Contains(item.nodeID))
                {
                    continue;
                }
                else
                {
                    keys.Add(item.nodeID);
                    newFile += item.nodeID.ToString() + "," + colorToHex(item.color) + "\r\n";
                }
            }
            var path = Environment.CurrentDirectory + "\\cfg\\ColorsAndNodeIDs.csv";
            // WriteAllText replaces the whole file, and the path is built from the current working
            // directory.
            File.WriteAllText(path, newFile);
        }
        private void SettingsItem_OnDeleteRequest(object sender, SettingsChangeArgs e)
        {
            // Removes the row from both the list and the panel, then reuses the change handler so
            // the duplicate warning reflects the remaining rows.
            NodeItems.Remove((NodeIDItem)sender);
            stackPanel.Children.Remove((NodeIDItem)sender);
            SettingsItem_OnSettingsChanged(sender, e);
        }
        private void SettingsItem_OnSettingsChanged(object sender, SettingsChangeArgs e)
        {
            hasDuplicates = checkForDuplicates();
            if (hasDuplicates)
            {
                statusbox.Text = "Warning: Contains duplicates";
            }
            else
            {
                statusbox.Text = "";
            }
            hasBeenModified = true;
        }
        private bool checkForDuplicates()
        {
            // Compares every pair once and stops at the first shared ID.
            for (int i = 0; i < NodeItems.Count; i++)
            {
                for (int j = i + 1; j < NodeItems.Count; j++)
                {
                    if (NodeItems[i].nodeID == NodeItems[j].nodeID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private Dictionary<int, Color> LoadNodeIDColors()
        {
            string file = ReadCfgFile("ColorsAndNodeIDs.csv");
            // Lines written with "\r\n" keep a trailing '\r' after this split, but
            // StringToByteArray strips whitespace, so the color still parses.
            string[] argArray = file.Split('\n');
            Dictionary<int, Color> prefrences = new Dictionary<int, Color>();
            for (int i = 0; i < argArray.Length; i++)
            {
                string[] args = argArray[i].Split(',');
                // Skips lines without exactly one comma, including the empty line after the final
                // "\r\n".
                if (args.Length != 2)
                {
                    continue;
                }
                else
                {
                    if (!(int.TryParse(args[0], out int key)))
                    {
                        continue;
                    }
                    else if (key < 1)
                    {
                        continue;
                    }
                    else
                    {
                        // Expects four bytes, in the order A, R, G, B.
                        byte[] temp = StringToByteArray(args[1]);
                        prefrences.Add(key, Color.FromArgb(temp[0], temp[1], temp[2], temp[3]));
                    }
                }
            }
            return prefrences;
        }
        private string ReadCfgFile(string cmdfile)
        {
            try 
            { 
                // A missing or unreadable file gives an empty string, which produces no rows.
                return File.ReadAllText(Environment.CurrentDirectory + "\\cfg\\" + cmdfile); 
            }
            catch { return ""; }
        }
        public static byte[] StringToByteArray(string hex)
        {
            // Drops all whitespace, then turns each two-character pair into a base-16 byte. For
            // example, "FF 00 80 10" gives 255, 0, 128, 16.
            hex = new string(hex.Where(c => !Char.IsWhiteSpace(c)).ToArray());
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        private int highestKey()
        {
            // Starts at 0, so an empty list makes the next added ID 1.
            int key = 0;
            for (int i = 0; i < NodeItems.Count; i++)
            {
                if (NodeItems[i].nodeID > key)
                    key = NodeItems[i].nodeID;
            }
            return key;
        }
        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            // One above the current highest ID, so a new row does not reuse any existing ID. It
            // starts out white.
            int highKey = highestKey() + 1;
            AddSettingsItem(highKey, Colors.White);
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // With duplicates present, Yes writes the file with the extra rows collapsed, and No
            // writes nothing.
            if (hasDuplicates)
            {
                var result = MessageBox.Show("Would you like to continue?", "Duplicate values will be deleted", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    UpdateSettingsFile();
                    return;
                }
                else if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            else
            {
                UpdateSettingsFile();
            }
        }
    }
}
