using System;

namespace RaldeTro.Common
{
    #region Struct

    /// <summary>
    /// RECT
    /// </summary>
    public struct Rect
    {
        /// <summary>
        /// Field order is the memory layout, as in the Win32 RECT, so keep it.
        /// </summary>
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// AppBarData
    /// </summary>
    public struct AppBarData
    {
        /// <summary>
        /// Mirrors the Win32 APPBARDATA. cbSize must hold the struct's size before the call, and
        /// the field order must stay.
        /// </summary>
        public int cbSize;
        public IntPtr hWnd;
        public int uCallbackMessage;
        public int uEdge;
        public Rect rc;
        public IntPtr lParam;
    }

    public enum AppBarMsg : int
    {
        /// <summary>
        /// Values equal the shell's ABM_ codes, so keep them.
        /// </summary>
        ABM_NEW = 0,    //Registers a new appbar 
        ABM_REMOVE,     //Unregisters an appbar. 
    }

    public enum AppBarNotify : int
    {
        /// <summary>
        /// Values equal the shell's ABN_ codes.
        /// </summary>
        ABN_STATECHANGE = 0,    //The taskbar's autohide or always-on-top state has changed 
        ABN_POSCHANGED,         //The taskbar or an autohide appbar has changed its size or position 
        ABN_FULLSCREENAPP,      //A full-screen application has started, or the last full-screen application has closed 
        ABN_WINDOWARRANGE       //Microsoft Windows is about to begin or has ended a sizing or moving
    }


    #endregion

    #region Enum

    /// <summary>
    /// Enum
    /// </summary>
    internal enum ClickFunctionCode : int
    {
        /// <summary>
        /// Values are implicit from 0, so inserting anywhere but the end renumbers every code after
        /// it.
        /// </summary>
        CFP_PLAY_DOUBLE_SPEED = 0,              //播放倍速
        CFP_FAST_FORWARD_AND_REWIND,            //快进快退
        CFP_ROLE_FILTERING,                     //角色过滤
        CFP_CHANGE_ROLE,                        //更换角色
        CFP_SKIP_BLANK_SNIPPET,                 //跳过空白片段
        CFP_PLAYING_PAUSE,                      //播放暂停
        CFP_PLAYBACK_CONTINUES,                 //播放继续
        CFP_PLAYBACK_COMPLETED,                 //播放完成
        CFP_DELETE_LIST_ITEM,                   //列表删除项 id是唯一标识
        CFP_EXPORT_AUDIO,                       //导出音频
        CFP_EXPORT_TEXT,                        //导出文本
        CFP_BATCH_NAME_MODIFICATION,            //批量修改角色名称
        CFP_MODIFYING_ROLE_NAME,                //角色名称修改
        CFP_LIST_SEARCH_BOX,                    //搜索框（transition/table）
        CFP_CLICK_SMART_SUMMARY_BUTTON,         //点击智能摘要
        CFP_CLICK_SMART_SUMMARY_CLOSE,          //智能摘要关闭
        CFP_SWITCH_TO_GALLERY_VIEW,             //切换宫格视图
        CFP_SWITCH_TO_LIST_VIES,                //切换列表视图
        CFP_GALLERY_MODE_CARD_DELETE,           //宫格模式删除
        CFP_CANCE_BACKHANUL_FUNCTION,           //撤销后面还原功能 ctrl z（编辑）
        CFP_CREAT_TASK_IN_GALLERY_MODE,         //宫格模式加入任务
        CFP_LIKE_BUTTON,                        //点赞按钮
        CFP_GALLERY_SEARCH_BOX,                 //搜索框（gallery）
        CFP_STEPPING_BUTTON,                    //步进按钮
        CFP_SUMMARY_REGENERATION                //摘要重新生成按钮
    }

    internal enum BusinessResult
    {
        SUCCESS = 0,
        FAIL,
    }

