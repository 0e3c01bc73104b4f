/*
 * WPF window code-behind whose constructors load the XAML markup, one also setting the window
 * title.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxneNix
{
	/// <summary>
	/// Interaction logic for ImageFrame.xaml
	/// </summary>
	public partial class ImageFrame : Window
	{
		public ImageFrame()
		{
			InitializeComponent();
		}

		public ImageFrame(string title)
		{
			InitializeComponent();
			Title = title;
		}
	}
}
