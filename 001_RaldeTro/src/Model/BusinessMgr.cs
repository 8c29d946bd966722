/*
 * Keeps one process-wide manager that tracks which recognition model is active. StartModel builds
 * real-time recognition parameters, makes the model current and starts it. Setting CurrentModel
 * first stops a previous model that is still running or initializing, then records the new model's
 * kind in a per-user registry value. CloseModel stops, unsubscribes, releases and disposes a
 * model. A power-suspend event reports an error to a current model that is running or
 * initializing.
 */
using RaldeTro.Common;
using Microsoft.Win32;
using SmartAudioModelWraper;
using System;

namespace RaldeTro.Model
{
    class BusinessMgr
    {
        #region singleton
        /// <summary>
        /// Private so that instances come only from GetInstance, which keeps the power-mode
        /// subscription to a single handler.
        /// </summary>
        private BusinessMgr()
        {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }
        #endregion

        #region power events
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Resume is only logged. On Suspend, a model in RUNNING or INITING gets OnError with
            // code 4 and a second argument of 0, while an idle or absent model is left alone.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    Logger.Debug("On power Resume.");
                    break;
                case PowerModes.Suspend:
                    Logger.Debug("On power suspend.");
                    if (currentModel != null &&
                        (currentModel.GetRunningState() == BusinessModelBase.RunningState.RUNNING || currentModel.GetRunningState() == BusinessModelBase.RunningState.INITING))
                    {
                        currentModel.OnError(POWER_SUSPEND_BIZ_CODE, 0);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region attribute
        private const int POWER_SUSPEND_BIZ_CODE = 4;
        private const string RECOGNIZE_LAN = "zh_en";
        private static readonly object locker = new object();
        private static BusinessMgr instance = null;
        private BusinessModelBase currentModel;
        public BusinessModelBase CurrentModel
        {
            get { return currentModel; }
            // Stops the outgoing model only when it is RUNNING or INITING. A non-zero Stop result
            // is logged, and the new value replaces the old one anyway. Assigning null clears the
            // slot without touching the registry.
            set
            {
                if (currentModel != null)
                {
                    if (currentModel.GetRunningState() == BusinessModelBase.RunningState.RUNNING ||
                        currentModel.GetRunningState() == BusinessModelBase.RunningState.INITING)
                    {
                        Logger.Debug("[BusinessMgr] stop current model " + currentModel);
                        var ret = currentModel.Stop();
                        if (ret != 0)
                        {
                            Logger.Debug("[BusinessMgr] Stop Error ret = " + ret);
                        }
                    }
                }
                currentModel = value;
                if (value != null)
                {
                    // Matches on ToString text, so any other model type becomes current without
                    // changing the stored registry value.
                    if (value.ToString() == "RaldeTro.Model.SubtitlesModel")
                    {
                        SetRegistryCurrentModel("SubtitleModel");
                    }
                    else if (value.ToString() == "RaldeTro.Model.InputModel") 
                    {
                        SetRegistryCurrentModel("InputModel");
                    }
                    else if (value.ToString() == "RaldeTro.Model.TranscriptionModel")
                    {
                        SetRegistryCurrentModel("TranscriptionModel");
                    }
                }

            }
        }

        #endregion

        #region public function
        public static BusinessMgr GetInstance()
        {
            // Double-checked creation: the unlocked check returns an existing instance quickly,
            // and the repeated check under the lock keeps two first callers from each constructing
            // a manager.
            if (instance != null)
            {
                return instance;
            }
            lock (locker)
            {
                if (instance != null)
                {
                    return instance;
                }
                instance = new BusinessMgr();
                return instance;
            }
        }

        /// <summary>
        /// Live recognition for a mode window: the model becomes the current business, which stops
        /// any other one, and starts on the given capture source.
        /// </summary>
        public long StartModel(BusinessModelBase model, bool isTranslate, AudioCaptureSrcW captureSrc)
        {
            // Source and target language use the same combined code, and AUDIO_RT selects the
            // real-time model. The parameters are attached before the model becomes current and
            // before Start runs, and Start's result is returned unchanged.
            AudioRecParamsW recognizeParams = new AudioRecParamsW();
            recognizeParams.SetIsTranslate(isTranslate);
            recognizeParams.SetSrcLan(RECOGNIZE_LAN);
            recognizeParams.SetTargetLan(RECOGNIZE_LAN);
            recognizeParams.SetCaptureSrc(captureSrc);
            recognizeParams.SetAudioModel(AudioModelW.AUDIO_RT);
            model.RecognizeParams = recognizeParams;
            CurrentModel = model;
            return model.Start();
        }

        /// <summary>
        /// Stops and releases a mode window's model, which is then no longer the current business.
        /// </summary>
        public void CloseModel(BusinessModelBase model)
        {
            model.Stop();
            model.UnSubscribe();
            // Clears the slot only when this model holds it, so closing a model that is not
            // current leaves the current one running.
            if (currentModel == model)
            {
                CurrentModel = null;
            }
            model.Dispose();
        }

        /// <summary>
        /// Opens the key under HKEY_CURRENT_USER for writing, running CreateRootReg when it is
        /// missing. It then writes currentModel as a string under the SmartAudio subkey, creating
        /// that subkey on first use, and returns true on every path that does not throw.
        /// </summary>
        private bool SetRegistryCurrentModel(string currentModel)
        {
            RegistryKey hkcu = Registry.CurrentUser;
            RegistryKey key = hkcu.OpenSubKey(@"SOFTWARE\Galvorio\PCManager", true);
            if (key == null)
            {
                CreateRootReg reg = new CreateRootReg();
                reg.CreateRoot();
                key = hkcu.OpenSubKey(@"SOFTWARE\Galvorio\PCManager", true);
            }
            var subKey = key.OpenSubKey("SmartAudio", true);
            if (subKey == null)
            {
                var newSubKey = key.CreateSubKey("SmartAudio");
                newSubKey.SetValue("currentModel", currentModel, RegistryValueKind.String);
                newSubKey.Close();
            }
            else
            {
                subKey.SetValue("currentModel", currentModel, RegistryValueKind.String);
                subKey.Close();
            }
            key.Close();
            hkcu.Close();
            return true;
        }
        #endregion
    }
}
