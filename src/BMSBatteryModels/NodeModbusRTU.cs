using BMSBatteryDAL;
using System.Collections.Generic;
using System.IO.Ports;

namespace BMSBatteryModels
{
    /// <summary>
    /// 串口 Modbus RTU 节点
    /// </summary>
    public class NodeModbusRTU
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>串口名称</summary>
        public string PortNum { get; set; }
        /// <summary>波特率</summary>
        public int Paud { get; set; }
        public Parity Parity { get; set; }
        public string DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public bool IsActive { get; set; }
        public DataFormat DataFormat { get; set; }
        public int SleepTime { get; set; }
        public int ConnectTimeOut { get; set; }
        public int ReConnectTime { get; set; }
        public int MaxErrorTimes { get; set; }
        public List<ModbusRTUGroup> ModbusRTUGroupList { get; set; } = new List<ModbusRTUGroup>();
        /// <summary>通信对象，随节点创建，不为 null</summary>
        public ModbusRtu modrtu { get; set; } = new ModbusRtu();
        public bool IsConnected { get; set; }
    }
}
