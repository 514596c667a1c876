namespace BMSBatteryDAL
{
    /// <summary>
    /// 输入校验
    /// </summary>
    public static class DataValidate
    {
        /// <summary>非空且只含 0~9</summary>
        public static bool IsNumber(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }
    }
}
