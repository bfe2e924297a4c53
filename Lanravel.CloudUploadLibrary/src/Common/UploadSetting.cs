using Lanravel.CloudUploadLibrary.Cloud;
using System;

namespace Lanravel.CloudUploadLibrary.Common
{
    [Serializable]
    public class UploadSetting
    {
        /// <summary>
        /// 画像縮小有効種別
        /// </summary>
        public ImageModeType ImageMode { get; set; }

        /// <summary>
        /// Image size and quality are used only when ImageMode has the Reduce flag.
        /// </summary>
        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public int ImageQuality { get; set; }

        /// <summary>
        /// Preview settings apply whether or not ImageMode enables reduction.
        /// </summary>
        public int PreviewWidth { get; set; }

        public int PreviewHeight { get; set; }

        public int PreviewQuality { get; set; }


        /// <summary>
        /// アップロード後にファイルを削除する
        /// </summary>
        public bool IsUploadAndDelete { get; set; }
    }
}
