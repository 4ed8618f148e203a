/*
 * Lets the user drive one motor at a time: each slider change or motor radio check sends the
 * checked motor's number and the slider value through the main window's serial packet sender.
 */
using System;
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
            InitializeComponent();
        }

        //把选中的电机号 (1-6) 和滑块的值发给飞控
        private void SendMotorTest()
        {
            RadioButton[] Motors = { RB_Motor1, RB_Motor2, RB_Motor3, RB_Motor4, RB_Motor5, RB_Motor6 };
            MainWindow BaseWindow = (MainWindow)Application.Current.MainWindow;
            for (int i = 0; i < Motors.Length; i++)
            {
                // IsChecked is nullable, so an indeterminate button is skipped too.
                if (Motors[i].IsChecked != true) continue;
                // Motor numbers are one-based, so index 2 sends 3; the slider's fractional part is
                // dropped, so 37.8 goes out as 37.
                Byte[] TxData = new Byte[] { (Byte)(i + 1), (Byte)S_TestVal.Value };
                BaseWindow.SenderPakeToUsart(ref TxData, BaseWindow.GlobarVal.CI_MotorTest, 2);
            }
        }

        private void S_TestVal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SendMotorTest();
        }

        private void RB_Motor_Checked(object sender, RoutedEventArgs e)
        {
            SendMotorTest();
        }
    }
}
