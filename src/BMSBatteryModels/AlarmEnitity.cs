namespace BMSBatteryModels
{
    /// <summary>
    /// 变量的报警、归档与量程设置
    /// </summary>
    public class AlarmEnitity
    {
        public bool AlarmEnable { get; set; }
        public bool ArchiveEnable { get; set; }
        public bool SetLimitEnable { get; set; }
        /// <summary>true 模拟量，false 离散量</summary>
        public bool AlarmType { get; set; }
        /// <summary>true 高电平报警，false 低电平报警</summary>
        public bool DiscreteAlarmType { get; set; }
        public int DiscreteAlarmPriority { get; set; }
        public string DiscreteAlarmNote { get; set; }

        public bool LoLoAlarmEnable { get; set; }
        public float LoLoAlarmValue { get; set; }
        public int LoLoAlarmPriority { get; set; }
        public string LoLoAlarmNote { get; set; }
        public bool LowAlarmEnable { get; set; }
        public float LowAlarmValue { get; set; }
        public int LowAlarmPriority { get; set; }
        public string LowAlarmNote { get; set; }
        public bool HighAlarmEnable { get; set; }
        public float HighAlarmValue { get; set; }
        public int HighAlarmPriority { get; set; }
        public string HighAlarmNote { get; set; }
        public bool HiHiAlarmEnable { get; set; }
        public float HiHiAlarmValue { get; set; }
        public int HiHiAlarmPriority { get; set; }
        public string HiHiAlarmNote { get; set; }

        public int ArchivePeriod { get; set; }
        public float SetLimitMax { get; set; }
        public float SetLimitMin { get; set; }

        /// <summary>上次的值，用于判断报警的触发与消除；低限缓存从最大值开始，首次读数已低于低限也会触发</summary>
        public float HiHiCacheValue { get; set; }
        public float HighCacheValue { get; set; }
        public float LowCacheValue { get; set; } = float.MaxValue;
        public float LoLoCacheValue { get; set; } = float.MaxValue;
        public bool DiscreteCacheValue { get; set; }
    }
}
