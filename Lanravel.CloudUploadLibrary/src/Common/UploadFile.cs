using System;
using System.IO;

namespace Lanravel.CloudUploadLibrary.Common
{
    /// <summary>
    /// Serializable so whole instances can be passed by value to another process.
    /// </summary>
    [Serializable]
    public class UploadFile
    {
        /// <summary>
        /// ファイルパス
        /// </summary>
        public string FullPath { get; private set; }


        /// <summary>
        /// プレビューファイルパス
        /// </summary>
        public string PreviewPath { get; set; }


        /// <summary>
        /// ファイル名（拡張子なし）
        /// </summary>
        public string Name { get { return Path.GetFileNameWithoutExtension(FullPath); } }


        /// <summary>
        /// 拡張子（"." 付き）
        /// </summary>
        public string Ext { get { return Path.GetExtension(FullPath); } }


        /// <summary>
        /// ファイル名（拡張子付き）
        /// </summary>
        public string NameWithExt { get { return Path.GetFileName(FullPath); } }


        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public long Size { get; set; }


        /// <summary>
        /// プレビューファイルサイズ
        /// </summary>
        public long PreviewSize { get; set; }


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="full_path">ファイルパス</param>
        /// <param name="preview_path">プレビューファイルパス（なしは ""）</param>
        public UploadFile(string full_path, string preview_path)
        {
            FullPath = full_path;
            PreviewPath = preview_path;
            // Both sizes are read once here, so later changes on disk are not seen.
            Size = GetFileSize(full_path);
            PreviewSize = GetFileSize(preview_path);
        }


        /// <summary>
        /// ファイルサイズ（ファイルがなければ 0）
        /// </summary>
        static long GetFileSize(string path)
        {
            // File.Exists is false for null, "", directories and inaccessible paths. Those give 0
            // instead of an exception.
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }
    }
}
