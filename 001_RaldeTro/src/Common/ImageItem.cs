/*
 * Bindable item pairing a display name, an arbitrary value and an optional image; each setter
 * stores its value and passes the property name to DoNotify.
 */
using System.Windows.Media;

namespace RaldeTro.Common
{
    public class ImageItem : NotifyBase
    {
        private string itemName = "";
        private object itemValue;
        private ImageSource itemImage;

        public ImageItem(string name, object value)
        {
            itemName = name;
            itemValue = value;
        }

        /// <summary>
        /// Chains to the two-argument constructor. The fields are set directly, so no notification
        /// fires during construction, and the first constructor leaves ItemImage null.
        /// </summary>
        public ImageItem(string name, object value, ImageSource img)
            : this(name, value)
        {
            itemImage = img;
        }
        public string ItemName
        {
            get
            {
                return itemName;
            }
            set
            {
                // DoNotify is called on every assignment, even when the new value equals the old
                // one.
                itemName = value;
                DoNotify("ItemName");
            }
        }
        public object ItemValue
        {
            get
            {
                return itemValue;
            }
            set
            {
                itemValue = value;
                DoNotify("ItemValue");
            }
        }
        public ImageSource ItemImage
        {
            get
            {
                return itemImage;
            }
            set
            {
                itemImage = value;
                DoNotify("ItemImage");
            }
        }
    }
}
