using System.Windows;

namespace IxneNix
{
    public partial class App : Application
    {
    }
}
