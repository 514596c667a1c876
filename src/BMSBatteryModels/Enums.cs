namespace BMSBatteryModels
{
    /// <summary>
    /// 多字节数据的字节顺序
    /// </summary>
    public enum DataFormat
    {
        DataFormatABCD,
        DataFormatBADC,
        DataFormatCDAB,
        DataFormatDCBA
    }

    /// <summary>
    /// Modbus 存储区
    /// </summary>
    public enum ModbusStoreArea
    {
        离散输入,
        线圈,
        输入寄存器,
        保持寄存器
    }

    /// <summary>
    /// 变量类型
    /// </summary>
    public enum DataType
    {
        BOOL,
        USHORT,
        SHORT,
        UINT,
        INT,
        FLOAT,
        DOUBLE
    }

    /// <summary>
    /// 读写属性
    /// </summary>
    public enum ReadWrite
    {
        ReadOnly,
        ReadWrite
    }

    /// <summary>
    /// 主界面页面，名称与 MainTab 的页名一致
    /// </summary>
    public enum PageName
    {
        tp_数据监控,
        tp_图表分析,
        tp_常规设置,
        tp_报警信息,
        tp_参数设置,
        tp_固件更新,
        tp_批量生产,
        tp_租赁设置
    }
}
