using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.Ports;
using Microsoft.Win32;
using System.Windows.Threading;

namespace DordeNia
{
    /// <summary>
    /// Window for testing the individual motors
    /// </summary>
    public partial class WinMotorTest : Window  
    {
       public WinMotorTest()
        {
            // Builds the slider and motor buttons; their fields are null until then.
            InitializeComponent();
        }

    }
}
