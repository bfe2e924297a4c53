/*
 * Lets a user log in to a web service, pick a room, a book archive and a folder, and build a list
 * of local files, then hands the upload to a separate CloudUploadServer.exe process over .NET
 * remoting. After login, the rooms are loaded. Picking a room loads its archive tree, and picking
 * an archive loads its content tree. Every choice is saved in Setting so the next start can
 * reselect it. The upload button checks the choices and calls UploadFiles, which starts the server
 * and sends it a TranceData. When App.WazaPlugin is set, the window runs in a reduced mode: it
 * takes its files from the plugin and closes after a successful upload.
 */
using Lanravel.CloudUploadClient.Common;
using Lanravel.CloudUploadClient.Properties;
using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadLibrary.Remote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace Lanravel.CloudUploadClient {
	public partial class MainWindow : Window {
		/// <summary>
		/// Attempts to reach the remote object after starting the server. A wait follows every
		/// failed attempt except the last, so a server that never answers costs 9 waits of 2000 ms,
		/// about 18 seconds, before the error is shown.
		/// </summary>
		private const int REMOTE_RETRY_COUNT = 10;
		private const int REMOTE_RETRY_WAIT = 2000;

		private SettingManage Setting;
		private UploadLogin LoginInfo;
		private BindingList<UploadFile> Files;

		/// <summary>
		/// Holds the items declared under the login menu in markup. They are attached as
		/// ItemsSource only while logged in, and Login indexes [0] and [1] as the server and
		/// account entries.
		/// </summary>
		private List<Control> LoginMenuChildren;

		public MainWindow()
		{
			// Settings are loaded keyed by the plugin's access code, or by an empty string when
			// not running as a plugin.
			Setting = SettingManage.Load(App.WazaPlugin != null ? App.WazaPlugin.AccessCode : "");
			LoginInfo = null;
			LoginMenuChildren = new List<Control>();

			InitializeComponent();

			// Runs after InitializeComponent so the markup items exist. Items is then cleared
			// because WPF refuses an ItemsSource while Items is non-empty.
			foreach (Control item in LoginMenuItem.Items)
				LoginMenuChildren.Add(item);
			LoginMenuItem.Items.Clear();

			Files = new BindingList<UploadFile>();
			// BindingList notifies the grid, so adds, removes and the Clear after an upload show
			// at once.
			UploadFilesDataGrid.ItemsSource = Files;

			Init();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// If the remoting client cannot register, the window stays open but no login is
			// attempted.
			if (!RemoteChannel.RegisterClient()) {
				MessageBox.Show(Properties.Resources.ERROR_Remote_Register + "\n" + RemoteChannel.LastErrorMessage, Properties.Resources.TITLE_Remote, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// A null server means none was saved, since logout stores null, so the login dialog is
			// shown; otherwise the stored credentials are reused.
			if (Setting.Server == null)
				LoginMenuItem_Click(null, null);
			else
				AutoLogin();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			RemoteChannel.UnregisterClient();

			// ウィンドウサイズ保存
			Properties.Settings.Default.MainWindow_Bounds = RestoreBounds;
			// RestoreBounds keeps the normal-state size and position even when maximized, which
			// Init reads back on the next start.
			Properties.Settings.Default.MainWindow_RootGrid_Width = RootGrid.ColumnDefinitions[0].ActualWidth;
			Properties.Settings.Default.MainWindow_SubGrid_Height = SubGrid.RowDefinitions[1].ActualHeight;
			Properties.Settings.Default.MainWindow_State = WindowState;
			Properties.Settings.Default.Save();

			// 削除
			if (App.WazaPlugin != null && App.WazaPlugin.IsUploadAndDelete) {
				// Only files still listed at close are deleted, with their previews. A successful
				// upload clears the list before closing.
				foreach (var file in Files) {
					if (File.Exists(file.FullPath))
						File.Delete(file.FullPath);
					if (File.Exists(file.PreviewPath))
						File.Delete(file.PreviewPath);
				}
			}
		}

		private void LoginMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The same menu item toggles. Logged out, it opens the dialog and saves the chosen
			// server before logging in. Logged in, it logs out on the server, resets the UI and
			// forgets the server, so the next start shows the dialog.
			if (LoginInfo == null) {
				var login_window = new LoginWindow { Owner = this };
				if (login_window.ShowDialog() == true) {
					Setting.SetServer(login_window.Login);
					Login(login_window.Login);
				}
			}
			else {
				WebApi.Logout(LoginInfo.Server);

				Logout();
				Setting.SetServer(null);
			}
		}

		private void RoomsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Loads the archive tree, preselecting the saved archive ID, before saving the room.
			// Clearing the combo box on logout also reaches here with a null room.
			var item = RoomsComboBox.SelectedItem as ApiRoom;
			LoadArchives(item, Setting.ArchiveID);
			Setting.SetRoom(item);
		}

		private void ArchivesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Reloads the content tree for the selected archive, preselecting the saved content
			// ID; a null archive is saved as null.
			var room = RoomsComboBox.SelectedItem as ApiRoom;
			var item = ArchivesTreeView.SelectedItem as BookArchive;

			LoadContents(room, item == null ? null : item.Model, Setting.ContentID);
			Setting.SetArchive(item == null ? null : item.Model);
		}

		private void ContentsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var item = ContentsTreeView.SelectedItem as BookContent;
			Setting.SetContent(item == null ? null : item.Model);
		}

		private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			// Scrolls a newly selected node into view, including a node selected while the tree is
			// built.
			var item = e.Source as TreeViewItem;
			if (item != null)
				item.BringIntoView();
		}

		private void UploadFilesDataGrid_DragEnter(object sender, DragEventArgs e)
		{
			// Only file drops are accepted; any other data shows the no-drop cursor.
			e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void UploadFilesDataGrid_Drop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
				return;

			var paths = e.Data.GetData(DataFormats.FileDrop, false) as string[];
			AddUploadFiles(paths);
		}

		private void AddFilesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Multiselect = true };
			if (dialog.ShowDialog() != true)
				return;

			AddUploadFiles(dialog.FileNames);
		}

		private void DeleteFilesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (UploadFilesDataGrid.SelectedItems.Count == 0) {
				MessageBox.Show(Properties.Resources.ERROR_Delete_File, Properties.Resources.TITLE_Delete, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			if (MessageBox.Show(Properties.Resources.QUESTION_Delete_File, Properties.Resources.TITLE_Delete, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
				return;

			// Copied to an array first, because removing from Files while enumerating
			// SelectedItems would change that collection mid-loop.
			var selects = new UploadFile[UploadFilesDataGrid.SelectedItems.Count];
			UploadFilesDataGrid.SelectedItems.CopyTo(selects, 0);

			foreach (UploadFile item in selects) {
				Files.Remove(item);
			}
		}

		private void UploadButton_Click(object sender, RoutedEventArgs e)
		{
			// ログイン済みか
			if (LoginInfo == null) {
				// The checks follow the order of the user's choices: login, room, licence, book,
				// upload authority, folder, files. The first failure warns and stops.
				MessageBox.Show(Properties.Resources.ERROR_Upload_NoLogin, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 書棚が選択されているか
			var select_room = RoomsComboBox.SelectedItem as ApiRoom;
			if (select_room == null) {
				MessageBox.Show(Properties.Resources.ERROR_Upload_NoRoom, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// ブックドライブ利用可能か
			if (!select_room.AppLicense.HasFlag(LicenseAppType.BookDrive)) {
				MessageBox.Show(Properties.Resources.ERROR_License_BookDrive, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 図書が選択されているか
			var select_archive_data = ArchivesTreeView.SelectedItem as BookArchive;
			var select_archive = select_archive_data == null ? null : select_archive_data.Model;
			if (select_archive == null || select_archive.Type != BookArchiveType.Book) {
				MessageBox.Show(Properties.Resources.ERROR_Upload_NoBook, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 書込権があるか
			if (!select_archive.Authority.HasFlag(BookAuthority.Upload)) {
				MessageBox.Show(Properties.Resources.ERROR_Upload_NoAuthority, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// フォルダーが選択されているか
			var select_content_data = ContentsTreeView.SelectedItem as BookContent;
			var select_content = select_content_data == null ? null : select_content_data.Model;
			if (select_content == null || (select_content.Type != BookContentType.Folder && select_content.Type != BookContentType.FolderAutoShuffle)) {
				MessageBox.Show(Properties.Resources.ERROR_Upload_NoFolder, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// ファイルが指定されているか
			if (Files.Count == 0) {
				MessageBox.Show(Properties.Resources.ERROR_Upload_NoFile, Properties.Resources.TITLE_Upload, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// アップロード
			if (!UploadFiles(LoginInfo, select_room, select_archive, select_content, Files))
				return;

			// アップロードしたファイルは削除
			Files.Clear();

			// 資料オープンウィンドウから呼び出されたなら終了
			if (App.WazaPlugin != null) {
				Close();
				return;
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Init()
		{
			// プラグインから呼び出されたときは一部項目を非表示に
			if (App.WazaPlugin != null) {
				// In plugin mode the list comes from the parent, so drops and the context menu are
				// disabled and the close button reads as cancel.
				Topmost = true;
				MessageTextBlock.Visibility = Visibility.Collapsed;
				FullPathColumn.Visibility = Visibility.Collapsed;
				UploadFilesDataGrid.AllowDrop = false;
				UploadFilesDataGrid.ContextMenu = null;
				CloseButton.Content = Properties.Resources.TEXT_Cancel;

				// 親からファイルを引き継ぎ
				foreach (var item in App.WazaPlugin.WazaFiles)
					Files.Add(item);
			}
			else {
				PreviewSizeColumn.Visibility = System.Windows.Visibility.Collapsed;
			}

			// ウィンドウサイズ復旧
			Left = Properties.Settings.Default.MainWindow_Bounds.Left;
			Top = Properties.Settings.Default.MainWindow_Bounds.Top;
			Width = Properties.Settings.Default.MainWindow_Bounds.Width;
			Height = Properties.Settings.Default.MainWindow_Bounds.Height;
			RootGrid.ColumnDefinitions[0].Width = new GridLength(Properties.Settings.Default.MainWindow_RootGrid_Width);
			SubGrid.RowDefinitions[1].Height = new GridLength(Properties.Settings.Default.MainWindow_SubGrid_Height);
			// A saved minimized state is restored as normal so the window is not hidden at start.
			WindowState = Properties.Settings.Default.MainWindow_State == WindowState.Minimized ? WindowState.Normal : Properties.Settings.Default.MainWindow_State;
		}

		private void AutoLogin()
		{
			var login = WebApi.Login(Setting.Server, Setting.Account, Setting.Password, force:true);
			// If the login returns null, Login leaves the window logged out without any message.
			Login(login, Setting.RoomID);
		}

		private void Login(UploadLogin login, long select_room_id = -1)
		{
			// Stored before the null check, so a failed login also clears the previous LoginInfo.
			LoginInfo = login;

			// ログインしていなかったら終了
			if (LoginInfo == null)
				return;

			// ユーザー情報を反映させる
			LoginMenuItem.Header = LoginInfo.PersonName;
			LoginMenuItem.ItemsSource = LoginMenuChildren;
			(LoginMenuChildren[0] as MenuItem).Header = string.Format(Properties.Resources.TEXT_Server, LoginInfo.Server.Name);
			(LoginMenuChildren[1] as MenuItem).Header = string.Format(Properties.Resources.TEXT_Account, LoginInfo.Account);

			// 書棚一覧を取得して、コンボボックスに反映させる
			Mouse.OverrideCursor = Cursors.Wait;
			var rooms = WebApi.LoadRooms(LoginInfo);
			// Example: with saved room 42 and rooms 7 and 42, room 42 is selected. With the
			// default -1 nothing matches, so index 0 is selected, which loads that room's
			// archives.
			var selected = rooms.FirstOrDefault(item => item.RoomID == select_room_id);
			RoomsComboBox.ItemsSource = rooms;
			RoomsComboBox.SelectedItem = selected;

			// 選択できなかった場合は、リストの最初の書棚を選択
			if (selected == null)
				RoomsComboBox.SelectedIndex = 0;

			Mouse.OverrideCursor = null;
		}

		private void Logout()
		{
			LoginInfo = null;

			LoginMenuItem.Header = Properties.Resources.TEXT_Login;
			LoginMenuItem.ItemsSource = null;
			RoomsComboBox.ItemsSource = null;
		}

		private void LoadArchives(ApiRoom room, long select_archive_id)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			ArchivesTreeView.ItemsSource = null;

			var models = WebApi.LoadArchives(LoginInfo, room);

			BookArchive data;
			// There are three outcomes. Loaded archives build a tree from the parentless root. A
			// null result with a room gives one node carrying the licence message. With no room,
			// the tree gets a one-element list holding null.
			if (models != null) {
				// 先頭を「ブックドライブ」にする
				var top = models.FirstOrDefault(item => item.ParentID == null);
				// The root model itself is renamed to the localized book drive title.
				if (top != null)
					top.Name = Properties.Resources.TITLE_BookDrive;

				data = new BookArchive(top, models, select_archive_id);
			}
			else if (room != null) {
				data = new BookArchive(Properties.Resources.ERROR_License_BookDrive);
			}
			else {
				data = null;
			}

			ArchivesTreeView.ItemsSource = new List<BookArchive> { data };
			Mouse.OverrideCursor = null;
		}

		private void LoadContents(ApiRoom room, ApiBookArchive book, long select_content_id)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			ContentsTreeView.ItemsSource = null;

			var models = WebApi.LoadContents(LoginInfo, room, book);
			// A null result leaves the content tree empty. Otherwise the parentless root is
			// renamed to the archive's name.
			if (models != null) {
				// 先頭をアーカイブ名にする
				var top = models.FirstOrDefault(item => item.ParentID == null);
				if (top != null)
					top.Name = book.Name;

				var data = new BookContent(top, models, select_content_id);
				ContentsTreeView.ItemsSource = new List<BookContent> { data };
			}
			Mouse.OverrideCursor = null;
		}

		private void AddUploadFiles(string[] upload_file_paths)
		{
			// Files with Size 0 are skipped. Paths are not checked for duplicates, so a file
			// dropped twice is listed twice.
			foreach (var path in upload_file_paths) {
				var file = new UploadFile(path, "");
				if (file.Size > 0)
					Files.Add(file);
			}
		}

		private bool UploadFiles(UploadLogin login, ApiRoom room, ApiBookArchive book, ApiBookContent folder, IEnumerable<UploadFile> files)
		{
			// These repeat the caller's checks, so the method refuses invalid input even when
			// called from elsewhere.
			if (login == null)
				return false;
			if (room == null)
				return false;
			if (book == null || book.Type != BookArchiveType.Book)
				return false;
			if (folder == null || (folder.Type != BookContentType.Folder && folder.Type != BookContentType.FolderAutoShuffle))
				return false;
			if (files == null || files.Count() == 0)
				return false;

			// サーバー起動
			Process process;
			try {
				// Sets the working directory to the application folder so the relative executable
				// name resolves there. WaitForInputIdle holds until the new process is idle before
				// the connection is attempted. Only a Win32Exception, such as one for a missing
				// executable, is caught.
				Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
				process = Process.Start("CloudUploadServer.exe");
				process.WaitForInputIdle();
			}
			catch (System.ComponentModel.Win32Exception ex) {
				MessageBox.Show(ex.Message, Properties.Resources.TITLE_Start_Server, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			// 送信用データ取得
			var data = new TranceData(login, room, book, folder, files, App.WazaPlugin != null && App.WazaPlugin.IsUploadAndDelete);

			// オブジェクト取得
			RemoteObject remote;
            // A RemotingException, whether from GetObject or from TranceData, sleeps and retries.
            // On the last attempt it shows the error and returns false. A successful call breaks
            // out, and exceptions of other types propagate.
            for (int i = 1; i <= REMOTE_RETRY_COUNT; i++) {
				try {
					remote = RemoteChannel.GetObject();
					remote.TranceData(data);
				}
				catch (RemotingException ex) {
					if (i < REMOTE_RETRY_COUNT) {
                        Thread.Sleep(REMOTE_RETRY_WAIT);
                    }
					else {
				    	MessageBox.Show(Properties.Resources.ERROR_Remote_GetObject + "\n" + ex.Message, Properties.Resources.TITLE_Remote, MessageBoxButton.OK, MessageBoxImage.Error);
						return false;
                    }
					continue;
				}
				break;
			}

			return true;
		}
	}
}
