namespace BMSBatteryModels
{
    /// <summary>
    /// 点表中的一个变量
    /// </summary>
    public class ModbusRTUVariable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DataType VarType { get; set; }
        /// <summary>地址，位变量为 "寄存器.位"</summary>
        public string VarAddress { get; set; }
        public string Scale { get; set; }
        public string Offset { get; set; }
        public ReadWrite AccessProperty { get; set; }
        public AlarmEnitity Alarm { get; set; }
        public object Value { get; set; }
    }
}
