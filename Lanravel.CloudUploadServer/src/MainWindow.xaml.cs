using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadLibrary.Remote;
using Lanravel.CloudUploadServer.Common;
using Lanravel.CloudUploadServer.Properties;
using Lanravel.CloudUploadServer.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Lanravel.CloudUploadServer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// クライアントに公開するリモートオブジェクト
        /// </summary>
        RemoteObject Remote;


        /// <summary>
        /// アップロードの待ち行列
        /// </summary>
        List<UploadFileModel> Models;


        /// <summary>
        /// アップロード中のモデル
        /// </summary>
        UploadFileModel Uploading;


        /// <summary>
        /// 直近のログイン情報
        /// </summary>
        UploadLogin LastLogin;


        /// <summary>
        /// The queue and the UI panel are set up before the server is registered, because incoming
        /// data is added to both.
        /// </summary>
        public MainWindow()
        {
            Models = new List<UploadFileModel>();
            Uploading = null;
            LastLogin = null;

            InitializeComponent();

            Remote = new RemoteObject();
            Remote.OnTranceData += Remote_OnTranceData;
            RemoteChannel.RegisterServer(Remote);
        }


        /// <summary>
        /// 終了時の処理
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            RemoteChannel.UnregisterServer();
        }


        /// <summary>
        /// クライアントからデータを受け取ったときの処理（リモートのスレッド）
        /// </summary>
        private void Remote_OnTranceData(object sender, TranceData data)
        {
            // Raised on a remoting thread. The work is posted to the UI thread because it touches
            // the panel and the unsynchronized Models list, and BeginInvoke does not hold up the
            // client.
            Dispatcher.BeginInvoke(new Action(() => AddUploadFiles(data)));
        }


        /// <summary>
        /// アップロードの追加
        /// </summary>
        private void AddUploadFiles(TranceData data)
        {
            // One setting instance is shared by every file in this batch; only IsUploadAndDelete
            // comes from the client.
            var setting = new UploadSetting()
            {
                ImageMode = Settings.Default.ImageMode,
                ImageWidth = Settings.Default.ImageWidth,
                ImageHeight = Settings.Default.ImageHeight,
                ImageQuality = Settings.Default.ImageQuality,
                PreviewWidth = Settings.Default.PreviewWidth,
                PreviewHeight = Settings.Default.PreviewHeight,
                PreviewQuality = Settings.Default.PreviewQuality,
                IsUploadAndDelete = data.IsUploadAndDelete,
            };

            foreach (var file in data.Files)
            {
                var model = new UploadFileModel(data.Target, file, setting);
                model.OnStoped += Model_OnStoped;
                Models.Add(model);
                UploadFilesPanel.Children.Add(new UploadFileView(model));
            }

            // Does nothing while an upload is running; the new files are picked up when that
            // upload stops.
            UploadNext();
        }


        /// <summary>
        /// 次のアップロード（キャンセルされたものは飛ばす）
        /// </summary>
        private void UploadNext()
        {
            if (Uploading != null)
                return;

            Uploading = Models.FirstOrDefault(item => item.State == UploadState.Waiting);
            // With no waiting model left, the Word, Excel and Acrobat instances are shut down;
            // later conversions create them again.
            if (Uploading == null)
            {
                ImageTools.QuitApplication();
                return;
            }

            // The returned login is kept and handed to the next upload.
            LastLogin = Uploading.Upload(LastLogin);
        }


        /// <summary>
        /// モデル： 停止時の処理
        /// </summary>
        private void Model_OnStoped(object sender, ProgressArgs e)
        {
            var model = sender as UploadFileModel;

            // アップロードして削除（アップロードできたものだけ）
            if (model.Setting.IsUploadAndDelete && model.State == UploadState.Succcess)
            {
                if (File.Exists(model.File.FullPath))
                    File.Delete(model.File.FullPath);
                if (File.Exists(model.File.PreviewPath))
                    File.Delete(model.File.PreviewPath);
            }

            // Must be cleared before UploadNext, which returns at once while Uploading is set.
            Uploading = null;
            UploadNext();
        }
    }
}