    internal enum ReporterType
    {
        // 双窗口上报
        REPORT_628_BUSINESS_START = 628000001,           //业务启动
        /// <summary>
        /// Counts up from 628000001, so SAVE_AS_STOP is 628000005. Add new members only at the end
        /// of this group.
        /// </summary>
        REPORT_628_BUSINESS_STOP,                        //业务停止
        REPORT_628_BUSINESS_ERROR,                       //错误统计
        REPORT_628_BUSINESS_START_UP_TYPE,               //启动类型
        REPORT_628_BUSINESS_SAVE_AS_STOP,                //另存为时业务停止

        //通用上报事件id
        REPORT_646_BUSINESS_RESULT = 646000102,          // 业务处理结果
        /// <summary>
        /// The 646 group uses explicit ids with gaps, so each new member needs its own value.
        /// </summary>
        REPORT_646_BUSINESS_TIME_LONG = 646000104,       //功能使用时长
        REPORT_646_BUSINESS_MODE_SWITCH = 646000106,     //模式之间切换上报
        REPORT_646_BUSINESS_CLICK = 646000111,           //模式之内的点击事件上报
        REPORT_646_PURCHASE_RESULT = 646000117,           //购买结果上报
        REPORT_646_ACCOUNT_STATUS = 646000200,                       //账号状态上报 新增 
    }

    internal enum StartUpType
    {
        AUDIO_KEY = 0,
        MSGCENTER_UI,
        HOME_PAGE,
        OTHER,
    }

    //转写模式 0 split窗口  1input窗口
    internal enum WorkingMode
    {
        /// <summary>
        /// -1 means no mode. KeyStartDataReporter uses it as the origin of every switch and for
        /// unknown names.
        /// </summary>
        WM_DEFAULT = -1,
        WM_SUBTITLEMODE = 0,
        WM_INPUTMODE,
        WM_TRANSCRIPYIONMODE,
    }

    internal enum SwitchingMode
    {
        SM_TOPLEFTCORNER = 0,
        SM_MENUPANEL,
        SM_SHORTKEY,
    }

    internal enum TransModelType
    {
        REAL_TIME = 0,
        NO_REAL_TIME,
        SUMMARY,
        PROPOSE_FEEDBACK,
    }

    internal enum SaveErrorCode : int
    {
        SAVE_SUCCESS = 0,
        /// <summary>
        /// Errors start at 5001 and count up, so SAVE_ERROR_OTHER is 5004.
        /// </summary>
        SAVE_ERROR_USER_CANCEL = 5001,
        SAVE_ERROR_OBJECT_DISPOSE,
        SAVE_ERROR_IO,
        SAVE_ERROR_OTHER,
    }

    public static class CommonResult
    {
        public const int NO = 0;
        /// <summary>
        /// Consent checks in WindowManager treat only YES as agreed.
        /// </summary>
        public const int YES = 1;
    }
   
    internal enum LOG_MESSAGE_LEVEL
    {
        LOG_MESSAGE_LEVEL_DEBUG = 0,  // 调试日志，用于各种调试信息输出
        LOG_MESSAGE_LEVEL_INFO = 1,   // 信息日志，用于正常运行时的信息输出
        LOG_MESSAGE_LEVEL_WARN = 2,   // 告警日志，用于上报设备诊断问题
        LOG_MESSAGE_LEVEL_ERROR = 3,  // 错误日志，用于上报设备故障问题
    };

    public enum NumberOfReserved
    {
        NR_ARRAY_ZERO = 0,
        NR_ARRAY_ONE,
        NR_ARRAY_TWO,
        NR_ARRAY_THREE,
        NR_ARRAY_FOUR,
        NR_ARRAY_FIVE,
        NR_ARRAY_SIX,
        NR_ARRAY_SEVEN,
        NR_ARRAY_EIGHT,
        NR_ARRAY_NINE,
    }

