/*
 * Builds a combo box of working modes to switch to from the current one. When the user chooses
 * one, it opens the matching window through WindowManager and reports the switch through
 * DataReporter. SetSwitchMenu fills the items and attaches the selection handler;
 * UnRegisterCallBack empties the items and detaches it. currentSelection keeps the mode string
 * passed in, so the report can name the mode being left.
 */
using RaldeTro.Common;
using SmartAudioModelWraper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RaldeTro.UserControls
{
    /// <summary>
    /// SwitchMenuWhite.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchMenuWhite : UserControl
    {
        /// <summary>
        /// Holds whatever string SetSwitchMenu last received, such as "input" or "subtitle".
        /// </summary>
        string currentSelection = "";
        public SwitchMenuWhite()
        {
            InitializeComponent();
        }

        public void SetSwitchMenu(string mode)
        {
            currentSelection = mode;
            List<ImageItem> items = new List<ImageItem>();
            // The transcription entry appears only when that feature is supported. The current
            // mode is not listed: "input" offers subtitles, "subtitle" offers voice input, and any
            // other mode string adds no second entry.
            if(!FeatureMgrW.IsUnSupportAIMinutes())
            {
                items.Add(new ImageItem(UITools.GetResourceValue("AVB_MESSAGE_TIPS_CONFERENCE_TRANSCRIPTION").ToString(), WorkingMode.WM_TRANSCRIPYIONMODE, new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/icon_5.png"))));
            }

            if (mode == "input")
            {
                items.Add(new ImageItem(UITools.GetResourceValue("AVB_MESSAGE_TIPS_AI_SUBTITLE").ToString(), WorkingMode.WM_SUBTITLEMODE, new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/icon_3.png"))));
            }
            else if (mode == "subtitle")
            {
                items.Add(new ImageItem(UITools.GetResourceValue("AVB_MESSAGE_TIPS_VOICE_INPUT").ToString(), WorkingMode.WM_INPUTMODE, new BitmapImage(new Uri("pack://SiteOfOrigin:,,,/res/drawable/smartaudio/icon_4.png"))));
            }
            SwitchMenu.ItemsSource = items;
            // The handler stays attached until UnRegisterCallBack removes it.
            SwitchMenu.SelectionChanged += new SelectionChangedEventHandler(this.SwitchMenuSelectionChanged);
        }

        public void SetSelectState(bool state)
        {
            SwitchMenu.IsEnabled = state;
        }

        private void SwitchMenuIsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void SwitchMenuKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key event it receives as handled, so the event stops routing further.
            e.Handled = true;
        }

        private void SwitchMenuSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = SwitchMenu.SelectedIndex;
            Logger.Debug("select func:" + selectedIndex);
            // When the items are cleared or set to null there is no selection (index -1); that
            // case is skipped, so no window opens.
            if (selectedIndex != -1)
            {
                ComboBox comboBox;
                if ((comboBox = sender as ComboBox) != null)
                {
                    ImageItem imageItem;
                    if ((imageItem = (comboBox.SelectedItem as ImageItem)) != null)
                    {
                        // ItemValue is cast back to WorkingMode. The enum value stored in
                        // SetSwitchMenu decides which window name is opened.
                        WorkingMode selectedWorkMode = (WorkingMode)imageItem.ItemValue;
                        Logger.Debug("selectedMenu Name: " + imageItem.ItemName);
                        switch (selectedWorkMode)
                        {
                            case WorkingMode.WM_TRANSCRIPYIONMODE:
                                WindowManager.GetInstance().OpenSpecWindow("TranscriptionModel");
                                break;
                            case WorkingMode.WM_INPUTMODE:
                                WindowManager.GetInstance().OpenSpecWindow("InputModel");
                                break;
                            case WorkingMode.WM_SUBTITLEMODE:
                                WindowManager.GetInstance().OpenSpecWindow("SubtitleModel");
                                break;
                            default:
                                break;
                        }

                        // Any mode string other than "subtitle" is reported as input mode.
                        WorkingMode currentWorkMode = (currentSelection == "subtitle") ? WorkingMode.WM_SUBTITLEMODE : WorkingMode.WM_INPUTMODE;
                        DataReporter.OnBuinessSwitchMode(currentWorkMode, selectedWorkMode, SwitchingMode.SM_TOPLEFTCORNER);

                    }
                }
            }
        }

        public void UnRegisterCallBack()
        {
            List<ImageItem> comboItems;
            // The list is cleared before it is dropped. The removal two lines below works with a
            // new delegate because delegates for the same method on the same instance compare
            // equal.
            if ((comboItems = (SwitchMenu.ItemsSource as List<ImageItem>) )!= null)
            {
                comboItems.Clear();
            }
            SwitchMenu.ItemsSource = null;
            SwitchMenu.SelectionChanged -= new SelectionChangedEventHandler(this.SwitchMenuSelectionChanged);
        }
    }
}
