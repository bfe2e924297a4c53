using Lanravel.CloudUploadLibrary.Cloud;
using System.Configuration;

namespace Lanravel.CloudUploadServer.Properties
{
    /// <summary>
    /// アップロード時の画像とプレビューの設定
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized serializes access to the shared instance. All settings are
        /// application-scoped and read-only at run time. Without a configured value the defaults
        /// apply, so images fit in 1920×1920 at quality 80 and previews in 256×256 at quality 80.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("Reduce")]
        public ImageModeType ImageMode { get { return (ImageModeType)this["ImageMode"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1920")]
        public int ImageWidth { get { return (int)this["ImageWidth"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1920")]
        public int ImageHeight { get { return (int)this["ImageHeight"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("80")]
        public int ImageQuality { get { return (int)this["ImageQuality"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("256")]
        public int PreviewWidth { get { return (int)this["PreviewWidth"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("256")]
        public int PreviewHeight { get { return (int)this["PreviewHeight"]; } }

        [ApplicationScopedSetting]
        [DefaultSettingValue("80")]
        public int PreviewQuality { get { return (int)this["PreviewQuality"]; } }
    }
}
