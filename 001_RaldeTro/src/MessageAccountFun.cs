/*
 * Holds one account's display data as bindable properties, and each setter raises a change
 * notification carrying its property name. CopyFromMessageNewFunc_IPC fills all six from an IPC
 * message, and IsMessageEquals compares only some of them.
 */
namespace RaldeTro
{
    public class MessageAccountFun : NotifyBase
    {
        private bool status;
        private string nickName = "";
        private string userHeadPic = "";
        private bool local;
        private string userId = "";
        /// <summary>
        /// Starts at -1 until a message assigns a value.
        /// </summary>
        private int iStatus = -1;

        public bool Status
        {
            get { return status; }
            set { status = value; DoNotify("Status"); }
        }

        public bool Local
        {
            get { return local; }
            set { local = value; DoNotify("Local"); }
        }

        public string NickName
        {
            get { return nickName; }
            set { nickName = value; DoNotify("NickName"); }
        }

        public string UserHeadPic
        {
            get { return userHeadPic; }
            set { userHeadPic = value; DoNotify("UserHeadPic"); }
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; DoNotify("UserId"); }
        }

        public int IStatus
        {
            get { return iStatus; }
            set { iStatus = value; DoNotify("IStatus"); }
        }

        /// <summary>
        /// Each assignment goes through a setter, so one copy raises six PropertyChanged events
        /// even when nothing changes.
        /// </summary>
        public void CopyFromMessageNewFunc_IPC(Common.ConstDefine.MessageAccountFunc message)
        {
            Status = message.Status;
            NickName = message.NickName;
            UserHeadPic = message.UserHeadPic;
            Local = message.Local;
            IStatus = message.IStatus;
            UserId = message.UserId;
        }

        /// <summary>
        /// Only Status, NickName, the head picture and UserId are compared; differences in Local
        /// and IStatus are ignored.
        /// </summary>
        public bool IsMessageEquals(MessageAccountFun accountFun)
        {
            return this.Status == accountFun.Status && this.NickName == accountFun.NickName && this.userHeadPic == accountFun.userHeadPic && this.UserId == accountFun.UserId;
        }
    }
}
