/*
 * An IMU orientation error notice whose only action, the button, closes the window.
 */
using System.Windows;

namespace DordeNia
{
    /// <summary>
    /// IMU 方向错误提示窗口
    /// </summary>
    public partial class Window2 : Window
    {
        public Window1 mWindow1;

        public Window2()
        {
            InitializeComponent();
        }

        private void IMU_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
