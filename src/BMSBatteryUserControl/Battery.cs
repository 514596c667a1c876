using System.Windows.Forms;

namespace BMSBatteryUserControl
{
    /// <summary>
    /// 电池图形控件：窗体只声明了字段，不创建也不读取它。
    /// </summary>
    public class Battery : UserControl
    {
    }

    /// <summary>
    /// 仪表盘控件：窗体只声明了字段，不创建也不读取它。
    /// </summary>
    public class Gauge : UserControl
    {
    }
}
