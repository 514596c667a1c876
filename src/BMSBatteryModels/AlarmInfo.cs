namespace BMSBatteryModels
{
    /// <summary>
    /// 一条报警记录
    /// </summary>
    public class AlarmInfo
    {
        public string VarName { get; set; }
        public int Priority { get; set; }
        /// <summary>触发 / 消除</summary>
        public string AlarmState { get; set; }
        public string Note { get; set; }
    }
}
