using Lanravel.CloudUploadLibrary.Cloud;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Lanravel.CloudUploadClient.Common {
	// 書庫ツリーの項目
	public class BookArchive : TreeViewItem {
		public ApiBookArchive Model { get; private set; }

		// model を頂点に ParentID でツリーを作り、select_archive_id の項目を選択して親を開く
		public BookArchive(ApiBookArchive model, List<ApiBookArchive> models, long select_archive_id)
		{
			Model = model;
			Header = model.Name;

			foreach (var item in models.Where(item => item.ParentID == model.ArchiveID)) {
				var child = new BookArchive(item, models, select_archive_id);
				Items.Add(child);
				// A selected or expanded child expands this item, so every ancestor of the
				// selected item ends up open.
				if (child.IsSelected || child.IsExpanded)
					IsExpanded = true;
			}

			// Set after the children are built, so the check above reacts only to descendants and
			// never to this item's own selection.
			IsSelected = model.ArchiveID == select_archive_id;
		}

		// メッセージだけの項目
		public BookArchive(string message)
		{
			Model = null;
			Header = message;
		}
	}
}
