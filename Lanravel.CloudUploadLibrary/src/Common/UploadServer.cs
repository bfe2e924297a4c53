using System;

namespace Lanravel.CloudUploadLibrary.Common
{
    [Serializable]
    public class UploadServer
    {
        /// <summary>
        /// 表示名
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// アドレス（"/" で終わる）
        /// </summary>
        public string Address { get; set; }


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="address">アドレス</param>
        public UploadServer(string address)
        {
            Name = address;
            // Name keeps the text as given, while Address always ends in "/" so API paths can be
            // appended directly.
            Address = address.EndsWith("/") ? address : address + "/";
        }
    }
}
