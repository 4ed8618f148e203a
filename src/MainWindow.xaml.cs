/*
 * MainWindow creates Window1, passes itself as BaseWindow, and starts a 100 ms dispatcher timer
 * that drives the serial link. While no port is open, each tick tries the next port name at 115200
 * baud. Once a port is open, each tick drains the received bytes into a UsartPake, hands every
 * whole frame to DoPake, and then sends the request that DataReadMode selects. DoPake stores the
 * replies in GlobarVal or in this window's fields and calls Window1 to show them. A port that
 * gives no good frame within a second, or that throws on read or write, is closed, so the next
 * tick moves on to another port.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace DordeNia
{
    /// <summary>
    /// 隐藏的主窗体: owns the USB link to the flight controller and shows Window1
    /// </summary>
    public partial class MainWindow : Window
    {
        public Window1 mWindow1;
        public GlobarVal GlobarVal = new GlobarVal();

        /// <summary>
        /// ClosePort clears this again, and mTimer_Tick uses it to decide whether to abandon a
        /// freshly opened port.
        /// </summary>
        public bool LinkF = false;//收到第一个正确的包后为 true
        /// <summary>
        /// Any value other than 3 or 1 sends no request on a tick, so only frames that arrive
        /// unasked are handled.
        /// </summary>
        public byte DataReadMode = 0xff;//3: 硬件信息, 1: 传感器, 0xff: 不读
        public byte CurrHWVer;
        public byte CurrSWVer;
        public UInt16 CurrSWSubVer;
        public UInt32 CurrHwId;
        public string FCNameString = "";
        public string CompanyString = "";

        //固件升级, set and polled by Window1.MainControlUpgrade on its own thread
        public volatile int StopUpdateMC = 0;
        public volatile int UpdateCompleteFlag = 0;
        public Byte[] UpdateRecData;

        private SerialPort mPort;
        private object PortLock = new object();
        private int PortIndex = 0;
        private DateTime OpenTime;
        /// <summary>
        /// Replaced whenever a port opens, so bytes left over from a previous port never join a
        /// frame from the new one.
        /// </summary>
        private UsartPake RxPake = new UsartPake();
        private DispatcherTimer mTimer;

        public MainWindow()
        {
            InitializeComponent();

            mWindow1 = new Window1();
            mWindow1.BaseWindow = this;
            mWindow1.Show();

            mTimer = new DispatcherTimer();
            mTimer.Tick += new EventHandler(mTimer_Tick);
            mTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            mTimer.Start();
        }

        /// <summary>
        /// TxData must hold at least len bytes; with len 0 the frame is just AA 55, cmd, a zero
        /// length and the sum. With no open port the frame is dropped silently, and a failed write
        /// (including the 500 ms timeout) closes the port.
        /// </summary>
        public void SenderPakeToUsart(ref Byte[] TxData, byte cmd, int len)
        {
            Byte[] Pake = UsartPake.MakePake(TxData, cmd, len);
            // The lock stops ClosePort from nulling mPort between the check and Write; calling
            // ClosePort inside it works because C# locks are reentrant.
            lock (PortLock)
            {
                if (mPort == null) return;
                try
                {
                    mPort.Write(Pake, 0, Pake.Length);
                }
                catch
                {
                    ClosePort();
                }
            }
        }

        private void OpenNextPort()
        {
            string[] Names = SerialPort.GetPortNames();
            if (Names.Length == 0) return;
            // The names are re-read on every try, and the index cycles through them: with three
            // names, successive tries use 0, 1, 2 and then 0 again.
            SerialPort Port = new SerialPort(Names[PortIndex++ % Names.Length], 115200, Parity.None, 8, StopBits.One);
            Port.WriteTimeout = 500;
            try
            {
                Port.Open();
            }
            catch
            {
                return;//打不开, 下次试下一个
            }
            RxPake = new UsartPake();
            // Starts the one-second window within which mTimer_Tick expects a good frame.
            OpenTime = DateTime.Now;
            mPort = Port;
        }

        private void ClosePort()
        {
            lock (PortLock)
            {
                LinkF = false;
                if (mPort == null) return;
                try { mPort.Close(); }
                catch { }
                mPort = null;
            }
        }

        private void mTimer_Tick(object sender, EventArgs e)
        {
            // Taking a local copy keeps this tick on one port object even if mPort is set to null
            // while the tick runs.
            SerialPort Port = mPort;
            if (Port == null)
            {
                OpenNextPort();
                return;
            }
            try
            {
                int n = Port.BytesToRead;
                if (n > 0)
                {
                    Byte[] RxData = new Byte[n];
                    // Read may return fewer bytes than asked for, so only the count it reports is
                    // buffered.
                    n = Port.Read(RxData, 0, n);
                    RxPake.AddBytes(RxData, n);
                }
            }
            catch
            {
                ClosePort();//USB 线被拔掉
                return;
            }

            byte cmd;
            Byte[] data;
            // Draining every whole frame lets several replies that arrived within one tick all be
            // handled in that tick.
            while (RxPake.GetPake(out cmd, out data))
            {
                LinkF = true;
                DoPake(cmd, data);
            }
            // Only a port that has never produced a good frame is dropped; once LinkF is set,
            // silence does not close it.
            if (!LinkF && DateTime.Now - OpenTime > TimeSpan.FromSeconds(1))
            {
                ClosePort();//1 秒内没有正确的包, 换下一个口
                return;
            }

            Byte[] TxData = new Byte[1];
            if (DataReadMode == 3)
                SenderPakeToUsart(ref TxData, GlobarVal.CI_GetMacDesc, 0);
            else if (DataReadMode == 1)
                SenderPakeToUsart(ref TxData, GlobarVal.CI_GetSensor, 0);
        }

        /// <summary>
        /// Each branch checks the minimum data length before reading, so a short frame, or a frame
        /// with an unknown command, is ignored.
        /// </summary>
        private void DoPake(byte cmd, Byte[] data)
        {
            if (cmd == GlobarVal.CI_GetMacDesc && data.Length >= 8)
            {
                CurrHWVer = data[0];
                CurrSWVer = data[1];
                // Bytes 2–3 hold the sub-version and bytes 4–7 the hardware id, read in machine
                // byte order; the text from byte 8 on is decoded with the system default encoding.
                CurrSWSubVer = BitConverter.ToUInt16(data, 2);
                CurrHwId = BitConverter.ToUInt32(data, 4);
                string tstr = Encoding.Default.GetString(data, 8, data.Length - 8);
                // The added comma guarantees a second element: "F1" gives "F1" and "", while
                // "F1,Co,x" gives "F1" and "Co".
                string[] Pvalue = (tstr + ",").Split(',');
                FCNameString = Pvalue[0];
                CompanyString = Pvalue[1];
                GlobarVal.FlightDesString = tstr;
                mWindow1.HW_information = true;
                mWindow1.Show_HW_Info();
            }
            else if (cmd == GlobarVal.CI_GetSensor && data.Length >= GlobarVal.Sensor_D.Length * 4)
            {
                for (int i = 0; i < GlobarVal.Sensor_D.Length; i++)
                    GlobarVal.Sensor_D[i] = BitConverter.ToInt32(data, i * 4);
                mWindow1.Show_sensor();
            }
            else if ((cmd == GlobarVal.CI_SetSysPram1 || cmd == GlobarVal.CI_SetSysPram2) && data.Length >= 1)
            {
                // A tool version mismatch shows the error and leaves both parameter arrays as they
                // were.
                if (data[0] != GlobarVal.ToolVersion)
                {
                    mWindow1.ShowToolsVerErr(data[0]);
                    return;
                }
                int[] Parameter = cmd == GlobarVal.CI_SetSysPram1 ? GlobarVal.FSParameter : GlobarVal.SYSParameter;
                // Reading stops at the array's end or when the next 4-byte value would run past
                // the data. For example, 21 bytes fill indices 0 to 4, and the rest keep their old
                // values.
                for (int i = 0; i < Parameter.Length && i * 4 + 5 <= data.Length; i++)
                    Parameter[i] = BitConverter.ToInt32(data, i * 4 + 1);
                if (cmd == GlobarVal.CI_SetSysPram1)
                    mWindow1.ShowParameterToWindow();
                else
                    mWindow1.ShowParameterToWindow_P();
            }
            else if (cmd == GlobarVal.CI_UpdataMC)
            {
                UpdateRecData = data;//地址在前, MainControlUpgrade 从第 4 个字节读数据
                // The volatile write comes after the data is stored, so a reader that sees the
                // flag set also sees UpdateRecData.
                UpdateCompleteFlag = 1;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The timer is stopped first so that no later tick reopens a port.
            mTimer.Stop();
            ClosePort();
        }
    }
}
