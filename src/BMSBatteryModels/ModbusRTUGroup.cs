using System.Collections.Generic;

namespace BMSBatteryModels
{
    /// <summary>
    /// 一次读取的变量组
    /// </summary>
    public class ModbusRTUGroup
    {
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SlaveID { get; set; }
        public ModbusStoreArea StoreArea { get; set; }
        /// <summary>起始地址</summary>
        public int Start { get; set; }
        /// <summary>寄存器/线圈个数</summary>
        public int Length { get; set; }
        public List<ModbusRTUVariable> varList { get; set; } = new List<ModbusRTUVariable>();
    }
}
