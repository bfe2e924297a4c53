namespace Lanravel.CloudUploadLibrary.Utility
{
    public static class FileSize
    {
        static readonly string[] UNITS = { "B", "KB", "MB", "GB", "TB" };

        // 表示用のサイズ（例 "12 KB"）
        public static string DisplaySize(long size)
        {
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or TB is reached. For example, 1536
            // bytes gives 1.5 KB, which is shown as "2 KB" because no decimals are kept.
            while (value >= 1024 && unit < UNITS.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format("{0:#,0} {1}", value, UNITS[unit]);
        }
    }
}
