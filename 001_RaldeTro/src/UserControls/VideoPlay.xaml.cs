/*
 * Drives a media player control whose position is shown both in a slider and in the Schedule label
 * as "current/total" text in HH:mm:ss form, which most handlers split on '/' and parse back into
 * seconds. Once media has opened, a DispatcherTimer ticks every ConversionTime milliseconds. While
 * playFlag is set, each tick advances the slider and label, either across the whole recording or,
 * after RoleControlPlayback, only through a list of selected word segments, and stops at the end.
 * The slider's ValueChanged handler is attached on play and detached in StopPlay, so code that
 * moves the slider seeks the media only during playback. Speed menu items are looked up by element
 * name to set SpeedRatio and the speed icon, and slider moves push a highlight time to an attached
 * TranscriptionWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using RaldeTro.Common;
using static RaldeTro.Views.TransRichTextBox;
using Newtonsoft.Json.Linq;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// Interaction logic for VideoPlay.xaml
    /// </summary>
    public partial class VideoPlay : UserControl, IComponentConnector
    {
        /// <summary>
        /// Its Tick handler and Interval are assigned only in MediaElement_MediaOpened, so a Start
        /// before then raises ticks with no handler.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Set to true only in Recorder_play_norm_Click and back to false only in StopPlay; the
        /// timer tick and the slider handler branch on it.
        /// </summary>
        public bool playFlag = false;
        /// <summary>
        /// Segments of the current partial selection, with times in milliseconds;
        /// RoleControlPlayback rebuilds it, and PlayPartialUsers treats entry 0 as the current
        /// segment and removes entries once they are passed.
        /// </summary>
        List<WordInfo> wordInfoListRecord = new List<WordInfo>();
        /// <summary>
        /// Geometry resources looked up by key for the play, pause and speed icons; a value that is
        /// not a Geometry yields null through the "as" casts.
        /// </summary>
        public ResourceDictionary Dic = new ResourceDictionary() { Source = new Uri("/Style/PngVideoPlayStyle.xaml", UriKind.Relative) };

        /// <summary>
        /// Optional; while it is null, slider moves still seek the media but push no highlight.
        /// </summary>
        private TranscriptionWindow transcriptionWindow;

        /// <summary>
        /// The default is the empty string, which the instance OnPathChanged ignores, so no source
        /// is set until a non-blank path arrives.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(
            "Path",
            typeof(string),
            typeof(VideoPlay),
            new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnPathChanged))
        );

        /// <summary>
        /// Used both as the timer interval in milliseconds and as the milliseconds-per-second
        /// divisor, so each tick is one second of wall time, which at SpeedRatio s covers about s
        /// seconds of media.
        /// </summary>
        public const int ConversionTime = 1000;
        /// <summary>
        /// Step in seconds for both skip buttons, also inserted into their tooltip text.
        /// </summary>
        private const int fastForwardRewindSec = 15;

        /// <summary>
        /// Picks PlayAllUsers or PlayPartialUsers on each tick; only RoleControlPlayback changes
        /// it.
        /// </summary>
        private bool isPlayerAllUser = true;
        /// <summary>
        /// Keys must match the Name of the speed menu items, because MenuItem_Click passes the
        /// clicked item's Name to MultiplePlay.
        /// </summary>
        private Dictionary<string, double> nameSpeedPair = new Dictionary<string, double>
        {
            {"ZERO_POINT_FIVES", 0.5},
            {"SEVENPOINTFIVE", 0.75},
            {"MULTIPLE_ONE_POINT_ZERO", 1.0},
            {"ONE_POINT_TWO_FIVE", 1.25},
            {"ONE_POINT_FIVE", 1.5},
            {"TWO_POINT_ZERO", 2},
        };
        /// <summary>
        /// Keyed by the exact doubles from nameSpeedPair, so each speed MultiplePlay can produce
        /// has an icon key here.
        /// </summary>
        private Dictionary<double, string> speedImagePair = new Dictionary<double, string>
        {
            {0.5, "Speed5PngVideoPlay"},
            {0.75, "Speed7PngVideoPlay"},
            {1.0, "Speed10PngVideoPlay"},
            {1.25, "Speed12PngVideoPlay"},
            {1.5, "Speed15PngVideoPlay"},
            {2, "Speed20PngVideoPlay"},
        };

        public VideoPlay()
        {
            this.InitializeComponent();
            // The localized skip tooltips take the step seconds as their format argument.
            FastBack.Content = string.Format(
                UITools.GetResourceValue("AVB_MESSAGE_TIPS_FAST_BACK").ToString(),
                fastForwardRewindSec
            );
            FastForward.Content = string.Format(
                UITools.GetResourceValue("AVB_MESSAGE_TIPS_FAST_FORWARD").ToString(),
                fastForwardRewindSec
            );
            //播放设置为悬浮显示 播放
            PlayOrStop.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_PLAY").ToString();
            // Every speed item's header comes from one shared format string with its multiplier
            // filled in, for example 1.25 for ONE_POINT_TWO_FIVE.
            SetMultipleHead(ZERO_POINT_FIVES, 0.5);
            SetMultipleHead(SEVENPOINTFIVE, 0.75);
            SetMultipleHead(MULTIPLE_ONE_POINT_ZERO, 1);
            SetMultipleHead(ONE_POINT_TWO_FIVE, 1.25);
            SetMultipleHead(ONE_POINT_FIVE, 1.5);
            SetMultipleHead(TWO_POINT_ZERO, 2);
        }

        private void SetMultipleHead(MenuItem menuItem, double value)
        {
            menuItem.Header = string.Format(
                UITools.GetResourceValue("AVB_MESSAGE_TIPS_VOLUME_MULTIPLIER_MULTIPLE_ONE_POINT_ZERO").ToString(),
                value);
        }

        /// <summary>
        /// Needed for the transcript highlight in SliderPositionValueChanged; without it that step
        /// is skipped.
        /// </summary>
        public void SetTransWindow(TranscriptionWindow window)
        {
            this.transcriptionWindow = window;
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property; it hands the new string to the
        /// instance overload below.
        /// </summary>
        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                (d as VideoPlay)?.OnPathChanged((string)e.NewValue);
            }
        }

        void OnPathChanged(string path)
        {
            // A null, empty or blank path leaves the previous Source in place; any other path is
            // taken as a relative URI.
            if (!string.IsNullOrWhiteSpace(path))
            {
                Media_Element.Source = new Uri(path, UriKind.Relative);
            }
        }

        /// <summary>
        /// playbutton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Recorder_play_norm_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("[AudioPlayer] Begin Playing: " + playFlag.ToString());
            // Schedule holds "current/total", for example "00:01:05/00:05:00", split here into its
            // two HH:mm:ss halves.
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            if (spliceTime.Length != 2)
            {
                Logger.Error("[AudioPlayer] spliceTime length must be 2");
                return;
            }

            if (string.IsNullOrEmpty(spliceTime[0]) || string.IsNullOrEmpty(spliceTime[1]))
            {
                Logger.Error("[AudioPlayer] splice time is invalid");
                return;
            }

            try
            {
                // Both halves parse as times on the same day, so this compares time of day; when
                // playback had reached the end, as in "00:05:00/00:05:00", it rewinds to zero so
                // play starts over.
                if (DateTime.Compare(DateTime.Parse(spliceTime[0]), DateTime.Parse(spliceTime[1])) >= 0)
                {
                    SliderPosition.Value = 0;
                    Schedule.Content = "00:00:00/" + spliceTime[1];
                }
            }
            catch (Exception err)
            {
                // A half that is not a valid time aborts the click without toggling the play
                // state.
                Logger.Debug("[AudioPlayer] Compare failed " + err.Message);
                return;
            }

            // Reported as a resume unless the pause branch below replaces it.
            ClickFunctionCode clickFunction = ClickFunctionCode.CFP_PLAYBACK_CONTINUES; // 消息上报: 回放继续
            if (!playFlag)
            {
                //播放设置为悬浮显示 暂停
                PlayOrStop.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_SUSPEND").ToString();
                Recorder_play.Data = Dic["PausePngVideoPlay"] as System.Windows.Media.Geometry;
                // Attached here and detached in StopPlay, so while playing any code that sets
                // SliderPosition.Value also seeks the media.
                SliderPosition.ValueChanged += SliderPosition_ValueChanged;

                Media_Element.Play();
                // Set from the slider after Play, because a rewind to zero above ran before the
                // handler was attached and so did not move the media.
                Media_Element.Position = TimeSpan.FromMilliseconds(SliderPosition.Value * 1000);
                Logger.Debug($"[AudioPlayer] start position is:{Media_Element.Position}");
                playFlag = true;
                dispatcherTimer.Start();
            }
            else
            {
                StopPlay();
                clickFunction = ClickFunctionCode.CFP_PLAYING_PAUSE; // 消息上报: 回放暂停
                // StopPlay has detached the slider handler, so the paused media is re-aligned to
                // the slider here, seconds times 1000 giving milliseconds.
                Media_Element.Position = TimeSpan.FromMilliseconds(SliderPosition.Value * 1000);
                Logger.Debug($"[AudioPlayer] position {Media_Element.Position}");
            }
            // Callers passing a null sender toggle playback without sending a report.
            if (sender != null)
            {
                DataReporter.OnBuinessClick(clickFunction);
            }
        }
        /// <summary>
        /// 媒体加载完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Media_Element.Volume = this.SliderVolume.Value;
            // Stops any run begun before this open; the timer is restarted below with the fixed
            // interval.
            if (dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Stop();
                Logger.Debug("[AudioPlayer] stop dispatcherTimer");
            }

            // 防止注册两次timer
            dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The timer starts even when not playing; its first tick then sees playFlag false, so
            // StopPlayAudio writes the media position into the label and stops the timer again.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, ConversionTime);

            // 开始倒计时
            dispatcherTimer.Start();
        }

        /// <summary>
        /// 计算时间实体，用秒表示
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private long TimeEntity(DateTime time)
        {
            // Seconds since midnight, ignoring the date and fractions: 01:02:03 gives 3723.
            return time.Hour * 3600 + time.Minute * 60 + time.Second;
        }

        /// <summary>
        /// 判断当前time是否有效
        /// </summary>
        /// <returns></returns>
        private bool IsValidTime()
        {
            double curSpeed = Media_Element.SpeedRatio;
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            TimeSpan positionTimeSpan = TimeSpan.Parse(Media_Element.Position.ToString());
            TimeSpan curMediaPositionTimeSpan = new TimeSpan(positionTimeSpan.Hours, positionTimeSpan.Minutes, positionTimeSpan.Seconds);
            // "start" and "end" are the label's current and total seconds, while curDateTime below
            // is the media position cut to whole seconds.
            double end = TimeEntity(DateTime.Parse(spliceTime[1]));
            double start = TimeEntity(DateTime.Parse(spliceTime[0]));

            DateTime endDateTime = DateTime.Parse(spliceTime[1]);
            DateTime startDateTime = DateTime.Parse(spliceTime[0]);
            DateTime curDateTime = DateTime.Parse(Convert.ToDateTime(Media_Element.Position.ToString()).ToString("HH:mm:ss"));

            // False when one more tick would reach the end: with "00:04:59/00:05:00" at 1.5x, 300
            // - 299 = 1 ≤ 1.5. Also false when the label's current is at or past the total, or
            // when the media is not ahead of the label and is itself within curSpeed seconds of
            // the end.
            if (end - start <= curSpeed || DateTime.Compare(startDateTime, endDateTime) >= 0 ||
                (DateTime.Compare(curDateTime, startDateTime) <= 0 && (end - TimeEntity(curDateTime)) <= curSpeed))
            {
                Logger.Debug("[AudioPlayer ] Time annomaly!");
                return false;
            }

            return true;
        }
        private void PlayAllUsers()
        {
            Logger.Debug("[AudioPlayer] PlayAllUsers start with speed:" + Media_Element.SpeedRatio);
            double curSpeed = Media_Element.SpeedRatio;
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            TimeSpan positionTimeSpan = TimeSpan.Parse(Media_Element.Position.ToString());
            TimeSpan curMediaPositionTimeSpan = new TimeSpan(positionTimeSpan.Hours, positionTimeSpan.Minutes, positionTimeSpan.Seconds);
            double end = TimeEntity(DateTime.Parse(spliceTime[1]));
            double start = TimeEntity(DateTime.Parse(spliceTime[0]));

            // On false the slider and label are pinned to the end and playback stops.
            if (!this.IsValidTime())
            {
                Logger.Debug("[AudioPlayer ] invalid time!");
                SliderPosition.Value = SliderPosition.Maximum;
                Schedule.Content = spliceTime[1] + "/" + spliceTime[1];
                StopPlay();
            }
            else if (end - start >= curSpeed
                && (start >= TimeEntity(DateTime.Parse(curMediaPositionTimeSpan.ToString()))))
            {
                // Reached when the label is at or ahead of the media in whole seconds. Because the
                // slider handler is attached while playing, the assignment also seeks the media:
                // media 10.3 s, label 00:00:10 and speed 1 give slider 11.3 and label 00:00:11.
                Logger.Debug("[AudioPlayer] Time Speed!");
                //锁定进度开始
                SliderPosition.Value = positionTimeSpan.TotalSeconds + curSpeed;
                Schedule.Content = DateTime.Parse(curMediaPositionTimeSpan.ToString()).AddSeconds(curSpeed).ToString("HH:mm:ss") + "/" + spliceTime[1];
            }
            else
            {
                // The media is ahead of the label, so slider and label are re-synced to the media
                // position, the label cut to whole seconds.
                Logger.Debug("[AudioPlayer] Time nomaly!");
                //锁定进度中
                SliderPosition.Value = positionTimeSpan.TotalSeconds;
                Schedule.Content = curMediaPositionTimeSpan + "/" + spliceTime[1];
            }

            Logger.Debug($"[AudioPlayer] SliderPosition.Value {SliderPosition.Value}");
        }

        private void PlayPartialUsers()
        {
            Logger.Debug("[AudioPlayer] PlayPartialUsers");
            double curSpeed = Media_Element.SpeedRatio;
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            TimeSpan positionTimeSpan = TimeSpan.Parse(Media_Element.Position.ToString());
            if (wordInfoListRecord.Count == 0)
            {
                // 之前选中的人说话时间全部都已经播放完成
                Logger.Debug($"[AudioPlayer] partial checked users has been played");
                Schedule.Content = (spliceTime[0]) + "/" + spliceTime[1];
                StopPlay();
                return;
            }

            if (!IsValidTime())
            {
                Logger.Debug("[AudioPlayer] partial checked users invalid time");
                SliderPosition.Value = SliderPosition.Maximum;
                Schedule.Content = spliceTime[1] + "/" + spliceTime[1];
                StopPlay();
                return;
            }

            // Times are whole milliseconds and the division by the int constant truncates: an end
            // of 12500 gives 12, so the segment counts as passed once the slider exceeds 12.0.
            double endTimePos = wordInfoListRecord[0].endTime / ConversionTime;
            if (SliderPosition.Value <= endTimePos)
            {
                // still in current granularity, but sync progress
                SliderPosition.Value = positionTimeSpan.TotalSeconds;
                TimeSpan mediaPos = TimeSpan.Parse(Media_Element.Position.ToString());
                TimeSpan curMediaPositionTimeSpan = new TimeSpan(mediaPos.Hours, mediaPos.Minutes, mediaPos.Seconds);
                Schedule.Content = curMediaPositionTimeSpan + "/" + spliceTime[1];
            }
            else
            {
                // jump to next sentence
                Logger.Debug($"[AudioPlayer] move to next sentence with count: " + wordInfoListRecord.Count);
                // Every entry whose end the slider has passed is dropped, so the list shrinks
                // until it is empty. Then the branch at the top of this method stops playback.
                wordInfoListRecord.RemoveAll(w => w.endTime / ConversionTime < SliderPosition.Value);

                if (wordInfoListRecord.Count != 0)
                {
                    // jump to next speaker
                    double nextStartTimePos = wordInfoListRecord[0].startTime / ConversionTime;
                    // This moves the slider only, and only forward, so a next segment that has
                    // already begun is not replayed. Media_Element.Position follows only while
                    // SliderPosition_ValueChanged is subscribed, and that happens only while
                    // playing.
                    SliderPosition.Value = Math.Max(nextStartTimePos, SliderPosition.Value);
                    // Read after the slider move, so the label shows the position the media was
                    // just sent to.
                    TimeSpan mediaPos = TimeSpan.Parse(Media_Element.Position.ToString());
                    TimeSpan curMediaPositionTimeSpan = new TimeSpan(mediaPos.Hours, mediaPos.Minutes, mediaPos.Seconds);
                    Schedule.Content = curMediaPositionTimeSpan + "/" + spliceTime[1];
                }
            }
        }

        /// <summary>
        /// 播放音频
        /// </summary>
        private void PlayAudio()
        {
            if (isPlayerAllUser)
            {
                PlayAllUsers();
            }
            else
            {
                PlayPartialUsers();
            }
        }

        /// <summary>
        /// 停止播放时候停止进度条
        /// </summary>
        private void StopPlayAudio()
        {
            // Keeps the total half and replaces the current half with the media position in whole
            // seconds; media at 00:01:05.7 gives "00:01:05/" followed by the total.
            Logger.Debug($"[AudioPlayer] StopPlayAudio");
            TimeSpan mediaPos = TimeSpan.Parse(Media_Element.Position.ToString());
            TimeSpan curMediaPositionTimeSpan = new TimeSpan(mediaPos.Hours, mediaPos.Minutes, mediaPos.Seconds);
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            Schedule.Content = curMediaPositionTimeSpan + "/" + spliceTime[1];
            StopPlay();
        }

        public void StopAudioPlay()
        {
            // Does nothing when already stopped, so callers need not check the state first.
            if (this.playFlag)
            {
                this.StopPlayAudio();
            }
        }

        /// <summary>
        /// 计时器触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer can tick while stopped, for example after MediaOpened; such a tick syncs
            // the label and stops the timer through StopPlay.
            if (playFlag)
            {
                //播放音频
                PlayAudio();
            }
            else
            {
                //停止播放
                StopPlayAudio();
            }
        }

        /// <summary>
        /// 停止计时
        /// </summary>
        private void StopPlay()
        {
            dispatcherTimer.Stop();
            Media_Element.Pause();
            playFlag = false;
            //播放
            PlayOrStop.Content = UITools.GetResourceValue("AVB_MESSAGE_TIPS_PLAY").ToString();
            Recorder_play.Data = Dic["PlaykPngVideoPlay"] as System.Windows.Media.Geometry;
            // After this, slider changes made by code no longer seek; dragging still seeks through
            // the DragDelta, mouse-up and mouse-leave handlers.
            SliderPosition.ValueChanged -= SliderPosition_ValueChanged;
            Logger.Debug("[AudioPlayer] audio play has been stopped");
        }
        /// <summary>
        /// 快退
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rollback_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
                // The guard reads the slider, but the new value comes from the label: label
                // 00:01:00 with slider 60.4 gives slider 45 and label 00:00:45, and a slider at 15
                // or less goes to zero.
                if (SliderPosition.Value - fastForwardRewindSec > 0)
                {
                    // While paused this moves only the slider; the media follows on the next play
                    // click, which seeks from the slider.
                    SliderPosition.Value = TimeEntity(DateTime.Parse(spliceTime[0])) - fastForwardRewindSec;
                    // TimeEntity yields whole seconds, so the slider value prints as an integer
                    // that int.Parse accepts.
                    TimeSpan backTime = new TimeSpan(0, 0, int.Parse(SliderPosition.Value.ToString()));
                    Schedule.Content = backTime + "/" + spliceTime[1];
                    Logger.Debug($"[AudioPlayer] back 15 {backTime}");
                }
                else
                {
                    SliderPosition.Value = 0;
                    Schedule.Content = "00:00:00/" + spliceTime[1];
                }
                // Reported only when nothing above threw.
                DataReporter.OnBuinessClick(ClickFunctionCode.CFP_FAST_FORWARD_AND_REWIND); // 消息上报: 快进/快退
            }
            catch (Exception err)
            {
                // A malformed label is logged and the click ignored.
                Logger.Debug("[AudioPlayer] failed " + err.Message);
            }
        }

        /// <summary>
        /// 快进
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
                if (spliceTime.Length != 2)
                {
                    Logger.Error("[AudioPlayer] spliceTime length must be 2");
                    return;
                }

                // Skips only when more than the step remains: total 00:05:00 with slider 290
                // leaves 10, not more than 15, so it jumps to the end instead.
                if (TimeEntity(DateTime.Parse(spliceTime[1])) - SliderPosition.Value > fastForwardRewindSec)
                {
                    // The target is the label's current seconds plus the step, not the slider
                    // value plus the step.
                    SliderPosition.Value = TimeEntity(DateTime.Parse(spliceTime[0])) + fastForwardRewindSec;
                    TimeSpan forwardTime = new TimeSpan(0, 0, int.Parse(SliderPosition.Value.ToString()));
                    Schedule.Content = forwardTime + "/" + spliceTime[1];
                    Logger.Debug($"[AudioPlayer] fast forward 15 {forwardTime}");
                }
                else
                {
                    SliderPosition.Value = SliderPosition.Maximum;
                    Schedule.Content = spliceTime[1] + "/" + spliceTime[1];
                    Logger.Debug($"[AudioPlayer] fast forward 15 {spliceTime[1]}");
                }
                DataReporter.OnBuinessClick(ClickFunctionCode.CFP_FAST_FORWARD_AND_REWIND); // 消息上报: 快进/快退
            }
            catch (Exception err)
            {
                Logger.Debug("[AudioPlayer] failed " + err.Message);
            }
        }

        /// <summary>
        /// 设置倍速
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Recorder_speed_Click(object sender, RoutedEventArgs e)
        {
            Logger.Debug("[AudioPlayer] multiple play");
            Recorder_SpeedManagement.IsOpen = true;
        }

        /// <summary>
        /// 控制音量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Media_Element.Volume = this.SliderVolume.Value;
            // The volume slider is collapsed after every value change.
            SliderVolume.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 点击倍速菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // The popup is closed before the speed is applied, and isClick true makes MultiplePlay
            // send the report.
            Recorder_SpeedManagement.IsOpen = false;
            MultiplePlay(item.Name, true);
        }

        /// <summary>
        /// 还原所有速度状态
        /// </summary>
        private void ResetSpeedCheckStatus()
        {
            // Clears every item so that MultiplePlay leaves exactly one checked.
            ZERO_POINT_FIVES.IsChecked = false;
            SEVENPOINTFIVE.IsChecked = false;
            MULTIPLE_ONE_POINT_ZERO.IsChecked = false;
            ONE_POINT_TWO_FIVE.IsChecked = false;
            ONE_POINT_FIVE.IsChecked = false;
            TWO_POINT_ZERO.IsChecked = false;
        }

        /// <summary>
        /// 倍速播放
        /// </summary>
        public void MultiplePlay(string name, bool isClick = false)
        {
            Dictionary<string, string> dataMap = new Dictionary<string, string>();
            // Report payload: the click code as integer text, plus the chosen speed added below.
            dataMap["clickFunction"] = Convert.ToInt32(ClickFunctionCode.CFP_PLAY_DOUBLE_SPEED).ToString();

            ResetSpeedCheckStatus();
            double speed = -1;
            string bindImagePath = "";
            // A name not in the table leaves speed at 0 from TryGetValue, which the next line maps
            // to 1.0, matching the switch default that checks the 1.0 item.
            nameSpeedPair.TryGetValue(name, out speed);
            speed = speed == 0 ? 1 : speed;
            // Always finds a key, since every speed reachable here, including the 1.0 fallback, is
            // a key of speedImagePair.
            speedImagePair.TryGetValue(speed, out bindImagePath);
            Logger.Debug($"[AudioPlayer] audio player speed is {speed}, bindImage: {bindImagePath}");
            BindImage(bindImagePath, speed);
            dataMap["speed"] = speed.ToString();
            switch (name)
            {
                case "ZERO_POINT_FIVES":
                    ZERO_POINT_FIVES.IsChecked = true;
                    break;
                case "SEVENPOINTFIVE":
                    SEVENPOINTFIVE.IsChecked = true;
                    break;
                case "ONE_POINT_TWO_FIVE":
                    ONE_POINT_TWO_FIVE.IsChecked = true;
                    break;
                case "ONE_POINT_FIVE":
                    ONE_POINT_FIVE.IsChecked = true;
                    break;
                case "TWO_POINT_ZERO":
                    TWO_POINT_ZERO.IsChecked = true;
                    break;
                default:
                    MULTIPLE_ONE_POINT_ZERO.IsChecked = true;
                    break;
            }
            if (isClick)
            {
                // Calls from code pass isClick false and report nothing.
                DataReporter.ReportMsg("646000111", dataMap);
            }
        }

        /// <summary>
        /// 绑定倍速图标
        /// </summary>
        /// <param name="path"></param>
        private void BindImage(string path, double speed, int sum = 0)
        {
            // Changing SpeedRatio also changes how much media passes per one-second tick, which is
            // what IsValidTime and PlayAllUsers compare against.
            Recorder_Speed_Stop.Data = Dic[path] as System.Windows.Media.Geometry;
            // Auto change Playback speed
            Media_Element.SpeedRatio = speed;
        }

        public void ControlPlayback(int startingTime, int endTime = 0)
        {
            Logger.Debug("[AudioPlayer] begin ControlPlayback");
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            // The media gets the exact millisecond while slider and label get whole seconds: 65400
            // gives slider 65 and label 00:01:05. While playing, the slider assignment fires the
            // seek handler, moving the media to 65.0 s.
            Media_Element.Position = TimeSpan.FromMilliseconds(startingTime);
            SliderPosition.Value = startingTime / ConversionTime;
            TimeSpan backTime = new TimeSpan(0, 0, startingTime / ConversionTime);
            Schedule.Content = backTime + "/" + spliceTime[1];
        }

        /// <summary>
        /// 联动播放音频
        /// </summary>
        /// <param name="wordInfos"></param>
        /// <param name="isAll"></param>
        public void RoleControlPlayback(List<WordInfo> wordInfos, bool isAll)
        {
            Logger.Debug("[AudioPlayer] RoleControlPlayback begin");
            // Null or empty input keeps the previous segments and mode.
            if (wordInfos == null || wordInfos.Count == 0)
            {
                Logger.Error("[AudioPlayer] RoleControlPlayback wordInfos is invalid");
                return;
            }

            wordInfoListRecord.Clear();
            var startTimes = new HashSet<int>();
            var endTimes = new List<int>();
            foreach (var wordInfo in wordInfos)
            {
                if (startTimes.Add(wordInfo.startTime))
                {
                    endTimes.Add(wordInfo.endTime);
                }
            }

            // A word whose start time is already listed is dropped together with its own end
            // time, so each start stays paired with the end of the same word.
            var startTimeList = new List<int>(startTimes);
            var endTimeList = new List<int>(endTimes);
            int wordCnt = startTimeList.Count;
            // Nothing is sorted here; PlayPartialUsers treats entry 0 as the current segment.
            for (int i = 0; i < wordCnt; i++)
            {
                int startTime = startTimeList[i];
                int endTime = endTimeList[i];
                WordInfo newRecord = new WordInfo(0, startTime, endTime);
                wordInfoListRecord.Add(newRecord);
                Logger.Debug($"[AudioPlayer] start:" + newRecord.startTime + ":" + newRecord.endTime);
            }

            // For a partial selection the timer tick takes PlayPartialUsers, which walks the
            // segment list built above.
            isPlayerAllUser = isAll;
            Logger.Debug("[AudioPlayer] isPlayerAllUser:" + isPlayerAllUser.ToString());
            string[] spliceTime = Schedule.Content.ToString().Split(new char[] { '/' });
            if (wordInfos.Count > 0 && !isAll)
            {
                // Partial mode seeks to the first input word's start, with slider and label
                // truncated to whole seconds.
                Media_Element.Position = TimeSpan.FromMilliseconds(wordInfos[0].startTime);
                SliderPosition.Value = wordInfos[0].startTime / ConversionTime;
                TimeSpan backTime = new TimeSpan(0, 0, wordInfos[0].startTime / ConversionTime);
                Schedule.Content = backTime + "/" + spliceTime[1];
            }
            else
            {
                // All-users mode only resets slider and label; the media moves to zero through the
                // slider handler while playing, or from the slider on the next play click.
                SliderPosition.Value = 0;
                Schedule.Content = "00:00:00/" + spliceTime[1];
            }
        }

        /// <summary>
        /// The drag, release and leave-while-pressed handlers seek whether or not playback is
        /// running, unlike SliderPosition_ValueChanged, which is attached only during playback.
        /// </summary>
        private void SliderPosition_DragDelta(object sender, DragDeltaEventArgs e)
        {
            SliderPositionValueChanged();
        }

        private void SliderPosition_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SliderPositionValueChanged();
        }

        private void SliderPosition_MouseLeave(object sender, MouseEventArgs e)
        {
            // Seeks when the pointer leaves the slider with the left button still held.
            if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed)
            {
                SliderPositionValueChanged();
            }
        }

        private void SliderPositionValueChanged()
        {
            Media_Element.Position = TimeSpan.FromMilliseconds(SliderPosition.Value * 1000);
            // While playing, the timer rewrites the label; when stopped it is rebuilt here, taking
            // the total from the slider Maximum, which must print as a whole number for int.Parse.
            if (!playFlag)
            {
                TimeSpan totalTime = new TimeSpan(0, 0, int.Parse(SliderPosition.Maximum.ToString()));
                Schedule.Content = Convert.ToDateTime(Media_Element.Position.ToString()).ToString("HH:mm:ss") + "/" + totalTime;
                Logger.Debug("[AudioPlayer] content:" + Schedule.Content);
            }

            if (transcriptionWindow != null)
            {
                transcriptionWindow.UpdateLastAudioTime();
                // The highlight time is capped at the window's lastAudioTime, refreshed just
                // before: slider 12.5 s gives 12500 ms, and with lastAudioTime 10000 the highlight
                // goes to 10000.
                int highlightAt = Math.Min(transcriptionWindow.lastAudioTime, Convert.ToInt32(SliderPosition.Value * 1000));
                Logger.Debug("[AudioPlayer] highlight:" + highlightAt);
                transcriptionWindow.SetHighLightRichTextBox(highlightAt);
            }
        }

        /// <summary>
        /// Attached only between a play click and StopPlay, so it seeks for slider changes that
        /// code makes during playback.
        /// </summary>
        private void SliderPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SliderPositionValueChanged();
        }
    }
}
