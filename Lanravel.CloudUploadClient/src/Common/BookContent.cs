using Lanravel.CloudUploadLibrary.Cloud;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Lanravel.CloudUploadClient.Common {
	// ブックの内容ツリーの項目
	public class BookContent : TreeViewItem {
		public ApiBookContent Model { get; private set; }

		// model を頂点に ParentID でツリーを作り、select_content_id の項目を選択して親を開く
		public BookContent(ApiBookContent model, List<ApiBookContent> models, long select_content_id)
		{
			Model = model;
			Header = model.Name;

			foreach (var item in models.Where(item => item.ParentID == model.ContentID)) {
				var child = new BookContent(item, models, select_content_id);
				Items.Add(child);
				// Same rule as in BookArchive: a selected or expanded child opens this item, so
				// the path to the selection is open.
				if (child.IsSelected || child.IsExpanded)
					IsExpanded = true;
			}

			// Assigned last, so this item's own selection does not expand it.
			IsSelected = model.ContentID == select_content_id;
		}
	}
}
