using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace RaldeTro.Common
{
    /// <summary>
    /// Messages between processes. A sender writes one message into the receiver's shared block
    /// (its event name + DATA_SUFFIX) and sets the receiver's named event: RaldeTroIPCmessage,
    /// which MainApp creates, for this program (page-open from a second start or the host, account
    /// from the host), HOST_EVENT_NAME for the host. A message is its MessageType (int) and body.
    /// </summary>
    internal class IPCHelper
    {
        public delegate void OnRecvWndShowEventHandler(int pageNum);
        public delegate void OnRecvAccountEventHandler(MessageAccountFun accountFun);

        /// <summary>
        /// Raised on the monitor thread with the page number (a WindowManager.WindowType value).
        /// </summary>
        public event OnRecvWndShowEventHandler OnRecvWndShowEvent;
        /// <summary>
        /// Raised on the monitor thread with a new object for every account message.
        /// </summary>
        public event OnRecvAccountEventHandler OnRecvAccountEvent;

        /// <summary>
        /// The last account message; null until the host has sent one.
        /// </summary>
        public MessageAccountFun messageAccount;

        private enum MessageType
        {
            PAGE_OPEN = 1,   // int pageNum
            ACCOUNT,         // MessageAccountFunc fields in order: bool, bool, string x3, int
            OPEN_LOGIN,      // no body; to the host
        }

        private const string IPC_EVENT_NAME = "RaldeTroIPCmessage";
        private const string HOST_EVENT_NAME = "RaldeTroIPChost";
        private const string DATA_SUFFIX = "Data";
        private const int DATA_SIZE = 4096;
        private const int OPEN_RETRY_MS = 100;

        private static readonly object locker = new object();
        private static IPCHelper instance = null;
        private MemoryMappedFile dataBlock;
        private ManualResetEvent stopEvent;
        private Thread monitorThread;

        private IPCHelper() { }

        public static IPCHelper GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new IPCHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Asks the host to show its sign-in; the result comes back as an account message.
        /// </summary>
        public static void OpenLoginWindow()
        {
            Send(HOST_EVENT_NAME, MessageType.OPEN_LOGIN, null);
        }

        /// <summary>
        /// Second start: asks the running instance to show the page this start was asked for, the
        /// home page (AI minutes) for RaldeTroHomePage, else the main window.
        /// </summary>
        public void OpenSmartAudioFromIpc()
        {
            int pageNum = WindowManager.windowsName == "AIMinutesWindow" ?
                (int)WindowManager.WindowType.SUGGESTION_PAGE : (int)WindowManager.WindowType.MAIN_WINDOW;
            Send(IPC_EVENT_NAME, MessageType.PAGE_OPEN, writer => writer.Write(pageNum));
        }

        /// <summary>
        /// The block is held from here on so that messages outlive their senders; the thread waits
        /// for MainApp's event, which is created after this call.
        /// </summary>
        public void StartMonitor()
        {
            if (monitorThread != null)
            {
                return;
            }
            dataBlock = MemoryMappedFile.CreateOrOpen(IPC_EVENT_NAME + DATA_SUFFIX, DATA_SIZE);
            stopEvent = new ManualResetEvent(false);
            monitorThread = new Thread(Monitor) { IsBackground = true, Name = "IPCMonitor" };
            monitorThread.Start();
        }

        public void StopMonitor()
        {
            if (monitorThread == null)
            {
                return;
            }
            stopEvent.Set();
            monitorThread.Join();
            monitorThread = null;
            stopEvent.Dispose();
            dataBlock.Dispose();
        }

        private void Monitor()
        {
            EventWaitHandle ipcEvent;
            while (!EventWaitHandle.TryOpenExisting(IPC_EVENT_NAME, out ipcEvent))
            {
                if (stopEvent.WaitOne(OPEN_RETRY_MS))
                {
                    return;
                }
            }
            Logger.Debug("[IPCHelper]monitor started");
            using (ipcEvent)
            {
                while (WaitHandle.WaitAny(new WaitHandle[] { stopEvent, ipcEvent }) != 0)
                {
                    Receive();
                }
            }
            Logger.Debug("[IPCHelper]monitor stopped");
        }

        private void Receive()
        {
            using (BinaryReader reader = new BinaryReader(dataBlock.CreateViewStream()))
            {
                MessageType type = (MessageType)reader.ReadInt32();
                Logger.Debug("[IPCHelper]receive message " + type);
                switch (type)
                {
                    case MessageType.PAGE_OPEN:
                        OnRecvWndShowEvent?.Invoke(reader.ReadInt32());
                        break;
                    case MessageType.ACCOUNT:
                        ConstDefine.MessageAccountFunc message = new ConstDefine.MessageAccountFunc();
                        message.Status = reader.ReadBoolean();
                        message.Local = reader.ReadBoolean();
                        message.NickName = reader.ReadString();
                        message.UserHeadPic = reader.ReadString();
                        message.UserId = reader.ReadString();
                        message.IStatus = reader.ReadInt32();
                        MessageAccountFun account = new MessageAccountFun();
                        account.CopyFromMessageNewFunc_IPC(message);
                        messageAccount = account;
                        OnRecvAccountEvent?.Invoke(account);
                        break;
                    default:
                        Logger.Warn("[IPCHelper]unknown message " + type);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false when the receiver is not running.
        /// </summary>
        private static bool Send(string eventName, MessageType type, Action<BinaryWriter> writeBody)
        {
            EventWaitHandle signal;
            if (!EventWaitHandle.TryOpenExisting(eventName, out signal))
            {
                Logger.Warn("[IPCHelper]no receiver for " + type + " on " + eventName);
                return false;
            }
            using (signal)
            using (MemoryMappedFile block = MemoryMappedFile.CreateOrOpen(eventName + DATA_SUFFIX, DATA_SIZE))
            using (BinaryWriter writer = new BinaryWriter(block.CreateViewStream()))
            {
                writer.Write((int)type);
                writeBody?.Invoke(writer);
                writer.Flush();
                signal.Set();
            }
            Logger.Debug("[IPCHelper]sent " + type + " to " + eventName);
            return true;
        }
    }
}
