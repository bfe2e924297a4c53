using Lanravel.CloudUploadLibrary.Common;
using System.Collections.Generic;

namespace Lanravel.CloudUploadClient.Common {
	// Waza の資料ウィンドウから渡される引数
	//   アクセスコード 削除(1/0) [ファイルパス プレビューパス("" はなし)]...
	public class WazaPlugin {
		public string AccessCode { get; private set; }
		public bool IsUploadAndDelete { get; private set; }
		public List<UploadFile> WazaFiles { get; private set; }

		public WazaPlugin(string[] args)
		{
			AccessCode = args[0];
			// Only "1" turns deletion on; a missing or other value means keep the files.
			IsUploadAndDelete = args.Length > 1 && args[1] == "1";
			WazaFiles = new List<UploadFile>();
			// Paths come in pairs. With 5 args, [2]/[3] make one file and [4] makes a second file
			// with preview "".
			for (int i = 2; i < args.Length; i += 2)
				WazaFiles.Add(new UploadFile(args[i], i + 1 < args.Length ? args[i + 1] : ""));
		}
	}
}
