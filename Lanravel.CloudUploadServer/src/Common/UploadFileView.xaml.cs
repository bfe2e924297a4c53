/*
 * Displays one UploadFileModel as a collapsible panel and tracks its upload progress. The
 * constructor subscribes to the model's events, with OnCountUp and OnStoped feeding the same
 * progress handler. ShowModel repaints every field from the model whenever an event fires or the
 * cancel button is pressed. Progress events also update an estimated end time, which a
 * DispatcherTimer counts down in the time text until a final event stops it.
 */
using Lanravel.CloudUploadLibrary.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lanravel.CloudUploadServer.Common
{
    /// <summary>
    /// UploadFileView.xaml の相互作用ロジック
    /// </summary>
    public partial class UploadFileView : UserControl
    {
        /// <summary>
        /// モデル
        /// </summary>
        UploadFileModel Model;


        /// <summary>
        /// アップロード対象項目の表示
        /// </summary>
        bool IsExpandTarget;


        /// <summary>
        /// ファイル項目の表示
        /// </summary>
        bool IsExpandFile;


        /// <summary>
        /// 開始時刻
        /// </summary>
        long StartTicks;


        /// <summary>
        /// 終了時刻
        /// </summary>
        long EndTicks;


        /// <summary>
        /// カウントダウンタイマー
        /// </summary>
        DispatcherTimer Timer;


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="model">図書データ</param>
        public UploadFileView(UploadFileModel model)
        {
            Model = model;

            // イベントの登録
            Model.OnRunning += Model_OnRunning;
            Model.OnCountUp += Model_OnCountUp;
            // OnStoped shares the progress handler. Its final value is either the maximum or 0,
            // and both of these stop the countdown.
            Model.OnStoped += Model_OnCountUp;

            IsExpandTarget = false;
            IsExpandFile = false;

            StartTicks = 0;
            EndTicks = 0;
            Timer = new DispatcherTimer()
            {
                Interval = new TimeSpan(500L),
            };
            Timer.Tick += Timer_Tick;

            InitializeComponent();

            // These calls come after InitializeComponent because they use RootGrid and the named
            // controls it creates.
            ExpandTarget(false);
            ExpandFile(false);
            ShowModel();
        }


        /// <summary>
        /// ターゲット情報の展開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetExpandButton_Click(object sender, RoutedEventArgs e)
        {
            ExpandTarget(!IsExpandTarget);
        }


        /// <summary>
        /// ファイル情報の展開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileExpandButton_Click(object sender, RoutedEventArgs e)
        {
            ExpandFile(!IsExpandFile);
        }


        /// <summary>
        /// キャンセル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Model.Cancel();
            ShowModel();
        }


        /// <summary>
        /// モデル： 開始時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Model_OnRunning(object sender, EventArgs e)
        {
            ShowModel();
            ProgressBar.Minimum = 0;
            // A placeholder range that holds until the first progress event sets the real maximum.
            ProgressBar.Maximum = 10;
            ProgressBar.Value = 0;

            // StartTicks stays 0 until this runs, and the progress handler skips the estimate
            // while it is 0.
            StartTicks = DateTime.Now.Ticks;
            Timer.Start();
        }


        /// <summary>
        /// モデル： 進捗表示変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Model_OnCountUp(object sender, ProgressArgs e)
        {
            ShowModel();
            ProgressBar.Maximum = e.ProgressMax;
            ProgressBar.Value = e.ProgressIndex;

            // Without a start time, or at 0 or at full, no estimate is made; this also keeps the
            // division below from dividing by zero.
            if (StartTicks == 0 || e.ProgressIndex == 0 || e.ProgressIndex == e.ProgressMax)
            {
                TimeTextBlock.Text = "0:00:00";
                Timer.Stop();
                return;
            }

            // Projects the total duration from the share done so far. Example: 30 seconds after
            // the start, with 250 of 1,000 reported, the projected total is 120 seconds, so
            // EndTicks lies 90 seconds ahead.
            var ticks = (DateTime.Now.Ticks - StartTicks) * e.ProgressMax / e.ProgressIndex;
            EndTicks = StartTicks + ticks;
        }


        /// <summary>
        /// カウントダウンタイマーの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The remaining time is clamped at 0 and shown by formatting it as a time of day.
            var ticks = Math.Max(EndTicks - DateTime.Now.Ticks, 0);
            TimeTextBlock.Text = new DateTime(ticks).ToLongTimeString();
        }


        /// <summary>
        /// モデルの表示
        /// </summary>
        private void ShowModel()
        {
            ServerTextBlock.Text = Model.Target.Login.Server.Name;
            AccountTextBlock.Text = Model.Target.Login.PersonName;
            RoomTextBlock.Text = Model.Target.RoomName;
            BookTextBlock.Text = Model.Target.BookName;
            FolderTextBlock.Text = Model.Target.FolderName;
            NameTextBlock.Text = Model.File.Name;
            ExtTextBlock.Text = Model.File.Ext;
            SizeTextBlock.Text = FileSize.DisplaySize(Model.File.Size);
            PathTextBlock.Text = Model.File.FullPath;
            PreviewSizeTextBlock.Text = FileSize.DisplaySize(Model.File.PreviewSize);
            StateTextBlock.Text = Model.StateText;
            MessageTextBlock.Text = Model.ErrorMessage;
            // The message row is hidden while ErrorMessage is empty.
            MessageTextBlock.Visibility = MessageTextBlock.Text == "" ? Visibility.Collapsed : Visibility.Visible;
            CancelButton.IsEnabled = Model.CanCancel();
        }


        /// <summary>
        /// ターゲット情報の展開
        /// </summary>
        void ExpandTarget(bool expand)
        {
            // Rows 2 to 5 hold the target details; a MaxHeight of 0 collapses them.
            for (int i = 2; i <= 5; i++)
                RootGrid.RowDefinitions[i].MaxHeight = expand ? double.PositiveInfinity : 0;

            ExpandTargetButton.Content = expand ? "▲" : "▼";
            IsExpandTarget = expand;
        }


        /// <summary>
        /// ファイル情報の展開
        /// </summary>
        void ExpandFile(bool expand)
        {
            // Rows 8 to 11 hold the file details. When IsUploadAndDelete is on, row 10 is
            // collapsed again after this loop, so it stays hidden even while the section is
            // expanded.
            for (int i = 8; i <= 11; i++)
                RootGrid.RowDefinitions[i].MaxHeight = expand ? double.PositiveInfinity : 0;

            ExpandFileButton.Content = expand ? "▲" : "▼";

            // 縮小ファイルはアップロードして削除の場合には表示の必要なし
            if (Model.Setting.IsUploadAndDelete)
                RootGrid.RowDefinitions[10].MaxHeight = 0;

            IsExpandFile = expand;
        }
    }
}
