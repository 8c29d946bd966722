/*
 * Wraps one keyword string that raises a change notification through DoNotify each time it is set.
 */
using RaldeTro.Common;

namespace RaldeTro.Model.DataBinding
{

    internal class KeyWordMessage : NotifyBase
    {
        private string keyWord = "";
        public string KeyWord
        {
            get => keyWord;
            set
            {
                keyWord = value;
                DoNotify("KeyWord");
            }
        }
    }

}
