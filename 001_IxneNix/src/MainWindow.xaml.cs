using System;
using System.Windows;

namespace IxneNix
{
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

        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
