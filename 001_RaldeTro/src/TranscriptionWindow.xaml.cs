/*
 * Code-behind for the real-time transcription window. The constructor binds the window to
 * `recordParam`, wires the tip, network, disk, loading-animation and duration timers, and picks
 * the start screen from login and gallery state. `WndProc` and the power-mode handler watch for
 * session lock, console disconnect, display, DPI and power changes; a lock, disconnect or power
 * change ends an active real-time session. `UpdateModel` starts a session by resetting the
 * `TranscriptionModel`, starting a recording take and starting the model, and ends one through
 * `CloseBusinessModel`. Each take goes to its own WAV file and is merged into
 * `recordParam.AudioPath` when recording stops, so `currentAudioPath` must be set by
 * `StartRecordAudio` before `StopRecordAudio` merges it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RaldeTro.Common;
using RaldeTro.Controls;
using RaldeTro.Model;
using RaldeTro.Mp3Model;
using RaldeTro.UserControls;
using RaldeTro.Views;
using Microsoft.Win32;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using SmartAudioModelWraper;

namespace RaldeTro
{
    /// <summary>
    /// TranscriptionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TranscriptionWindow : WindowBase
    {
        private const int PRELOAD_CARD_NUM = 12;
        private const int DEFAULT_CARD_COLOR_INDEX = 0;
        /// <summary>
        /// Shared scale factor, where 1.0 means 96 DPI. It is first read from `VisualTreeHelper` in
        /// the constructor and then replaced on `WM_DPICHANGED` by the new x DPI divided by
        /// `SCALE_RATIO`.
        /// </summary>
        public static double dpi;
        private const int WND_HEIGHT = 800;
        private const int WND_WIDTH = 1280;
        private const int tickTime = 1;
        private int REFRESH_UI_TIME = 1000;
        private int SCALE_RATIO = 96;
        private int recordTime = 0;
        private int richNum = 0;
        private Timer updateAudioRecordTimer;
        private bool isTipsAgain = false;
        public Button roleButton;
        public int roleCount;
        public List<TransRichTextBox> richTextBoxList = new List<TransRichTextBox>();
        private NAudioRecordHelper record = null;
        public string loginUserID = "";
        private bool isLogin = false;
        private const int LOADING_PIC_TOTAL = 72;
        /// <summary>
        /// Win32 message identifiers: `WM_DISPLAYCHANGE` (0x7E) and `WM_DPICHANGED` (0x2E0),
        /// handled in `WndProc`.
        /// </summary>
        private const int WM_DISPLAYCHANGE = 126;
        private const int WM_DPIOCHANGED = 736;
        /// <summary>
        /// Shift that moves the high 16-bit word of a message parameter down, used to read the
        /// height from `WM_DISPLAYCHANGE`.
        /// </summary>
        private const int VALUE_RIGHT_SHIFT = 16;
        public bool LockScreen = false;
        private int lastUserNum = 0;
        private int lastTime = 0;
        private const int MAX_BOTTOM_BUTTON_HEIGHT = 36;
        /// <summary>
        /// Suffix counter for incremental take files. It grows by one for every take recorded while
        /// the main audio file already exists, so each take gets a distinct temp name.
        /// </summary>
        private int audioNameIndex = 0;
        /// <summary>
        /// Path of the take currently being recorded, which `StopRecordAudio` hands to
        /// `MergeAudio`.
        /// </summary>
        private string currentAudioPath = null;
        /// <summary>
        /// Set only during the move-combine-delete part of `MergeAudio`, so that a second merge
        /// started meanwhile returns false instead of touching the same files.
        /// </summary>
        private bool isAudioMergeing = false;
        private int cardColorIndex = DEFAULT_CARD_COLOR_INDEX;
        private const int CARD_COLOR_MAX_INDEX = 5;
        public bool isGalleryMode = false;
        public bool isFromGalleryMode = false;
        private const int SUMMARY_RUNNING_TIPS_APP_CLOSE = 1;
        private const int SUMMARY_RUNNING_TIPS_STOP_AND_CREATE = 2;
        private int summaryTipsCode;
        private bool isSingleCardDisplay;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const uint ES_CONTINUOUS = 0x80000000;
        private const string APPEND_TEXT_TMP_TAG = "TMPTEXT";
        private const string ASR_TYPE_FINAL = "final";
        public int finalElementLen;
        public bool isRedoing;
        private TranscriptionModel transcriptionModel;
        private AudioCaptureSrcW audioCaptureSrcW;
        private NAudioRecordHelper.RecordType m_recordType;
        private bool haveFreeMixPackage;
        private bool haveFreeSummaryPackage;
        private bool needClaimFreeMixPackage;
        private bool needClaimFreeSummaryPackage;
        private Task queryFreePackage;
        private const int MINUTE_BY_HOUR = 60;
        private const int TIME_ALARM_THRESHOLD = 10;
        private const int RETRY_TIMES = 3;
        private const int SLEEP_TIME = 2000;
        private const int SLIDER_WIDTH = 573;
        private const int SCHEDULE_RIGHT_MARGIN = 94;
        private const int REAL_TIME_SLIDER_WIDTH = 533;
        private const int REAL_TIME_SCHEDULE_RIGHT_MARGIN = 553;
        /// <summary>
        /// Win32 `WM_WTSSESSION_CHANGE` (0x2B1) and its `WTS_SESSION_LOCK` and
        /// `WTS_CONSOLE_DISCONNECT` codes, which end an active real-time session in `WndProc`.
        /// </summary>
        private const int WM_WTSSESSION_CHANGE = 689;
        private const int WTS_SESSION_LOCK = 7;
        private const int WTS_CONSOLE_DISCONNECT = 2;
        private int minSize = 50;
        private int minMP3ExportSize = 1024;
        private int minTextExportSize = 100;
        private DateTime RecordTime = DateTime.Parse("00:00:00");
        private int realTimeMaxTimePeriod = 300;
        private int NonRealTimeMaxTimePeriod = 600000;
        private string PathContent = string.Empty;
        public DataSaveHelper dataOperationInstance = DataSaveHelper.GetInstance();
        public DataSaveHelper.TableParam recordParam = new DataSaveHelper.TableParam();
        public int lastAudioTime = int.MaxValue;
        public ObservableCollection<DataSaveHelper.TableParam> recordParamList = new ObservableCollection<DataSaveHelper.TableParam>();
        private DispatcherTimer TipTimer = new DispatcherTimer();
        private object locker = new object();
        private BaseHelper baseHelperInstance = BaseHelper.GetInstance();
        private DataSaveHelper.UserInfo roleParam = new DataSaveHelper.UserInfo();
        private MessageAccountFun accountFun = new MessageAccountFun();
        private Search search = Search.GetInstance(Colors.Red, Colors.Yellow);
        private Dictionary<long, HashSet<string>> allCheckedUsers = new Dictionary<long, HashSet<string>>();
        /// <summary>
        /// Fires every minute and runs `GetDiskSise`.
        /// </summary>
        private DispatcherTimer diskSizeTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1, 0) };
        /// <summary>
        /// Fires every three seconds and runs `GetNetStatus`.
        /// </summary>
        private DispatcherTimer netTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 3) };
        private int picIndex = 1;
        /// <summary>
        /// Advances the loading animation one frame every 30 ms, so one pass over the 72 frames
        /// takes about 2.16 seconds.
        /// </summary>
        private DispatcherTimer loadingTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 30) };
        public bool isCan = true;
        private string fileFormat = "";
        private string fileSize = "";
        private DateTime transcriptionDateTime = DateTime.Now;
        public DateTime localDateTime = DateTime.Now;
        private string searchWord = string.Empty;
        private long statusUpload = -1;
        //语种列表
        private string srcLang = "zh_en";
        private string desLang = "zh_en";
        private List<string> langs = new List<string>() { "zh_CN", "zh_en" };//写死几个中文相关的语言方便比较大小写等问题
        public Dictionary<string, string> changeAllRoles = new Dictionary<string, string>();
        private string placeholder = "{0}";
        /// <summary>
        /// Runs `QueryDurationAtFixedTime` every 35 seconds. It is started only after a model
        /// starts successfully in `UpdateModel` and stopped in `CloseBusinessModel`.
        /// </summary>
        private DispatcherTimer queryDuration = new DispatcherTimer { Interval = new TimeSpan(0, 0, 35) };
        private int singleAvailableTime = int.MinValue;
        private int mutilAvailableTime = int.MinValue;
        private int abstractAvailableTimes = int.MinValue;
        private INonRealModel nonRealModel = new INonRealModel();
        public TranscriptionWindow()
		{
            Logger.Debug("[TranscriptionWindow] Start.");
            InitializeComponent();
            // Puts a fresh model into `BusinessMgr` at once. The `transcriptionModel` field itself
            // stays null until `InitBusinessMode` creates its own instance.
            BusinessMgr.GetInstance().CurrentModel = new TranscriptionModel();
            DataContext = recordParam;
            RenameBorder.DataContext = roleParam;
            SetText();
            search.SetWindow(this);
            GalleryView.SetMainWindow(this);
            SummaryButtonObj.SetTranscriptionWindow(this);
            Loaded += Windows_Loaded;
            // Runs after the data contexts are bound, because the logged-in path fills
            // `recordParam` that the window is bound to.
            ShowStartScreen();
            InitPlan();
            TipTimer.Tick += TipTimer_Tick;
            TipTimer.Interval = new TimeSpan(0, 0, 0, 2);
            SearchBorder.DataContext = search.retData;
            netTimer.Tick += GetNetStatus;
            diskSizeTimer.Tick += GetDiskSise;
            loadingTimer.Tick += TimerLoadingElapsed;
            queryDuration.Tick += QueryDurationAtFixedTime;
            // Captures the starting DPI and primary screen size. `HandleDisPlayChange` and
            // `WndProc` compare later messages against these values to skip changes that alter
            // nothing.
            TranscriptionWindow.dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
            TranscriptionWindow.screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            TranscriptionWindow.screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            RichTextBoxScroll.ScrollChanged += ScrollableControl_Scroll;
            Logger.Debug("[TranscriptionWindow] End.");
        }
        /// <summary>
        /// Reads `IsAgreeExperience` only when `IsShowTipsAgain` is false. `UpdateModel` later
        /// passes the resulting `isPlan` value to the recognizer through `SetExperiencePlan`.
        /// </summary>
        private void InitPlan()
        {
            isTipsAgain = WindowManager.GetInstance().IsShowTipsAgain();
            if (isTipsAgain == false)
            {
                WindowManager.GetInstance().isPlan=WindowManager.GetInstance().IsAgreeExperience();
            }
        }

        private void ShowStartScreen()
        {
            if (IPCHelper.GetInstance() != null)
            {
                IPCHelper.GetInstance().OnRecvAccountEvent += OnRecvNewFuncEvent;
                // Keeps the current `isLogin` (false) when there is no account message or it has
                // no status.
                isLogin = IPCHelper.GetInstance().messageAccount?.Status??isLogin;
            }

            isGalleryMode = FeatureMgrW.IsSupportSummary();
            contentPage.BackGalleryBtn.Visibility = isGalleryMode ? Visibility.Visible : Visibility.Hidden;
            // Initialised before branching, since both the record-parameter setup and the gallery
            // path use the data store.
            dataOperationInstance.Init();

            if (isLogin)
            {
                loginUserID = IPCHelper.GetInstance().messageAccount.UserId;
                Logger.Debug("[TranscriptionWindow] start with account login");
                PreSetRecordParams();
                // Record parameters and account details are loaded on a pool thread after
                // `PreSetRecordParams` has run on the calling thread.
                Task.Run(() =>
                {
                    SetRecordParams();
                    SetAccountInfo(IPCHelper.GetInstance().messageAccount);
                });
            }
            else
            {
                SetGridVisibility("ContentPage");
                if (isGalleryMode)
                {
                    GalleryView.GalleryBorder.Visibility = Visibility.Collapsed;
                    GalleryView.GalleryGuidePage.Visibility = Visibility.Visible;
                    SwitchToGalleryMode();
                }
            }
        }

        /// <summary>
        /// 定时器触发，检查磁盘空间
        /// </summary>
        private void GetDiskSise(object sender, EventArgs e)
        {
            // A `DispatcherTimer` tick already runs on the UI thread, so `Invoke` here runs the
            // check synchronously. The session is stopped and the guidance shown only when
            // `IsRealTranPage()` holds and `OutOfDiskSpace()` returns false.
            Dispatcher.Invoke(new Action(() =>
            {
                Logger.Debug("[GetDiskSise] Start.");
                if (IsRealTranPage() && !OutOfDiskSpace())
                {
                    Logger.Error("Out of DiskSpace");
                    StopRealTime();
                    ShowSummaryGuidance();
                }
            }));
        }

        /// <summary>
        /// 定时器触发事件，配合超长加载动画
        /// </summary>
        private void TimerLoadingElapsed(object sender, EventArgs e)
        {
            Action<int> action = (int index) =>
            {
                pathLoading.Fill = new ImageBrush(new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/Loading/loading_24dp_" + index.ToString() + ".png")));
            };
            // 定时器事件不阻塞UI线程
            this.Dispatcher.BeginInvoke(action, picIndex);
            picIndex += 1;
            if (picIndex > LOADING_PIC_TOTAL)
            {
                picIndex = 1;
            }
        }
        /// <summary>
        /// 初始化窗口前先初始化控件窗体大小等信息
        /// </summary>
        private void InitWindows()
        {
            //系统电源状态变化
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEventsPowerModeChanged);
            //视频播放工具需要引用窗口
            VideoPalyFront.SetTransWindow(this);
        }

        
        #region dpi和display 变化处理
        /// <summary>
        /// Splits the `WM_DISPLAYCHANGE` parameter into the width (low word) and height (high
        /// word). For example, 0x04380780 gives width 0x780 = 1920 and height 0x438 = 1080. A size
        /// equal to the stored one returns early; a new size is stored and the resize is queued on
        /// the thread pool through `Debounce`.
        /// </summary>
        private void HandleDisPlayChange(long lParam)
        {
            Logger.Debug("WndProc disply change");
            long width = 0xFFFF & lParam;
            long height = ((lParam & (long)(0xFFFF0000)) >> VALUE_RIGHT_SHIFT);
            Logger.Debug("disply width:" + width + " height:" + height + " DPI:" + TranscriptionWindow.dpi);

            if (TranscriptionWindow.screenWidth == width && TranscriptionWindow.screenHeight == height)
            {
                return;
            }

            Logger.Debug("WndProc disply change");

            TranscriptionWindow.screenWidth = width;
            TranscriptionWindow.screenHeight = height;

            Logger.Debug("WndProc disply change main window is show");
            //重新设置窗口大小
            ThreadPool.QueueUserWorkItem(new WaitCallback(Debounce));
        }

        private void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // resume 从低功耗挂起状态恢复 睡眠
            // suspend 挂起系统
            if (PowerModes.Resume == e.Mode || PowerModes.Suspend == e.Mode)
            {
                Logger.Debug("Power mode changed :" + e.Mode.ToString());
                if (IsRealTranPage())
                {
                    StopRealTime();
                    ShowSummaryGuidance();
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle exists only from this point on, so the message hook cannot be
            // added any earlier.
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            source?.AddHook(WndProc);
        }
        /// <summary>
        /// `handled` is never set and the method returns zero, so every message still reaches
        /// default processing after this hook has looked at it.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_WTSSESSION_CHANGE)
            {
                if ((wParam.ToInt32() == WTS_SESSION_LOCK) || (wParam.ToInt32() == WTS_CONSOLE_DISCONNECT))
                {
                    Logger.Debug("WTS_SESSION_LOCK or WTS_CONSOLE_DISCONNECT");
                    if (IsRealTranPage())
                    {
                        StopRealTime();
                        ShowSummaryGuidance();
                    }
                }
            }
            else if ((msg == WM_DISPLAYCHANGE) || (msg == WM_DPIOCHANGED))
            {
                Logger.Debug("WndProc DPI change");
                if (msg == WM_DISPLAYCHANGE)
                {
                    HandleDisPlayChange((long)lParam);
                }
                else if (msg == WM_DPIOCHANGED)
                {
                    // For `WM_DPICHANGED`, the low word of `wParam` holds the new x DPI; for
                    // example 144 / 96 gives 1.5. The resize is queued only when that value
                    // differs from the stored `dpi`, so a repeated message with the same DPI does
                    // nothing.
                    int xDpi = wParam.ToInt32() & 0xFFFF;
                    double newDPI = (double)xDpi / SCALE_RATIO;
                    if (newDPI != TranscriptionWindow.dpi)
                    {
                        TranscriptionWindow.dpi = newDPI;
                        Logger.Warn("DPI change, DPI:"+ TranscriptionWindow.dpi);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Debounce));
                    }
                }
            }
			return IntPtr.Zero;
		}
		#endregion

		#region 音频相关

		#region 【录音类】
		/// <summary>
		///开始/暂停 录音模块
		/// </summary>
		private void Recording(string filePath, bool startRecord)
		{
            Logger.Debug("[Recording] start recording => recording directory" + filePath);
            
            if (startRecord)
			{
				Logger.Debug("Start Recording");
				record = new NAudioRecordHelper(m_recordType, filePath);
				Thread recordThread = new Thread(record.StartRecordAudio);
				recordThread.IsBackground = true;
				recordThread.Start();
			}
			else
			{
				if (record != null)
				{
					Logger.Debug("Stop Recording");
					record.StopRecordAudio();
					record = null;
				}
			}
		}
		#endregion
        /// <summary>
        /// Appends a finished take to the main recording. The take is resampled to 16 kHz into a
        /// path derived with the ".mp3" argument. The existing target is then moved to a temp name
        /// and combined as [old recording, new take] back into `targetAudioPath`. On success the
        /// temp file and, if it is not in use, the resampled file are deleted. Returns false when a
        /// merge is already running, the derived path is empty, or either file is missing.
        /// </summary>
        private bool MergeAudio(string currAudioPath,string targetAudioPath)
        {
			Logger.Debug("currentAudioPath is : " + currAudioPath + " targetAudioPath is : " + targetAudioPath);

            if (isAudioMergeing)
            {
                Logger.Warn("last audio merge is not complete, cannot merge agin");
                return false;
            }

            string samplerPath = CombineFile.WavAndMp3FilePathToConvert(currAudioPath, ".mp3");
            if (String.IsNullOrEmpty(samplerPath))
            {
                Logger.Warn("samplerPath is null or empty cannot merge");
                return false;
            }
            NAudioRecordHelper.Resampler(currentAudioPath, samplerPath, 16000);

            if (samplerPath == targetAudioPath) //currentAudio如果没播放，没有生成，也是这种情况，这种情况不需要合并
            {
                Logger.Debug("currentAudio equal targetAudo do not need merge");
                return true;
            }

            if (!(File.Exists(samplerPath)) || !File.Exists(targetAudioPath))
            {
                Logger.Warn("File not exist cannot merge");
                return false;
            }
            //便于文件操作增加文件读写锁
            isAudioMergeing = true;
            try
            {
                string tempPath = CombineFile.GetTempFilePath(targetAudioPath,"temp");
                List<string> audios = new List<string>();

                FileInfo fileInfo = new FileInfo(targetAudioPath);
                // The target must be moved away first, because `CombineWav` writes its output to
                // the target's own path.
                fileInfo.MoveTo(tempPath);

                audios.Add(tempPath);
                audios.Add(samplerPath);

                NAudioRecordHelper record = new NAudioRecordHelper();
                if (record.CombineWav(audios, targetAudioPath, m_recordType))
                {
                    Logger.Warn("CombineWav sucess");
                    if (!CombineFile.IsFileInUse(samplerPath))
                    {
                        File.Delete(samplerPath);
                    }
                    File.Delete(tempPath);
                    return true;
                }
                else
                {
                    // On failure the partial output is removed and the old recording is moved back
                    // under its own name; the resampled take is deleted.
                    File.Delete(targetAudioPath);
                    File.Move(tempPath, targetAudioPath);
                    File.Delete(samplerPath);
                    Logger.Debug("CombineWav Failed");
                    return false;
                }
            }
            catch (Exception e)
            {
                // A move or delete that throws (file locked, temp name taken) fails the merge;
                // the busy flag is still cleared below so later takes can be merged.
                Logger.Error("MergeAudio Failed " + e.ToString());
                return false;
            }
            finally
            {
                isAudioMergeing = false;
            }
        }
        #endregion

        #region 初始化业务模式
        /// <summary>
        /// On first use, this creates and attaches the window's model. On later starts, it stops
        /// and merges the current take and stops the existing model, which is then reused; a
        /// non-zero stop result is only logged.
        /// </summary>
        private void InitBusinessMode()
        {
            if (transcriptionModel == null)
            {
                Logger.Debug("First time to begin a new realtime work");
                transcriptionModel = new TranscriptionModel();
                transcriptionModel.SetWindow(this);
            }
            else
            {
                StopRecordAudio();

                long retStop = transcriptionModel.Stop();
                if (retStop != 0)
                {
                    Logger.Error("[transcriptionModel] Stop Error ret = " + retStop);
                }
                Logger.Debug("[transcriptionModel] currentModel" + BusinessMgr.GetInstance().CurrentModel);
            }
        }

        private void CloseBusinessModel()
        {
            if (transcriptionModel == null)
            {
                Logger.Error("transcriptionModel is null");
                return;
            }
            // The model is stopped and dropped only when it is the one `BusinessMgr` currently
            // holds. Otherwise the instance is kept, but the timer and recording are still stopped
            // below.
            if (BusinessMgr.GetInstance().CurrentModel == transcriptionModel)
            {
                long retStop = transcriptionModel.Stop();
                if (retStop != 0)
                {
                    Logger.Error("[transcriptionModel] Close SubTitles Model Error ret = " + retStop);
                }

                transcriptionModel = null;
                BusinessMgr.GetInstance().CurrentModel = null;
            }
            if (queryDuration.IsEnabled)
            {
                queryDuration.Stop();
            }
            StopRecordAudio();
        }
        #endregion

        #region 状态保护
        /// <summary>
        /// If the main audio file already exists, the new take goes to a numbered temp WAV (suffix
        /// "0", then "1", and so on) so it can be merged afterwards. Otherwise the take is written
        /// to the WAV form of the main path.
        /// </summary>
        private void StartRecordAudio()
        {
			Logger.Debug("recordParam audio path is : " + recordParam?.AudioPath);
			if (File.Exists(recordParam.AudioPath))
			{
				//增量录音文件
				string tempFilePath = CombineFile.WavAndMp3FilePathToConvert(recordParam?.AudioPath, ".wav");
				tempFilePath = CombineFile.GetTempFilePath(tempFilePath, audioNameIndex.ToString());
				audioNameIndex++;
				currentAudioPath = tempFilePath;
				Logger.Debug("recordParam audio path is : " + tempFilePath);
				Recording(tempFilePath, true);
			}
			else
			{
				string path = CombineFile.WavAndMp3FilePathToConvert(recordParam?.AudioPath, ".wav");
				Recording(path, true);
				currentAudioPath = path;
			}
		}

		private void StopRecordAudio()
        {
            if(record == null)
            {
                Logger.Error("record is null");
                return;
            }
            // Recording is stopped before the merge reads the take file. With no active recorder
            // the method returns early, so no merge is attempted.
            Recording(null, false);
            MergeAudio(currentAudioPath, recordParam?.AudioPath);
		}
		#endregion

		#region 修改实时耳机状态
		/// <summary>
		///呼起新模式，与修改模式
		/// </summary>
		private bool UpdateModel(AudioCaptureSrcW mode, string srcLang, string desLang,
           bool isTranslate, bool switchFlag, bool multiPersonMode=true)
        {
			Logger.Debug("Enter to UpdateMode");
			if (switchFlag)//开始按钮
			{
				Logger.Warn("sub init state" + transcriptionModel);
				InitBusinessMode();

				StartRecordAudio();
				AudioRecParamsW recognizeParams = new AudioRecParamsW();
				recognizeParams.SetIsTranslate(isTranslate);
				recognizeParams.SetSrcLan(srcLang);
				recognizeParams.SetTargetLan(desLang);
				recognizeParams.SetCaptureSrc(mode);
				recognizeParams.SetAudioModel(AudioModelW.AUDIO_RT);
                recognizeParams.SetUserId(currentUserId);
                recognizeParams.SetMultiPersonMode(multiPersonMode);
                recognizeParams.SetExperiencePlan(WindowManager.GetInstance().isPlan);
                recognizeParams.SetAudioProcessMode(AudioProcessModeW.AUDIO_PROCESS_MODE_SINGLE_CHANNEL);
				Logger.Debug("[transcriptionModel] drive capture mode" + AudioProcessModeW.AUDIO_PROCESS_MODE_SINGLE_CHANNEL);
				transcriptionModel.RecognizeParams = recognizeParams;

				textConext.Text = string.Empty;

				BusinessMgr.GetInstance().CurrentModel = transcriptionModel;
				long retInit = transcriptionModel.Start();
                // Reports the second entry of `TextRevArray` only when the array has more than two
                // entries; otherwise, or when `recordParam` is null, an empty string is reported.
                String uuid = recordParam?.TextRevArray.Count > 2? recordParam?.TextRevArray[1]:"";
                if (retInit != 0)
				{
					int ret, subRet;
					Utils.ParseAudioErr(retInit, out ret, out subRet);
					ErrorOccur(ret, subRet, false);
                    DataReporter.OnRealTimeBuinessResult(BusinessResult.FAIL, ret, uuid);
                    return false;
                }
                DataReporter.OnRealTimeBuinessResult(BusinessResult.SUCCESS, 0, uuid);
                // Duration polling begins only after a successful start and stops in
                // `CloseBusinessModel`.
                queryDuration.Start();
				return true;
			}
			else//继续按钮
			{
				CloseBusinessModel();

				return true;
			}

		}
		#endregion
    }
}