    /// <summary>
    /// reserved数组每一位的含义
    /// </summary>
    public enum MeaningOfReserved
    {
        /// <summary>
        /// Each value is an index into the reserved array, from 0 to 8.
        /// </summary>
        ACCOUNT_SIGN = (int)NumberOfReserved.NR_ARRAY_ZERO,  // 标记ui是否有帐号
        UUID = (int)NumberOfReserved.NR_ARRAY_ONE,           // 任务UUID
        NON_REAL_TIME_ID = (int)NumberOfReserved.NR_ARRAY_TWO,    // 非实时语音转文本id的唯一标识
        NON_REAL_TIME_STATUS = (int)NumberOfReserved.NR_ARRAY_THREE,        // 非实时语音转文本转写能力的状态
        NON_REAL_AUDIO_SOURCE = (int)NumberOfReserved.NR_ARRAY_FOUR,    //非实时语音转文本音频来源
        NON_REAL_UPLOAD_FILENAMAE = (int)NumberOfReserved.NR_ARRAY_FIVE,    //非实时语音转录成文件的时候上传文件的名字
        NON_REAL_TIME_RESULT = (int)NumberOfReserved.NR_ARRAY_SIX,    // 非实时语音转文本转写结果
        SUMMARY_ABOUT = (int)NumberOfReserved.NR_ARRAY_SEVEN,     //标记摘要内容的
        FIRST_SENTENCE = (int)NumberOfReserved.NR_ARRAY_EIGHT,        //标记首句，重新生成摘要使用。
    }

    public enum ExperiencePopupTag
    {
        /// <summary>
        /// Values start at 1, not 0.
        /// </summary>
        REALTIMETAG = 1,
        LOCALTAG = 2,
    }

    /// <summary>
    /// 打包入口的地方  点击“立即开启”的入口
    /// </summary>
    public enum PackageEntrance
    {
        PE_POPUP_DIALOG_BOX = 0,    //弹框
        PE_UPPER_LEFT_CORNER_ENTRY, //左上角入口
        PE_GALLERY_MODE_ENTRY,      //宫格模式入口
    }

    public static class SwitchMenuIndex
    {
        /// <summary>
        /// -1 lies outside the zero-based menu indexes.
        /// </summary>
        public const int SMI_DEFAULT = -1;
        public const int SMI_FIRST = 0;
        public const int SMI_SECOND = 1;
    }

    /*non realtime transcription status*/
    public static class NonRealTimeStatus
    {
        /// <summary>
        /// -1 is outside the status range of 0 to 4.
        /// </summary>
        public const int NRTS_DEFAULT = -1; //默认值
        public const int NRTS_UPLOADING = 0;  //upload files to server
        public const int NRTS_UPLOAD_BUTNOT_TRANSLATED = 1; //upload file but not transcribing
        public const int NRTS_TRANSCRIBING_WITHOUT_NOTIFICATION = 2; //local working status.
        public const int NRTS_TRANSCRIBING = 3; //server is transcribing
        public const int NRTS_TRANSCRIBED = 4;
    }

    public enum ErrorInRealTimeProcess
    {
        /// <summary>
        /// Value 3 is not assigned. Values are explicit, so keep them when adding entries.
        /// </summary>
        ERP_AUDIO_ABNORMAL = 0,//麦克风音频异常
        ERP_SILENCE_ONE_DETECTION = 1,//1分钟没检测到任何声音
        EPR_SILENCE_THREE_DETECTION = 2,//3分钟没检测到任何声音
        EPR_NETWORK_ERROE = 4,//网络异常
        EPR_ACCOUNT_LOGING_OUT = 5,//账号异常
        EPR_AVAILABLE_DURATION_INSUFFICIENT = 6 //可用时长不足
    }

    public enum DWMWINDOWATTRIBUTE
    {
        /// <summary>
        /// 33 is the DWM attribute id and must stay as is.
        /// </summary>
        DWMWA_WINDOW_CORNER_PREFERENCE = 33,
    }

    public enum DWM_WINDOW_CORNER_PREFERENCE
    {
        /// <summary>
        /// Values 0 to 3 follow DWM's corner preference order.
        /// </summary>
        DWMWCP_DEFAULT = 0,
        DWMWCP_DONOTROUND,
        DWMWCP_ROUND,
        DWMWCP_ROUNDSMALL,
    }
    #endregion
}
