using System.Configuration;
using System.Windows;

namespace Lanravel.CloudUploadClient.Properties {
	// ウィンドウの位置と大きさ（ユーザーごと）
	internal sealed class Settings : ApplicationSettingsBase {
		/// <summary>
		/// Synchronized wraps the instance so the properties can be used from any thread.
		/// </summary>
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		/// <summary>
		/// User-scoped, so each Windows user has their own window layout. The default
		/// "100,100,800,480" is X,Y,Width,Height.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("100,100,800,480")]
		public Rect MainWindow_Bounds {
			get { return (Rect)this["MainWindow_Bounds"]; }
			set { this["MainWindow_Bounds"] = value; }
		}

		/// <summary>
		/// Width in pixels of the first column of RootGrid.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("250")]
		public double MainWindow_RootGrid_Width {
			get { return (double)this["MainWindow_RootGrid_Width"]; }
			set { this["MainWindow_RootGrid_Width"] = value; }
		}

		/// <summary>
		/// Height in pixels of the second row of SubGrid.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("150")]
		public double MainWindow_SubGrid_Height {
			get { return (double)this["MainWindow_SubGrid_Height"]; }
			set { this["MainWindow_SubGrid_Height"] = value; }
		}

		/// <summary>
		/// Init never restores Minimized; it becomes Normal.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("Normal")]
		public WindowState MainWindow_State {
			get { return (WindowState)this["MainWindow_State"]; }
			set { this["MainWindow_State"] = value; }
		}
	}
}
