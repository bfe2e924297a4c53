using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Lanravel.CloudUploadLibrary.Remote
{
    /// <summary>
    /// クライアントとサーバーの IPC チャネル
    /// </summary>
    public static class RemoteChannel
    {
        const string PORT_NAME = "LanravelCloudUploadServer";
        const string OBJECT_URI = "RemoteObject";

        static IpcClientChannel ClientChannel;
        static IpcServerChannel ServerChannel;
        static RemoteObject ServerObject;


        /// <summary>
        /// 直近のエラーメッセージ
        /// </summary>
        public static string LastErrorMessage { get; private set; }


        /// <summary>
        /// クライアントの登録
        /// </summary>
        public static bool RegisterClient()
        {
            try
            {
                ClientChannel = new IpcClientChannel();
                ChannelServices.RegisterChannel(ClientChannel, false);
            }
            catch (Exception ex)
            {
                // On failure ClientChannel stays null, so UnregisterClient does nothing.
                ClientChannel = null;
                LastErrorMessage = ex.Message;
                return false;
            }
            return true;
        }


        /// <summary>
        /// クライアントの登録解除
        /// </summary>
        public static void UnregisterClient()
        {
            if (ClientChannel == null)
                return;

            ChannelServices.UnregisterChannel(ClientChannel);
            ClientChannel = null;
        }


        /// <summary>
        /// サーバーのリモートオブジェクトを取得
        /// </summary>
        public static RemoteObject GetObject()
        {
            // This returns a proxy without contacting the server, so an absent server only shows
            // up when a method is called on it.
            return (RemoteObject)Activator.GetObject(typeof(RemoteObject), "ipc://" + PORT_NAME + "/" + OBJECT_URI);
        }


        /// <summary>
        /// サーバーの登録
        /// </summary>
        /// <param name="remote">公開するリモートオブジェクト</param>
        public static void RegisterServer(RemoteObject remote)
        {
            ServerChannel = new IpcServerChannel("CloudUploadServer", PORT_NAME);
            ChannelServices.RegisterChannel(ServerChannel, false);
            // Marshal publishes this single instance, so every client call reaches the same object
            // and its OnTranceData subscribers.
            RemotingServices.Marshal(remote, OBJECT_URI);
            ServerObject = remote;
        }


        /// <summary>
        /// サーバーの登録解除
        /// </summary>
        public static void UnregisterServer()
        {
            if (ServerChannel == null)
                return;

            // The object is disconnected before the channel is removed, so no further client calls
            // reach it.
            RemotingServices.Disconnect(ServerObject);
            ChannelServices.UnregisterChannel(ServerChannel);
            ServerChannel = null;
            ServerObject = null;
        }
    }
}
