using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using System.Windows;
using System.Windows.Input;

namespace Lanravel.CloudUploadClient {
	public partial class LoginWindow : Window {
		// ログインできたときのログイン情報
		public UploadLogin Login { get; private set; }

		public LoginWindow()
		{
			InitializeComponent();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// The login call blocks the UI thread. The cursor is reset before the message box so
			// the box is not shown with a wait cursor.
			Mouse.OverrideCursor = Cursors.Wait;
			var login = WebApi.Login(new UploadServer(ServerTextBox.Text), AccountTextBox.Text, PasswordBox.Password);
			Mouse.OverrideCursor = null;

			// ログインできなかったら開いたまま
			if (login == null) {
				MessageBox.Show(Properties.Resources.ERROR_Login, Properties.Resources.TITLE_Login, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			Login = login;
			// Setting DialogResult closes the dialog and makes ShowDialog return true.
			DialogResult = true;
		}
	}
}
