using System;

namespace DordeNia
{
    /// <summary>
    /// 全局变量: command codes and the values read from the flight controller
    /// </summary>
    public class GlobarVal
    {
        //命令字
        public byte CI_GetMacDesc = 0x01;
        public byte CI_GetSensor = 0x02;
        public byte CI_SetLevel = 0x03;
        public byte CI_MotorTest = 0x04;
        public byte CI_SetSysPram1 = 0x10;
        public byte CI_SetSysPram2 = 0x11;
        public byte CI_UpdataMC = 0x20;

        //飞控参数, 5 a line in ShowParameterInTextBox
        public int[] FSParameter = new int[20];
        public int Roll_P = 4;
        public int Roll_D = 5;
        public int Roll_Power = 6;
        public int Pitch_P = 7;
        public int Pitch_D = 8;
        public int Pitch_Power = 9;
        public int BatterDeviation = 14;

        //安装参数: orientation X, Y, Z, sensitivity pitch, roll, yaw, max angle * 100
        public int[] SYSParameter = new int[7];
        //gyro X, Y, Z, accelerometer X, Y, Z, each * 100
        public int[] Sensor_D = new int[6];

        public byte ToolVersion = 10;
        public UInt16 MinSwVer = 100;
        public string FlightDesString = "";
    }
}
