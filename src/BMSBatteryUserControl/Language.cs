namespace BMSBatteryUserControl
{
    /// <summary>
    /// 控件显示语言
    /// </summary>
    public enum Language
    {
        Chinese,
        English
    }
}
