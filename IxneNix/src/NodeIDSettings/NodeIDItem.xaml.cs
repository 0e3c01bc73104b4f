/*
 * A WPF control that shows one node ID in a text box and its colour in a bordered swatch. The
 * nodeID and color fields hold the values, which are drawn when the control loads, or at once if
 * it is already loaded. Editing the ID, or picking a colour in a Windows Forms colour dialog,
 * updates the fields and raises OnSettingsChanged with the new values. The delete button raises
 * OnDeleteRequest with the current ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxneNix.NodeIDSettings
{
    /// <summary>
    /// Interaction logic for NodeIDItem.xaml
    /// </summary>
    public partial class NodeIDItem : UserControl
    {
        public event NodeIDChangeEventHandler OnSettingsChanged;
        public event NodeIDChangeEventHandler OnDeleteRequest;

        public delegate void NodeIDChangeEventHandler(object sender, SettingsChangeArgs e);

        public Color color;
        public int nodeID;
        public NodeIDItem()
        {
            Initialize();
        }

        private void Initialize()
        {
            InitializeComponent();
            this.Loaded += NodeIDItem_Loaded;
        }

        private void NodeIDItem_Loaded(object sender, RoutedEventArgs e)
        {
            setBorderandID(nodeID, color);
        }

        /// <summary>
        /// The fields are set before Initialize, so the Loaded handler draws these values.
        /// </summary>
        public NodeIDItem(int nodeID, Color color)
        {
            this.nodeID = nodeID;
            this.color = color;
            Initialize();

            if (this.IsLoaded)
            {
                setBorderandID(nodeID, color);
            }
        }

        /// <summary>
        /// Runs through the dispatcher, so callers on other threads can use it.
        /// </summary>
        private void setBorderandID(int nodeID, Color color)
        {
            Dispatcher.Invoke(() => {
                colorBorder.Background = new SolidColorBrush(color);
                box.Text = nodeID.ToString();
            });
        }

        private void OnChange()
        {
            if (OnSettingsChanged != null)
            {
                SettingsChangeArgs args = new SettingsChangeArgs(nodeID, color);
                OnSettingsChanged(this, args);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(OnDeleteRequest != null)
            {
                SettingsChangeArgs args = new SettingsChangeArgs(nodeID, color);
                OnDeleteRequest(this, args);
            }
        }

        private void Label_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        System.Drawing.Color mediaColorToDrawingColor(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        System.Windows.Media.Color drawingColorToMediaColor(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Only an ID that parses and differs from the current one is stored and reported. Text
        /// that does not parse stays in the box, and nodeID keeps its old value.
        /// </summary>
        private void box_LostFocus(object sender, RoutedEventArgs e)
        {

            if (int.TryParse(box.Text, out int res))
            {
                if(nodeID != res)
                {

                    nodeID = res;
                    OnChange();
                }
            }
        }

        /// <summary>
        /// The dialog opens on the current colour, and cancelling leaves everything unchanged. The
        /// two conversions copy alpha, red, green and blue as they are.
        /// </summary>
        private void colorBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorPickerDialog = new System.Windows.Forms.ColorDialog();
            colorPickerDialog.AllowFullOpen = true;
            colorPickerDialog.AnyColor = true;
            colorPickerDialog.SolidColorOnly = false;
            colorPickerDialog.Color = mediaColorToDrawingColor(color);
            if (colorPickerDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                color = drawingColorToMediaColor(colorPickerDialog.Color);
                setBorderandID(nodeID, color);
                OnChange();
            }
        }
    }

    /// <summary>
    /// Carries the node ID and colour at the time of the change or delete request.
    /// </summary>
    public class SettingsChangeArgs : EventArgs
    {
        public SettingsChangeArgs(int nodeID, Color color)
        {
            newNodeID = nodeID;
            newColor = color;
        }

        public int newNodeID;
        public Color newColor;
    }
}
