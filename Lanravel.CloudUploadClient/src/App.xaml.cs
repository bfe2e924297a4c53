using Lanravel.CloudUploadClient.Common;
using System.Windows;

namespace Lanravel.CloudUploadClient {
	public partial class App : Application {
		// Waza の資料ウィンドウから起動されたときの引数（通常の起動では null）
		public static WazaPlugin WazaPlugin;

		protected override void OnStartup(StartupEventArgs e)
		{
			// Any argument at all counts as a launch from Waza, and args[0] is taken as the access
			// code.
			if (e.Args.Length > 0)
				WazaPlugin = new WazaPlugin(e.Args);

			base.OnStartup(e);
		}
	}
}
