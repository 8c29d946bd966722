namespace RaldeTro.Common
{
    public static class WindowCreateFactory
    {
        /// <summary>
        /// name is a mode name as BusinessMgr records it; any other name gives null.
        /// </summary>
        public static WindowBase CreateWindow(string name)
        {
            switch (name)
            {
                case "InputModel":
                    return new InputWindow();
                case "SubtitleModel":
                    return new SubTitlesWindow();
                case "TranscriptionModel":
                    return new TranscriptionWindow();
                default:
                    Logger.Error("[WindowCreateFactory]unknown window: " + name);
                    return null;
            }
        }
    }
}
