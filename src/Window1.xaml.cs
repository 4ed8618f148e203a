/*
 * Drives a WPF window that talks to a connected controller through the owning main window
 * (BaseWindow), which holds the shared parameter arrays in GlobarVal and sends packets with
 * SenderPakeToUsart. A 30 ms DispatcherTimer polls BaseWindow.LinkF, shows or clears the link
 * state, checks the reported firmware version, and sets BaseWindow.DataReadMode from the selected
 * tab and the Updating flag. Read buttons request FSParameter or SYSParameter, and the Show...
 * methods copy the arrays into the controls. Write buttons clamp the edited text back into the
 * arrays and send them. Firmware upload runs on a BackgroundWorker, which sends the file in
 * echoed, checksummed 512-byte chunks. Window_Loaded must run LoadLangList, then LoadLanguage,
 * then checkapprun, because the duplicate-instance message comes from the language file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using System.Security;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Security.Permissions;

namespace DordeNia
{
    /// <summary>
    /// Window1.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Owning window that all device I/O and shared state go through. The creator must assign
        /// it, and until then dTimer_Tick returns at once.
        /// </summary>
        public MainWindow BaseWindow;//声明主窗体变量
        /// <summary>
        /// Modal axis-error dialog. It is rebuilt whenever the previous instance is no longer
        /// visible.
        /// </summary>
        public Window2 IMU_Window;
        /// <summary>
        /// Firmware path, copied from the file button's Content on the UI thread and then read by
        /// MainControlUpgrade on the worker thread.
        /// </summary>
        public string binfilepath;
        public byte BldcAdder;
        
        /// <summary>
        /// Snapshot of FSParameter taken each time ShowParameterToWindow runs. B_Import_Click saves
        /// and restores it around its refresh.
        /// </summary>
        public int[] ParameterCopy;
        /// <summary>
        /// Cleared by the timer while the link is down. Together with Updating, it decides which
        /// DataReadMode the timer sets.
        /// </summary>
        public bool HW_information = false;
        /// <summary>
        /// Set when an upload starts and cleared by CLear_Text. While true, the timer always sets
        /// DataReadMode to 0xff.
        /// </summary>
        public bool Updating = false;
        private string IdStr;
        //下面是多语言化用的
        public string IMU_Error;
        public string IMU_Clear_1;
        public string IMU_Clear_2;
        public string IMU_Button;
        /// <summary>
        /// Text form of FSParameter. ShowParameterInTextBox builds it, B_Export_Click writes it,
        /// and B_Import_Click replaces and parses it.
        /// </summary>
        private string ParameterString;
        private WinMotorTest mWinMotorTest;

        /// <summary>
        /// Localized message strings loaded last in LoadLanguage. They stay null if any earlier
        /// node lookup throws on the first load.
        /// </summary>
        private string UpdateErrStr;
        private string UpdateFileErrStr;
        private string SetLevelStr;
        private string Str_ParameterConfirm;
        private string Str_AppRunAlready;
        private string SwVerErr;
        private string ToolsVerErr;
        /// <summary>
        /// Counts every running process whose main window title contains a fixed substring. This
        /// instance counts once its own window has a title, so a count above one means another copy
        /// is open, and this window then closes after a message.
        /// </summary>
        public void checkapprun()
        {
            // The process name is only used as a prefix of the message.
            string name = Process.GetCurrentProcess().ProcessName;
            Process[] pross = Process.GetProcesses();
            int count = 0;

            for (int i = 0; i < pross.Length; i++)
            {

                // Processes without a main window have an empty title and never match.
                if (pross[i].MainWindowTitle.IndexOf("LormeTiaTools") > -1)
                    count++;
            }
            if (count > 1)
            {
                MessageBox.Show(name + Str_AppRunAlready);
                Close();
            }
        }

        /// <summary>
        /// DES-encrypts a byte array in the provider's default mode and padding. The 8-byte key and
        /// 8-byte IV are the first 16 bytes of a SHA-1 hash of keyStr in the system default
        /// encoding; the last 4 hash bytes are unused. DecryptFile derives the key the same way, so
        /// output made with the same keyStr can be read back. With the default padding, 100 input
        /// bytes give 104 output bytes.
        /// </summary>
        public byte[] EncryptFile(byte[] inputByteArray, string keyStr)
        {
            string decode_keyStr = "YOUR_FILE_KEY";//密钥  
            DESCryptoServiceProvider Des = new DESCryptoServiceProvider();

            // Only an exact empty string selects the built-in key. The callers here always pass
            // "".
            if (keyStr == "")
                keyStr = decode_keyStr;

            byte[] key = Encoding.Default.GetBytes(keyStr);
            SHA1 sha = new SHA1Managed();
            byte[] hb = sha.ComputeHash(key);

            byte[] b_key = new byte[8];
            byte[] b_iv = new byte[8];
            for (int i = 0; i < 8; i++)
                b_key[i] = hb[i];
            for (int i = 8; i < 16; i++)
                b_iv[i - 8] = hb[i];

            Des.Key = b_key;
            Des.IV = b_iv;
            MemoryStream mStream = new MemoryStream();

            CryptoStream cStream = new CryptoStream(mStream, Des.CreateEncryptor(), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padded last block, so the array must be taken after it to
            // hold the full ciphertext.
            cStream.FlushFinalBlock();
            byte[] toEncryptedArray = mStream.ToArray();
            
            cStream.Close();
            mStream.Close();
            return toEncryptedArray;
        }
        /// <summary>
        /// 解密申请方法
        /// </summary>
        public byte[] DecryptFile(string filePath , string keyStr)
        {
            string decode_keyStr = "YOUR_FILE_KEY";//密钥  
            DESCryptoServiceProvider Des = new DESCryptoServiceProvider();
            
            if (keyStr == "")
                keyStr = decode_keyStr;
            
            FileStream fsEncrypted = File.OpenRead(filePath);

            byte[] inputByteArray = new byte[fsEncrypted.Length];
            // The whole file is read in one call into a buffer sized from the stream length.
            fsEncrypted.Read(inputByteArray, 0, (int)fsEncrypted.Length);
            fsEncrypted.Close();

            byte[] key = Encoding.Default.GetBytes(keyStr);
            SHA1 sha = new SHA1Managed();
            byte[] hb = sha.ComputeHash(key);

            byte[] b_key = new byte[8]; 
            byte[] b_iv = new byte[8];
            for (int i = 0; i < 8; i++)
                b_key[i] = hb[i];
            for(int i=8;i<16;i++)
                b_iv[i-8]= hb[i];

            Des.Key = b_key;
            Des.IV = b_iv;
            byte[] decryptedAry;
            
            MemoryStream mStream = new MemoryStream();//定义内存流
            CryptoStream cStream = new CryptoStream(mStream, Des.CreateDecryptor(), CryptoStreamMode.Write);

            // Any exception during the write or the final block, such as a padding check failing,
            // is turned into a null result.
            try
            {
                cStream.Write(inputByteArray, 0, inputByteArray.Length);  
                cStream.FlushFinalBlock();
                decryptedAry = mStream.ToArray();
                cStream.Close();
            }
            catch
            {
                decryptedAry = null;
            }
            mStream.Close();
            return decryptedAry;
        }

        
        /// <summary>
        /// Reloads the UI text for one language prefix from Language.xml in the application folder.
        /// Each node name is Lang plus a suffix. A ".LabStr" node holds one label per line: spaces
        /// are removed, lines are split, and "_" is turned back into a space, so "Start_Update"
        /// shows as "Start Update". A missing node throws inside the try, and the empty catch
        /// leaves every later control and string at its previous value.
        /// </summary>
        public void LoadLanguage(string Lang)
        {

            XmlDocument xmlDoc = new XmlDocument();
            XmlNode tempNode;
            try
            {
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "Language.xml");
                string[] NodeStr = {".Tab.state",".Tab.CtrGain",".Tab.Balance",".Tab.joystick",
                                   ".Tab.firmware",".Tab.Pid",".Button.Read",".Button.Write",
                                   ".Button.Import",".Button.Export",".Tab.FlightFrame"};
                // Every one of these eleven nodes must exist, or the rest of the method is skipped
                // through the catch.
                string[] NodeLan = new string[NodeStr.Length];//数组用来存放查找结果

                for (int i = 0; i < NodeLan.Length; i++)
                {
                    tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[i]);
                    NodeLan[i] = tempNode.InnerText;
                }


                int pos = 0;

                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[0] + ".LabStr");
                string tempString;
                tempString = tempNode.InnerText;
                tempString = tempString.Replace(" ", "");
                string[] Lab = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lab.Length; i++)
                {
                    Lab[i] = Lab[i].Replace("_", " ");
                }

                // Each block overwrites Lab, so only the list read last before the assignments
                // below reaches the controls.
                pos = 0;
                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[1] + ".LabStr");
                tempString = tempNode.InnerText;
                tempString = tempString.Replace(" ", "");
                Lab = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lab.Length; i++)
                {
                    Lab[i] = Lab[i].Replace("_", " ");
                }

                pos = 0;
                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[2] + ".LabStr");
                tempString = tempNode.InnerText;
                tempString = tempString.Replace(" ", "");
                Lab = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lab.Length; i++)
                {
                    Lab[i] = Lab[i].Replace("_", " ");
                }

                pos = 0;
                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[3] + ".LabStr");
                tempString = tempNode.InnerText;
                tempString = tempString.Replace(" ", "");
                Lab = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lab.Length; i++)
                {
                    Lab[i] = Lab[i].Replace("_", " ");
                }

                pos = 0;
                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[4] + ".LabStr");
                tempString = tempNode.InnerText;
                tempString = tempString.Replace(" ", "");
                Lab = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lab.Length; i++)
                {
                    Lab[i] = Lab[i].Replace("_", " ");
                }


                // These sixteen labels come from the ".Tab.firmware.LabStr" list and are used
                // strictly in order. That list must hold at least sixteen lines, or indexing
                // throws and the later message strings are not loaded.
                pos = 0;
                GB_UpdateMc.Header = Lab[pos++];
                HW_ID_L.Content = Lab[pos++];
                SN_NO_L.Content = Lab[pos++];
                FW_ver_L.Content = Lab[pos++];

                FW_Info.Header = Lab[pos++];
                B_MC_Update_SFile.Content = Lab[pos++];
                B_UpdateMC_Cancel.Content = Lab[pos++];
                B_MC_Update_Start.Content = Lab[pos++];

                IMU.Header = Lab[pos++];

                IMU_Gyro.Header = Lab[pos++];
                IMU_Acc.Header = Lab[pos++];

                Show_Info.Text = Lab[pos++];
                Clear_IMU.Content = Lab[pos++];
                IMU_Error = Lab[pos++];
                IMU_Clear_1 = Lab[pos++];
                IMU_Clear_2 = Lab[pos++];
                IMU_Button = Lab[pos++];

                // The ".Tab.Pid.LabStr" list is read here and checked for existence, but no
                // control in the shown code takes its entries.
                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + NodeStr[5] + ".LabStr");
                tempString = tempNode.InnerText;
                tempString = tempString.Replace(" ", "");
                Lab = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lab.Length; i++)
                {
                    Lab[i] = Lab[i].Replace("_", " ");
                }


                pos = 0;
                // Message strings used by the timer, the upload, the write paths and checkapprun.
                // They are read only if every lookup above succeeded.
                UpdateErrStr = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".UpdateErr").InnerText;
                UpdateFileErrStr = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".FileErr").InnerText;
                SwVerErr = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".SwVerErr").InnerText;
                ToolsVerErr = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".ToolsVerErr").InnerText;
                SetLevelStr = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".SetLevel").InnerText;
                Str_ParameterConfirm = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".ParModeConf").InnerText;
                Str_AppRunAlready = xmlDoc.SelectSingleNode("Language").SelectSingleNode(Lang + ".AppyRunAlready").InnerText;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Fills CB_LangList from the "LList" node, one language prefix per line, and selects the
        /// first one. Unlike LoadLanguage, it rethrows every failure to Window_Loaded, including a
        /// missing file, a missing node or an empty list, where Items[0] throws.
        /// </summary>
        public void LoadLangList()
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "Language.xml");
                XmlNode tempNode;
                tempNode = xmlDoc.SelectSingleNode("Language").SelectSingleNode("LList");
                string tempString = tempNode.InnerText;
                // Spaces are removed before splitting, so a prefix cannot contain a space.
                tempString = tempString.Replace(" ", "");
                string[] Lan = tempString.Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < Lan.Length; i++)
                {
                    if (Lan[i] != "") CB_LangList.Items.Add(Lan[i]);
                }
                CB_LangList.Text = CB_LangList.Items[0].ToString();
            }
            catch (XmlException xe)
            {
                throw xe;
            }
            catch (IOException ioe)
            {
                throw ioe;
            }
            catch (System.ArgumentNullException ne)
            {
                throw ne;
            }
            catch (System.ArgumentException ae)
            {
                throw ae;
            }
            catch (Exception e)
            {
                throw e;
            }            
        }

        /// <summary>
        /// Starts the polling timer before BaseWindow is assigned. DispatcherTimer ticks run on the
        /// UI thread, and the tick guard covers the unassigned case. The indicators start hidden,
        /// and both parameter write buttons stay disabled until a read fills the controls.
        /// </summary>
        public Window1()
        {
            InitializeComponent();

            DispatcherTimer dTimer = new DispatcherTimer();
            dTimer.Tick += new EventHandler(dTimer_Tick);
            dTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
            dTimer.Start();
            Arc_IsLink.Visibility = Visibility.Hidden;
            Arc_IsRead.Visibility = Visibility.Hidden;
            Sensor.Visibility = Visibility.Hidden;
            checkBox1.Visibility = Visibility.Hidden;
            R_M_r.Visibility = Visibility.Hidden;
            P_M_r.Visibility = Visibility.Hidden;
            BottomStatusBar.Visibility = Visibility.Hidden;
            Parameter_W.IsEnabled = false;
            P_Wirte.IsEnabled = false;
            

        }

        /// <summary>
        /// Resets every displayed value to zero, formatted like live data ("F2", so "0.00" or
        /// "0,00" depending on culture). It also clears Updating. The timer calls it on every tick
        /// while the link is down.
        /// </summary>
        public void CLear_Text()
        {
            Updating = false;
            HW_ID_T.Text = Convert.ToDouble(0).ToString("F2");// Hard_Id;
            SN_NO_T.Text = Convert.ToDouble(0).ToString("F2");
            FW_ver_T.Text = Convert.ToDouble(0).ToString("F2");//软件版本号

            G_x.Text = Convert.ToDouble(0).ToString("F2");
            G_y.Text = Convert.ToDouble(0).ToString("F2");
            G_z.Text = Convert.ToDouble(0).ToString("F2");
            Acc_x.Text = Convert.ToDouble(0).ToString("F2");
            Acc_y.Text = Convert.ToDouble(0).ToString("F2");
            Acc_z.Text = Convert.ToDouble(0).ToString("F2");

            // Resets each axis combo to the text of its first item.
            X_Angle.Text = ((ComboBoxItem)X_Angle.Items[0]).Content.ToString();
            Y_Angle.Text = ((ComboBoxItem)Y_Angle.Items[0]).Content.ToString();
            Z_Angle.Text = ((ComboBoxItem)Z_Angle.Items[0]).Content.ToString();

            P_Slid.Value = 0;
            R_Slid.Value = 0;
            Y_Slid.Value = 0;

            R_P.Text = 0.ToString();
            R_D.Text = 0.ToString();
            R_Power.Text = 0.ToString();
            P_P.Text = 0.ToString();
            P_D.Text = 0.ToString();
            P_Power.Text = 0.ToString();
            Y_P.Text = 0.ToString();
            Y_D.Text = 0.ToString();
            Y_Power.Text = 0.ToString();
            Y_Rate.Text = 0.ToString();
            
        }

        
        /// <summary>
        /// Runs every 30 ms on the UI thread and does nothing while BaseWindow is unset or this
        /// window is hidden. It mirrors the link state, checks the reported firmware version once
        /// per new description, and then chooses DataReadMode.
        /// </summary>
        private void dTimer_Tick(object sender, EventArgs e)
        {
            if (BaseWindow == null) return;
            if (!this.IsVisible) return;
            if (BaseWindow.LinkF)
            {
                UsbLink();
            }
            else
            {
                CLear_Text();
                UsbLinkLost();
                B_Import.IsEnabled = false;
                B_Export.IsEnabled = false;
                B_WriteParameter.IsEnabled = false;
                HW_information = false;
            }

            // A non-empty FlightDesString triggers the version check. Clearing it after a failed
            // check shows the message only once until B_RefMCSWInf_Click or a new reading sets it
            // again.
            if (BaseWindow.GlobarVal.FlightDesString != "")
            {
                if (BaseWindow.CurrSWSubVer < BaseWindow.GlobarVal.MinSwVer)
                {
                    BaseWindow.GlobarVal.FlightDesString = "";//只提示一次, 再读到版本时再提示
                    MessageBox.Show(SwVerErr);
                    B_ReadParameter.IsEnabled = false;
                }
                else
                    B_ReadParameter.IsEnabled = true;
            }
            
            // Order matters. With no hardware info and no upload, the mode is 3. With hardware
            // info on the firmware tab and no upload, it is 1. Every other case, including any
            // upload, gives 0xff, the same value B_MC_Update_Start_Click sets.
            if (!HW_information && !Updating)
            {
                BaseWindow.DataReadMode = 3;
            }
            else if (HW_information && !Updating && ((TabItem)Tab_MainPage.SelectedItem).Name == "TabI_Firmware")
            {
                BaseWindow.DataReadMode = 1;
            }

            else if (((TabItem)Tab_MainPage.SelectedItem).Name == "TabI_Pid")
            {
                BaseWindow.DataReadMode = 0xff;
            }
            else if (((TabItem)Tab_MainPage.SelectedItem).Name == "Parameter")
            {
                BaseWindow.DataReadMode = 0xff;
            }
            else
                BaseWindow.DataReadMode = 0xff;
        }

       
        /// <summary>
        /// Shows the link indicator and its label. It is called on every tick while
        /// BaseWindow.LinkF is true.
        /// </summary>
        public void UsbLink()
        {
            Arc_IsLink.Visibility = Visibility.Visible;
            L_IsLink.Content = ("Usb Link.");

        }
        /// <summary>
        /// Hides both the link indicator and the read indicator, so a later read has to show
        /// Arc_IsRead again.
        /// </summary>
        public void UsbLinkLost()
        {                  
            Arc_IsLink.Visibility = Visibility.Hidden;
            Arc_IsRead.Visibility = Visibility.Hidden;
            
            
            L_IsLink.Content = ("Usb Link Lost");
           
            
        }

        /// <summary>
        /// Shows the first six Sensor_D values scaled down by 100, so a raw 1234 is shown as
        /// "12.34". The same values go into two sets of text boxes: the T_ boxes and the G_/Acc_
        /// boxes.
        /// </summary>
        public void Show_sensor()
        {
            T_G_X.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[0]) / 100).ToString("F2");
            T_G_Y.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[1]) / 100).ToString("F2");
            T_G_Z.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[2]) / 100).ToString("F2");
            T_A_X.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[3]) / 100).ToString("F2");
            T_A_Y.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[4]) / 100).ToString("F2");
            T_A_Z.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[5]) / 100).ToString("F2");
            G_x.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[0]) / 100).ToString("F2");
            G_y.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[1]) / 100).ToString("F2");
            G_z.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[2]) / 100).ToString("F2");
            Acc_x.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[3]) / 100).ToString("F2");
            Acc_y.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[4]) / 100).ToString("F2");
            Acc_z.Text = (Convert.ToDouble(BaseWindow.GlobarVal.Sensor_D[5]) / 100).ToString("F2");
        }

        /// <summary>
        /// HW_ID_T gets CurrHWVer and SN_NO_T gets CurrHwId. CurrSWSubVer is shown in thousandths,
        /// so 1203 is shown as "1.203".
        /// </summary>
        public void Show_HW_Info()
        {

            HW_ID_T.Text = BaseWindow.CurrHWVer.ToString();
            SN_NO_T.Text = BaseWindow.CurrHwId.ToString();
            FW_ver_T.Text = (Convert.ToDouble(BaseWindow.CurrSWSubVer)/1000).ToString("F3");
        }

        
        /// <summary>
        /// Builds ParameterString from FSParameter. Each value is formatted "d10" (zero-padded to
        /// ten digits) and followed by a space, and a line break comes after every fifth value. It
        /// shows the read indicator even when it then returns early on a null array.
        /// </summary>
        public void ShowParameterInTextBox()
        {
            Arc_IsRead.Visibility = Visibility.Visible;
            if (BaseWindow == null) return;
            if (BaseWindow.GlobarVal == null) return;
            if (BaseWindow.GlobarVal.FSParameter == null) return;
            
            ParameterString = "";
            int j, pos = 0;
            for (j = 0; j < BaseWindow.GlobarVal.FSParameter.Length; j++)
            {
                ParameterString += ((BaseWindow.GlobarVal.FSParameter[j]).ToString("d10") + " ");
                pos++;
                if (pos > 4)
                { pos = 0; ParameterString += Environment.NewLine; }
            }
            // With five values, the text ends in a space and a two-character line break, and these
            // last three characters are removed here.
            ParameterString = ParameterString.Substring(0, ParameterString.Length - 3);
        }

        /// <summary>
        /// Copies FSParameter into the PID text boxes and takes the ParameterCopy snapshot. It also
        /// enables the write, import and export buttons, which the read click disabled. Roll and
        /// pitch slots come from index fields in GlobarVal, and the yaw slots are the fixed indexes
        /// 10 to 13. UpdateParameter_Window writes back to the same slots.
        /// </summary>
        public void ShowParameterToWindow()
        {
            if (BaseWindow == null) return;
            if (BaseWindow.GlobarVal == null) return;
            if (BaseWindow.GlobarVal.FSParameter == null) return;

            ShowParameterInTextBox();

            ParameterCopy = new int[BaseWindow.GlobarVal.FSParameter.Length];
            BaseWindow.GlobarVal.FSParameter.CopyTo(ParameterCopy, 0);

            P_Wirte.IsEnabled = true;
            B_Import.IsEnabled = true;
            B_Export.IsEnabled = true;
            R_P.Text = BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Roll_P].ToString();
            R_D.Text = BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Roll_D].ToString();
            R_Power.Text = BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Roll_Power].ToString();
            P_P.Text = BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Pitch_P].ToString();
            P_D.Text = BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Pitch_D].ToString();
            P_Power.Text = BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Pitch_Power].ToString();
            Y_P.Text = BaseWindow.GlobarVal.FSParameter[10].ToString();
            Y_D.Text = BaseWindow.GlobarVal.FSParameter[11].ToString();
            Y_Power.Text = BaseWindow.GlobarVal.FSParameter[12].ToString();
            Y_Rate.Text = BaseWindow.GlobarVal.FSParameter[13].ToString();
        }
        public void ShowParameterToWindow1()
        {
        }

        /// <summary>
        /// Shows the tool-version error with the version in tenths, so 12 is shown as "1.2", and
        /// disables parameter writing.
        /// </summary>
        public void ShowToolsVerErr(byte tVer)
        {
            double tVersion = Convert.ToDouble(tVer);
            tVersion /= 10;
            MessageBox.Show(ToolsVerErr + tVersion.ToString());
            B_WriteParameter.IsEnabled = false;
        }
        
        /// <summary>
        /// Clamps s into [min, max], checking max first. For example, (12000, 10000, 0) gives 10000
        /// and (-5, 10000, 0) gives 0.
        /// </summary>
        private int MaxMinLimit(int s, int max, int min)
        {
            if (s > max) return max;
            else if (s < min) return min;
            else return s;

        }
        /// <summary>
        /// Parses the ten PID text boxes and stores them into FSParameter. Convert.ToInt32 throws
        /// on non-numeric or out-of-range text. Because tempU is built completely before any
        /// assignment, a throw leaves FSParameter untouched, and B_WriteParameter_Click reports it.
        /// Values are clamped to 0..10000, except Y_Rate, which is clamped to 0..350, so the ushort
        /// casts cannot wrap.
        /// </summary>
        private void UpdateParameter_Window()
        {
            if (BaseWindow == null) return;
            if (BaseWindow.GlobarVal == null) return;
            if (BaseWindow.GlobarVal.FSParameter == null) return;
            
            ushort[] tempU = new ushort[] {
                                    (ushort)MaxMinLimit(Convert.ToInt32(R_P.Text),10000,0),
                                    (ushort)MaxMinLimit(Convert.ToInt32(R_D.Text),10000,0),
                                    (ushort)MaxMinLimit(Convert.ToInt32(R_Power.Text),10000,0),

                                    (ushort)MaxMinLimit(Convert.ToInt32(P_P.Text),10000,0),
                                    (ushort)MaxMinLimit(Convert.ToInt32(P_D.Text),10000,0),
                                    (ushort)MaxMinLimit(Convert.ToInt32(P_Power.Text),10000,0),

                                    (ushort)MaxMinLimit(Convert.ToInt32(Y_P.Text),10000,0),
                                    (ushort)MaxMinLimit(Convert.ToInt32(Y_D.Text),10000,0),
                                    (ushort)MaxMinLimit(Convert.ToInt32(Y_Power.Text),10000,0),

                                    (ushort)MaxMinLimit(Convert.ToInt32(Y_Rate.Text),350,0)
                    };

            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Roll_P] = tempU[0];
            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Roll_D] = tempU[1];
            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Roll_Power] = tempU[2];

            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Pitch_P] = tempU[3];
            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Pitch_D] = tempU[4];
            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.Pitch_Power] = tempU[5];

            BaseWindow.GlobarVal.FSParameter[10] = tempU[6];
            BaseWindow.GlobarVal.FSParameter[11] = tempU[7];
            BaseWindow.GlobarVal.FSParameter[12] = tempU[8];
            BaseWindow.GlobarVal.FSParameter[13] = tempU[9];
            // Rebuilds ParameterString so that a later export matches the values just written.
            ShowParameterInTextBox();
        }
        /// <summary>
        /// Validates the three axis selections and stores them, with the sliders and Max_Angle,
        /// into SYSParameter. A SelectedIndex outside 0..5 (including -1) throws
        /// IndexOutOfRangeException on NumTemp, which Parameter_W_Click reports.
        /// </summary>
        private void UpdateParameter_Window_P()
        {
            if (BaseWindow == null) return;
            if (BaseWindow.GlobarVal == null) return;
            if (BaseWindow.GlobarVal.SYSParameter == null) return;
            int[] NumTemp = new int[] { 0, 1, 2, 3, 4, 5 };
            UInt32 X_Angle_temp = 0, Y_Angle_temp = 0, Z_Angle_temp = 0;

            X_Angle_temp = (uint)NumTemp[X_Angle.SelectedIndex];
            Y_Angle_temp = (uint)NumTemp[Y_Angle.SelectedIndex];
            Z_Angle_temp = (uint)NumTemp[Z_Angle.SelectedIndex];


            UInt32 tempY = 0;
            UInt32 tempR = 0;
            UInt32 tempP = 0;
            // Indexes 3 to 5 fold onto 0 to 2, so items i and i+3 count as the same axis. For
            // example, selections 0, 4 and 5 fold to 0, 1 and 2.
            if (X_Angle_temp > 2 && X_Angle_temp < 6)
                tempY = X_Angle_temp - 3;
            else
                tempY = X_Angle_temp;
            if (Y_Angle_temp > 2 && Y_Angle_temp < 6)
                tempP = Y_Angle_temp - 3;
            else
                tempP = Y_Angle_temp;
            if (Z_Angle_temp > 2 && Z_Angle_temp < 6)
                tempR = Z_Angle_temp - 3;
            else
                tempR = Z_Angle_temp;

            // The sum test together with tempY != tempP accepts exactly the permutations of 0, 1
            // and 2, so each folded axis must be used once. Selections 1, 1, 1 sum to 3 but fail
            // the second test.
            if (tempY + tempP + tempR != 3 || tempY == tempP)//Y,Y,Y 的和也是 3
            {
                if (IMU_Window != null)
                {
                    // A closed WPF window cannot be shown again, so a dialog that is no longer
                    // visible is replaced rather than reused.
                    if (!IMU_Window.IsVisible)
                    {
                        IMU_Window = new Window2();
                        IMU_Window.mWindow1 = this;
                        IMU_Window.IMU_T.Text = IMU_Error;
                        IMU_Window.IMU_Button.Content = IMU_Button;
                    }
                }
                else
                {
                    IMU_Window = new Window2();
                    IMU_Window.mWindow1 = this;
                    IMU_Window.IMU_T.Text = IMU_Error;
                    IMU_Window.IMU_Button.Content = IMU_Button;
                }
                IMU_Window.ShowDialog();
                // The method returns without throwing, so Parameter_W_Click goes on and sends
                // SYSParameter with its previous contents.
                return;
            }

            BaseWindow.GlobarVal.SYSParameter[0] = (ushort)X_Angle_temp;
            BaseWindow.GlobarVal.SYSParameter[1] = (ushort)Y_Angle_temp;
            BaseWindow.GlobarVal.SYSParameter[2] = (ushort)Z_Angle_temp;
            BaseWindow.GlobarVal.SYSParameter[3] = (ushort)P_Slid.Value;
            BaseWindow.GlobarVal.SYSParameter[4] = (ushort)R_Slid.Value;
            BaseWindow.GlobarVal.SYSParameter[5] = (ushort)Y_Slid.Value;
            // Max_Angle is entered in degrees and stored in hundredths, capped at 4500. "30.5"
            // gives 3050, and "50" gives 5000, which becomes 4500. The parse uses the current
            // culture.
            BaseWindow.GlobarVal.SYSParameter[6] = (ushort)MaxMinLimit((int)(Convert.ToDouble(Max_Angle.Text) * 100), 4500, 0);
        }

        /// <summary>
        /// Copies SYSParameter into the axis combos, sliders and Max_Angle, and enables the write,
        /// import and export buttons. Max_Angle is shown in units, so 3050 becomes "30.50".
        /// </summary>
        public void ShowParameterToWindow_P()
        {
            if (BaseWindow == null) return;
            if (BaseWindow.GlobarVal == null) return;
            if (BaseWindow.GlobarVal.SYSParameter == null) return;


            Parameter_W.IsEnabled = true;
            B_Import.IsEnabled = true;
            B_Export.IsEnabled = true;
            // Maps stored axis values 0 to 8 to combo item indexes, with 7 and 8 reusing items 5
            // and 6. A stored value above 8 throws IndexOutOfRangeException.
            int[] NumTemp = new int[] { 0, 1, 2, 3, 4, 5, 6, 5, 6 };
            X_Angle.Text = ((ComboBoxItem)X_Angle.Items[NumTemp[BaseWindow.GlobarVal.SYSParameter[0]]]).Content.ToString();
            Y_Angle.Text = ((ComboBoxItem)Y_Angle.Items[NumTemp[BaseWindow.GlobarVal.SYSParameter[1]]]).Content.ToString();
            Z_Angle.Text = ((ComboBoxItem)Z_Angle.Items[NumTemp[BaseWindow.GlobarVal.SYSParameter[2]]]).Content.ToString();
            P_Slid.Value = BaseWindow.GlobarVal.SYSParameter[3];
            R_Slid.Value = BaseWindow.GlobarVal.SYSParameter[4];
            Y_Slid.Value = BaseWindow.GlobarVal.SYSParameter[5];
            Max_Angle.Text = (Convert.ToDouble(BaseWindow.GlobarVal.SYSParameter[6]) / 100).ToString("F2");
        }

        /// <summary>
        /// BackgroundWorker body for the firmware upload, so it must not touch controls directly;
        /// progress goes through setbutton. It sends a start packet, then each chunk of up to 512
        /// bytes, retrying until the controller echoes the data back unchanged. It then compares
        /// the whole echoed image against the file and sends an end packet. StopUpdateMC,
        /// UpdateCompleteFlag and UpdateRecData are shared with BaseWindow, which sets the last two
        /// when a reply arrives.
        /// </summary>
        public void MainControlUpgrade(object sender, DoWorkEventArgs e)
        {
            Byte[] TxData = new Byte[600];
            int Add;
            int len;
            
            int pakesize = 512;
            Byte[] TxBuffer;
            
            BaseWindow.StopUpdateMC = 0;

            
            // Only a path whose last three characters are exactly "bin" is read raw. Anything
            // else, including ".GIB" and "BIN", goes through DecryptFile.
            string temp = binfilepath.Substring(binfilepath.Length - 3, 3);

            if (temp != "bin")
                TxBuffer = DecryptFile(binfilepath, "");
            else
                TxBuffer =File.ReadAllBytes(binfilepath);
            if (TxBuffer == null)
            {
                MessageBox.Show(UpdateFileErrStr,"Updater",MessageBoxButton.OK,MessageBoxImage.Hand);
            }
            else
            {
                // Start packet: offset and length bytes 0, 0, 0, 1, sent as 16 bytes, followed by
                // a 50 ms pause before the first chunk.
                TxData[0] = 0;
                TxData[1] = 0;
                TxData[2] = 0;
                TxData[3] = 1;
                BaseWindow.SenderPakeToUsart(ref TxData, BaseWindow.GlobarVal.CI_UpdataMC, 16);
                Thread.Sleep(50);
                Byte[] UpdateBinDat = new Byte[TxBuffer.Length];
                Add = 0;
                while ((Add < TxBuffer.Length) &&(BaseWindow.StopUpdateMC==0 ))
                {
                    len = TxBuffer.Length - Add;
                    if (len > pakesize) len = pakesize;
                    // Chunk header: the low two bytes of the offset, then the length, both low
                    // byte first. For example, Add = 1024 and len = 300 give 00 04 2C 01.
                    TxData[0] = (Byte)(Add & 0xff);
                    TxData[1] = (Byte)((Add >> 8) & 0xff);
                    TxData[2] = (Byte)((len) & 0xff);
                    TxData[3] = (Byte)((len >> 8) & 0xff);

                    // The checksum is the byte sum of the chunk, wrapping modulo 256, and is
                    // stored right after the data at TxData[len + 4]. Add advances past the chunk
                    // inside this loop.
                    byte checksum = 0;
                    int i;
                    for (i = 0; i < len; i++)
                    {
                        checksum += TxBuffer[Add];
                        TxData[(i + 4)] = TxBuffer[Add++];
                    }
                    TxData[(i + 4)] = checksum;
                    i++;

                    int retry = 0;
                    int j = 0;
                    Boolean tx_err;
                    do
                    {
                        BaseWindow.UpdateCompleteFlag = 0;
                        // The send length is always pakesize + 5 (517 bytes), whatever len is.
                        BaseWindow.SenderPakeToUsart(ref TxData, BaseWindow.GlobarVal.CI_UpdataMC, pakesize + 5);
                        // Waits up to 100 × 10 ms, about one second, for BaseWindow to report a
                        // reply.
                        for (j = 0; j < 100; j++)
                        {
                            if (BaseWindow.UpdateCompleteFlag == 1) break;
                            Thread.Sleep(10);
                        }
                        if (BaseWindow.UpdateCompleteFlag == 1)
                        {
                            tx_err = false;
                            // Add has already moved past the chunk, so Add - len is the chunk's
                            // start. The echoed bytes start at offset 4 of UpdateRecData and are
                            // also saved in UpdateBinDat for the final check.
                            int ts = Add - len;
                            for (int h = 0; h < len; h++)
                            {
                                if (TxBuffer[ts] != BaseWindow.UpdateRecData[h + 4])
                                    tx_err = true;
                                UpdateBinDat[ts++] = BaseWindow.UpdateRecData[h + 4];
                            }

                        }
                        else
                            tx_err = true;
                        retry++;
                    } while ((retry < 5)&&(tx_err));
                    if (tx_err)
                    {
                        MessageBox.Show(UpdateErrStr,"Updater",MessageBoxButton.OK,MessageBoxImage.Hand);
                        return;
                    }
                    // Progress is the share of bytes acknowledged so far. For example, 1024 of
                    // 4096 bytes shows "25.0%" on the start button.
                    double val = (double)Add / TxBuffer.Length;
                    val *= 100;
                    string tstr = (val.ToString("f1") + "%");
                    setbutton(B_MC_Update_Start, tstr);
                }
                // A cancel stops the chunk loop between chunks. Returning here sends no end
                // packet.
                if (BaseWindow.StopUpdateMC == 1) return;
                for (int h = 0; h < UpdateBinDat.Length; h++)
                {
                    if (UpdateBinDat[h] != TxBuffer[h])
                    {
                        MessageBox.Show( h.ToString() + "Checksum error.","Updater",MessageBoxButton.OK,MessageBoxImage.Hand);
                        h = UpdateBinDat.Length + 4;
                        return;
                    }
                }
                // End packet: all-zero header, 4 bytes, sent only after every echoed byte matched
                // the file.
                TxData[0] = 0;
                TxData[1] = 0;
                TxData[2] = 0;
                TxData[3] = 0;
                BaseWindow.SenderPakeToUsart(ref TxData, BaseWindow.GlobarVal.CI_UpdataMC, 4);
            }
        }
        private delegate void _setProgreebar(ProgressBar obj, double val);
        /// <summary>
        /// Sets a progress bar from any thread. Off the bar's dispatcher thread, it re-enters
        /// itself through Dispatcher.Invoke, which blocks until the UI thread has run it.
        /// </summary>
        private void set_progess(ProgressBar obj, double txt)
        {
            if (obj.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
            {
                _set_progess ob = new _set_progess(set_progess);
                object[] arg = new object[] { obj, txt };
                obj.Dispatcher.Invoke(ob, arg);
            }
            else
            {
                obj.Value = txt;
            }
        }

        private delegate void _set_progess(ProgressBar obj, double txt);
        private delegate void _setbutton(Button obj, string txt);
        /// <summary>
        /// Same pattern as set_progess, for a button caption. MainControlUpgrade uses it to show
        /// upload progress from the worker thread.
        /// </summary>
        private void setbutton(Button obj, string txt)
        {
            if (obj.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
            {
                _setbutton ob = new _setbutton(setbutton);
                object[] arg = new object[] { obj, txt };
                obj.Dispatcher.Invoke(ob, arg);
            }
            else
            {
                obj.Content = txt;
            }
        }

        private delegate void _setlabel(Label obj, string txt);

        /// <summary>
        /// Requests FSParameter with a one-byte payload of ToolVersion shifted left by two,
        /// truncated to a byte. For example, 3 gives 0x0C. Write, import and export stay disabled
        /// until ShowParameterToWindow enables them again. The 100 ms sleep blocks the UI thread.
        /// </summary>
        private void B_ReadParameter_Click(object sender, RoutedEventArgs e)//参数读取
        {
            Arc_IsRead.Visibility = Visibility.Hidden;
            byte[] TxBuffer = new Byte[] { (byte)(BaseWindow.GlobarVal.ToolVersion << 2) };
            BaseWindow.DataReadMode = 0xff;
            BaseWindow.SenderPakeToUsart(ref TxBuffer, BaseWindow.GlobarVal.CI_SetSysPram1, 1);

            P_Wirte.IsEnabled = false;
            B_Import.IsEnabled = false;
            B_Export.IsEnabled = false;
            Thread.Sleep(100);
        }

        /// <summary>
        /// Writes the edited PID values into FSParameter and sends the whole array. If parsing
        /// fails, the message is shown and nothing is sent.
        /// </summary>
        private void B_WriteParameter_Click(object sender, RoutedEventArgs e)//参数写入
        {
            try
            {
                UpdateParameter_Window();
            }
            catch (Exception ae)
            {
                MessageBox.Show(ae.Message);//输入的不是数字
                return;
            }
            // Payload layout: byte 0 = 1, then each entry as four BitConverter bytes at 4*i + 1,
            // in machine byte order (little-endian on x86/x64). A 20-entry array gives 81 bytes,
            // and a value of 300 is written as 2C 01 00 00.
            byte[] Tempbuffer = new Byte[BaseWindow.GlobarVal.FSParameter.Length * 4 + 1];
            Tempbuffer[0] = 1;
            for (int i = 0; i < BaseWindow.GlobarVal.FSParameter.Length; i++)
                Array.Copy(BitConverter.GetBytes(BaseWindow.GlobarVal.FSParameter[i]), 0, Tempbuffer, i * 4 + 1, 4);

            BaseWindow.DataReadMode = 0xff;
            BaseWindow.SenderPakeToUsart(ref Tempbuffer, BaseWindow.GlobarVal.CI_SetSysPram1, Tempbuffer.Length);
            Thread.Sleep(100);
            // Refreshes the text boxes from the array just sent. This also retakes the
            // ParameterCopy snapshot.
            ShowParameterToWindow();            
        }

        /// <summary>
        /// The chosen path is stored as the button's Content, which B_MC_Update_Start_Click reads
        /// back as the firmware path.
        /// </summary>
        private void B_MC_Update_SFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "GIB file|*.GIB|Bin file|*.bin|All files|*.*";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true) ((Button)sender).Content = dlg.FileName;            

        }

        /// <summary>
        /// Starts the upload worker when the chosen path exists. The start button stays disabled
        /// until RunWorkerCompleted runs back on the UI thread, because the worker was created here
        /// on the UI thread.
        /// </summary>
        private void B_MC_Update_Start_Click(object sender, RoutedEventArgs e)
        {
            Updating = true;
            BaseWindow.DataReadMode = 255;
            binfilepath = B_MC_Update_SFile.Content.ToString();
            if(!File.Exists(binfilepath))
            {
                MessageBox.Show("File not exist");
            }
            else
            {
                BackgroundWorker Updatebackground = new BackgroundWorker();
                Updatebackground.DoWork += new DoWorkEventHandler(MainControlUpgrade);
                Updatebackground.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
                Updatebackground.RunWorkerAsync();
                B_MC_Update_Start.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only raises the flag. MainControlUpgrade sees it before its next chunk, after the
        /// current chunk's retries end.
        /// </summary>
        private void B_UpdateMC_Cancel_Click(object sender, RoutedEventArgs e)
        {
            BaseWindow.StopUpdateMC = 1;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            B_MC_Update_Start.IsEnabled = true;            
        }
	

        private void B_UpdateMC_Cancel_Copy_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Tab_MainPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        
        /// <summary>
        /// Saves ParameterString as last built by a read, write or import, under the default name
        /// IdStr + "UP.txt".
        /// </summary>
        private void B_Export_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = IdStr + "" + "UP.txt";
            
            Nullable<bool> result = dlg.ShowDialog();
            if (result == false) return;
            string filepath = dlg.FileName;

            File.WriteAllText(filepath, ParameterString);
        }

        /// <summary>
        /// Loads an exported parameter file into FSParameter and refreshes the text boxes. Every
        /// value is parsed into a clone first, so the shared array changes only if all tokens
        /// parse. The error message lists the failing position and every token.
        /// </summary>
        private void B_Import_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = IdStr + "UP.txt";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == false) return;
            string filename = dlg.FileName;
            ParameterString = System.IO.File.ReadAllText(filename);
            string[] ParameterCollect = new string[1];
            int pos = 0;
            try
            {
                string[] data;
                // Non-empty lines are joined with no separator. This works for exported files
                // because each line ends with a space before its break: "0000000001 0000000002
                // \r\n0000000003" becomes "0000000001 0000000002 0000000003".
                data = ParameterString.Split(new char[] { '\r', '\n' });
                ParameterString = "";
                for (pos = 0; pos < data.Length; pos++)
                {
                    if (data[pos] != "")
                        ParameterString+=data[pos];
                }

                ParameterCollect = ParameterString.Split(' ');               
                Int32[] ImportTemp = (Int32[])BaseWindow.GlobarVal.FSParameter.Clone();//全部读对了才换
                // Tokens are matched to slots by position. Fewer tokens leave the remaining slots
                // unchanged, while extra tokens or an empty token from a double space throw and
                // abort the import.
                for (pos = 0; pos < ParameterCollect.Length; pos++)
                    ImportTemp[pos] = Convert.ToInt32(ParameterCollect[pos], System.Globalization.CultureInfo.InvariantCulture);
                ImportTemp.CopyTo(BaseWindow.GlobarVal.FSParameter, 0);

                // ShowParameterToWindow would replace ParameterCopy with the imported values, so
                // the snapshot is saved and restored around it.
                Int32[] ParameterTemp= new Int32[ParameterCopy.Length];
                ParameterCopy.CopyTo(ParameterTemp, 0);
                ShowParameterToWindow();
                ParameterTemp.CopyTo(ParameterCopy, 0);
            }
            catch (Exception ae)
            {
                string ertemp = Environment.NewLine + pos.ToString() + "|"+ Environment.NewLine;
                for (pos = 0; pos < ParameterCollect.Length; pos++)
                    ertemp += ParameterCollect[pos] + Environment.NewLine;

                MessageBox.Show("导入配置文件错误请重新导入" + ae.Message + ertemp);
                return;
            }            
        }

        /// <summary>
        /// Opens the motor-test window non-modally, creating a new one if none exists or the
        /// previous one is no longer visible.
        /// </summary>
        private void B_TestMotor_Click(object sender, RoutedEventArgs e)
        {
            if (mWinMotorTest != null)
            {
                if (!mWinMotorTest.IsVisible)
                {
                    mWinMotorTest = new WinMotorTest();
                }
            }
            else
                mWinMotorTest = new WinMotorTest();
            mWinMotorTest.Show();

        }

        /// <summary>
        /// Clears FlightDesString so the timer's version check runs again once a new description
        /// arrives. The request is sent with length 0.
        /// </summary>
        private void B_RefMCSWInf_Click(object sender, RoutedEventArgs e)
        {
            BaseWindow.GlobarVal.FlightDesString = "";
            byte[] TxBuffer = new Byte[1];
            BaseWindow.SenderPakeToUsart(ref TxBuffer, BaseWindow.GlobarVal.CI_GetMacDesc, 0);
        }

        /// <summary>
        /// Closing this window also closes BaseWindow, after setting DataReadMode to 0xff.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            BaseWindow.DataReadMode = 0xff;
            BaseWindow.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The order is required: checkapprun's message needs Str_AppRunAlready, which LoadLanguage
        /// reads from the entry that LoadLangList selects.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLangList();
            LoadLanguage(CB_LangList.Text);

            checkapprun();//检测是否在运行同样的进程
        }

        private void CB_LangList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadLanguage(CB_LangList.SelectedItem.ToString());
        }


        /// <summary>
        /// Asks for confirmation, then sends CI_SetLevel with a zero-length payload.
        /// </summary>
        private void B_SetLevel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(SetLevelStr, "", MessageBoxButton.YesNo) == MessageBoxResult.No) return ;
            Byte[] TxBuffer = new Byte[1];
            BaseWindow.SenderPakeToUsart(ref TxBuffer, BaseWindow.GlobarVal.CI_SetLevel, 0);
        }

        private void CB_PWMMotor_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Builds a 100-byte firmware-info record, loads it back into BaseWindow, and writes it
        /// DES-encrypted, as 104 bytes, with EncryptFile. The layout is: [0] CurrHWVer, [1]
        /// CurrSWVer, [2..3] CurrSWSubVer, [4..7] CurrHwId, then "name,company," in the default
        /// encoding, with the rest zero.
        /// </summary>
        private void B_SaveInf(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = BaseWindow.CurrHwId.ToString() + ".fwinf";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == false) return;
            string filepath = dlg.FileName;

            int Pos = 0;
            Byte[] TxData = new Byte[100];
            TxData[Pos++] = BaseWindow.CurrHWVer;
            TxData[Pos++] = BaseWindow.CurrSWVer;
            Array.Copy(BitConverter.GetBytes(BaseWindow.CurrSWSubVer), 0, TxData, Pos, 2);
            Pos += 2;
            Array.Copy(BitConverter.GetBytes(BaseWindow.CurrHwId), 0, TxData, Pos, 4);
            Pos += 4;

            // The two strings and their commas must fit in the 92 bytes after offset 8, or
            // Array.Copy throws before anything is written.
            Byte[] t = Encoding.Default.GetBytes(BaseWindow.FCNameString + ",");
            Array.Copy(t, 0, TxData, Pos, t.Length); Pos += t.Length;

            t = Encoding.Default.GetBytes(BaseWindow.CompanyString + ",");
            Array.Copy(t, 0, TxData, Pos, t.Length); Pos += t.Length;

            // Reads the record back the same way the layout was built. A comma inside either
            // string would shift the split fields, and the text after the last comma holds only
            // the zero padding.
            BaseWindow.CurrHWVer = TxData[0];
            BaseWindow.CurrSWVer = TxData[1];
            BaseWindow.CurrSWSubVer = BitConverter.ToUInt16(TxData, 2);

            BaseWindow.CurrHwId = BitConverter.ToUInt32(TxData, 4);
            string tstr = Encoding.Default.GetString(TxData, 8, 92);
            string[] Pvalue = tstr.Split(',');

            BaseWindow.FCNameString = Pvalue[0];
            BaseWindow.CompanyString = Pvalue[1];
            Byte[] TxBuffer=EncryptFile(TxData, "");
            File.WriteAllBytes(filepath, TxBuffer);
        }

        /// <summary>
        /// Takes the last two characters of the clicked image's name: "x6" selects 6, and anything
        /// else keeps 4. It then stores that value in bits 16..23 of FSParameter[BatterDeviation],
        /// keeping every other bit. For example, 0x12345678 with "x6" becomes 0x12065678. The
        /// change is sent only by the next parameter write.
        /// </summary>
        private void img_fframe_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string SelCMD;
            UInt32 cmd = 4;


            SelCMD = ((Image)sender).Name.Substring(((Image)sender).Name.Length - 2, 2);
            switch (SelCMD)
            {
                case "x4":
                    cmd = 4;
                    break;
                case "x6":
                    cmd = 6;
                    break;
            }
            if (BaseWindow.GlobarVal.FSParameter == null) return;

            UInt32 temp_b = (UInt32)BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.BatterDeviation] & 0xff00ffff;
            cmd <<= 16;
            cmd &= 0x00ff0000;
            temp_b |= cmd;
            BaseWindow.GlobarVal.FSParameter[BaseWindow.GlobarVal.BatterDeviation] = (int)temp_b;
        }

        private void FModel_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void img_sel_fframe_x4_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }

        private void PB_RC_CH2_Loaded(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// Steps Y_P up by one. Text that is not an integer is left as it is. The stepper buttons
        /// do not clamp; the 0..10000 limit is applied only when UpdateParameter_Window runs on
        /// write.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_P.Text, out int x)) return;
            x = x + 1;
            Y_P.Text = x.ToString();
        }

        private void TB_GyroPid_PP_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Two-step level command, each step after a Yes. The first sends CI_SetLevel with payload
        /// 0 and the second with payload 1, both one byte long. Answering No at either prompt stops
        /// the sequence, so the second packet is sent only if the first was.
        /// </summary>
        private void Calibration_Gyro_Click(object sender, RoutedEventArgs e)
        {
            byte[] words;
            MessageBoxResult Y_confirm = MessageBox.Show("请将相机镜头对准正前方", "Please confirm", MessageBoxButton.YesNo);
            if (Y_confirm == MessageBoxResult.No) return;
            if (Y_confirm == MessageBoxResult.Yes)
            {
                words = new byte[1];
                BaseWindow.SenderPakeToUsart(ref words, BaseWindow.GlobarVal.CI_SetLevel,1);
            }
            Y_confirm = MessageBox.Show("请点击OK", "Please confirm", MessageBoxButton.YesNo);
            if (Y_confirm == MessageBoxResult.No) return;
            if (Y_confirm == MessageBoxResult.Yes)
            {
                words = new byte[1];
                words[0] = 1;      
                BaseWindow.SenderPakeToUsart(ref words, BaseWindow.GlobarVal.CI_SetLevel,1);
            }
        }

        /// <summary>
        /// Same two-packet CI_SetLevel sequence and prompts as Calibration_Gyro_Click.
        /// </summary>
        private void button6_Click(object sender, RoutedEventArgs e)
        {
            byte[] words;
            MessageBoxResult Y_confirm = MessageBox.Show("请将相机镜头对准正前方", "Please confirm", MessageBoxButton.YesNo);
            if (Y_confirm == MessageBoxResult.No) return;
            if (Y_confirm == MessageBoxResult.Yes)
            {
                words = new byte[1];
                BaseWindow.SenderPakeToUsart(ref words, BaseWindow.GlobarVal.CI_SetLevel, 1);
            }
            Y_confirm = MessageBox.Show("请点击OK", "Please confirm", MessageBoxButton.YesNo);
            if (Y_confirm == MessageBoxResult.No) return;
            if (Y_confirm == MessageBoxResult.Yes)
            {
                words = new byte[1];
                words[0] = 1;
                BaseWindow.SenderPakeToUsart(ref words, BaseWindow.GlobarVal.CI_SetLevel, 1);
            }

        }

        private void R_P_1_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(R_P.Text, out int x)) return;
            x = x + 1;
            R_P.Text = x.ToString();
        }

        /// <summary>
        /// Steps R_P down by one with no lower bound here. A negative value is raised to 0 on write
        /// by MaxMinLimit.
        /// </summary>
        private void button8_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(R_P.Text, out int x)) return;
            x = x - 1;
            R_P.Text = x.ToString();
        }

        private void button9_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(R_D.Text, out int x)) return;
            x = x + 1;
            R_D.Text = x.ToString();
        }

        private void button10_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(R_D.Text, out int x)) return;
            x = x - 1;
            R_D.Text = x.ToString();
        }

        private void button11_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(R_Power.Text, out int x)) return;
            x = x + 1;
            R_Power.Text = x.ToString();
        }

        private void button7_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(P_P.Text, out int x)) return;
            x = x + 1;
            P_P.Text = x.ToString();
        }

        private void button13_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(P_P.Text, out int x)) return;
            x = x - 1;
            P_P.Text = x.ToString();
        }

        private void button14_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(P_D.Text, out int x)) return;
            x = x + 1;
            P_D.Text = x.ToString();
        }

        private void button15_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(P_D.Text, out int x)) return;
            x = x - 1;
            P_D.Text = x.ToString();
        }

        private void button16_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(P_Power.Text, out int x)) return;
            x = x + 1;
            P_Power.Text = x.ToString();
        }

        private void button17_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(P_Power.Text, out int x)) return;
            x = x - 1;
            P_Power.Text = x.ToString();
        }

        /// <summary>
        /// Steps R_Power down by one. This handler is paired with button11_Click, which steps it
        /// up.
        /// </summary>
        private void button12_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(R_Power.Text, out int x)) return;
            x = x - 1;
            R_Power.Text = x.ToString();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_P.Text, out int x)) return;
            x = x - 1;
            Y_P.Text = x.ToString();
            
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_D.Text, out int x)) return;
            x = x + 1;
            Y_D.Text = x.ToString();
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_D.Text, out int x)) return;
            x = x - 1;
            Y_D.Text = x.ToString();
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_Power.Text, out int x)) return;
            x = x + 1;
            Y_Power.Text = x.ToString();
        }

        private void button18_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_Power.Text, out int x)) return;
            x = x - 1;
            Y_Power.Text = x.ToString();
        }

        /// <summary>
        /// Same two-step CI_SetLevel sequence (payload 0, then payload 1) as
        /// Calibration_Gyro_Click, with a prompt to keep the sensor still first.
        /// </summary>
        private void Clear_IMU_Click(object sender, RoutedEventArgs e)
        {
            byte[] words;
            MessageBoxResult Y_confirm = MessageBox.Show("请将传感器放在合适位置并保持绝对静止并等待5秒", "Please confirm", MessageBoxButton.YesNo);
            if (Y_confirm == MessageBoxResult.No) return;
            if (Y_confirm == MessageBoxResult.Yes)
            {
                words = new byte[1];
                BaseWindow.SenderPakeToUsart(ref words, BaseWindow.GlobarVal.CI_SetLevel, 1);
            }
            Y_confirm = MessageBox.Show("请点击OK", "Please confirm", MessageBoxButton.YesNo);
            if (Y_confirm == MessageBoxResult.No) return;
            if (Y_confirm == MessageBoxResult.Yes)
            {
                words = new byte[1];
                words[0] = 1;
                BaseWindow.SenderPakeToUsart(ref words, BaseWindow.GlobarVal.CI_SetLevel, 1);
            }
        }

        /// <summary>
        /// Same request as B_ReadParameter_Click but for SYSParameter through CI_SetSysPram2.
        /// Parameter_W stays disabled until ShowParameterToWindow_P enables it again.
        /// </summary>
        private void Parameter_R_Click(object sender, RoutedEventArgs e)
        {
            Arc_IsRead.Visibility = Visibility.Hidden;
            byte[] TxBuffer = new Byte[] { (byte)(BaseWindow.GlobarVal.ToolVersion << 2) };
            BaseWindow.DataReadMode = 0xff;
            BaseWindow.SenderPakeToUsart(ref TxBuffer, BaseWindow.GlobarVal.CI_SetSysPram2,1);
            Parameter_W.IsEnabled = false;
            B_Import.IsEnabled = false;
            B_Export.IsEnabled = false;
            Thread.Sleep(100);
        }

        /// <summary>
        /// Validates and stores the axis, slider and Max_Angle values, then sends SYSParameter in
        /// the same layout as the FSParameter write: byte 0 = 1, then a four-byte slot per entry at
        /// 4*i + 1. A thrown parse or index error stops the send, while a rejected axis combination
        /// does not.
        /// </summary>
        private void Parameter_W_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateParameter_Window_P();
            }
            catch (Exception ae)
            {
                MessageBox.Show(ae.Message);//输入的不是数字
                return;
            }
            byte[] Tempbuffer = new Byte[BaseWindow.GlobarVal.SYSParameter.Length * 4 + 1];
            Tempbuffer[0] = 1;
            for (int i = 0; i < BaseWindow.GlobarVal.SYSParameter.Length; i++)
                Array.Copy(BitConverter.GetBytes(BaseWindow.GlobarVal.SYSParameter[i]), 0, Tempbuffer, i * 4 + 1, 4);

            BaseWindow.DataReadMode = 0xff;
            BaseWindow.SenderPakeToUsart(ref Tempbuffer, BaseWindow.GlobarVal.CI_SetSysPram2, Tempbuffer.Length);
            Thread.Sleep(100);
            // Refreshes the axis combos, sliders and Max_Angle from the array just sent.
            ShowParameterToWindow_P();
        }

        /// <summary>
        /// Steps Y_Rate up by one. On write it is clamped to 0..350, a tighter range than the other
        /// PID fields.
        /// </summary>
        private void button20_Click(object sender, RoutedEventArgs e)
        {
           if (!int.TryParse(Y_Rate.Text, out int x)) return;
           x = x + 1;
           Y_Rate.Text = x.ToString();
        }

        private void button21_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(Y_Rate.Text, out int x)) return;
            x = x - 1;
            Y_Rate.Text = x.ToString();
        }
    }
}
