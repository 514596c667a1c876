using BMSBatteryModels;
namespace TorvaLio
{
    /// <summary>
    /// 新增告警
    /// </summary>
    /// <param name="info"></param>
    public delegate void AddLog(AlarmInfo info);
}
