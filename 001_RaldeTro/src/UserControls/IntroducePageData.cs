/*
 * Holds the bindable state of one introduction step: four Visibility flags, a title, a description
 * and a guide image. Every setter stores the value and then calls DoNotify with the property's own
 * name, even when the value did not change. If a property is renamed, its name string must be
 * changed to match.
 */
using RaldeTro.Common;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RaldeTro.UserControls
{
    public class IntroducePageData : NotifyBase
    {
        /// <summary>
        /// All four visibility flags start Collapsed, so no optional part shows until a page sets
        /// them.
        /// </summary>
        private Visibility preButDisplay = Visibility.Collapsed;
        public Visibility PreButDisplay
        {
            get
            {
                return preButDisplay;
            }
            set
            {
                preButDisplay = value;
                DoNotify("PreButDisplay");
            }
        }

        private Visibility nextButDisplay = Visibility.Collapsed;
        public Visibility NextButDisplay
        {
            get
            {
                return nextButDisplay;
            }
            set
            {
                nextButDisplay = value;
                DoNotify("NextButDisplay");
            }
        }

        private Visibility desDisplay = Visibility.Collapsed;
        public Visibility DesDisplay
        {
            get
            {
                return desDisplay;
            }
            set
            {
                desDisplay = value;
                DoNotify("DesDisplay");
            }
        }

        private Visibility inputDisplay = Visibility.Collapsed;
        public Visibility InputDisplay
        {
            get
            {
                return inputDisplay;
            }
            set
            {
                inputDisplay = value;
                DoNotify("InputDisplay");
            }
        }

        /// <summary>
        /// The text properties start as empty strings; guideIcon starts null.
        /// </summary>
        private string title = "";
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                DoNotify("Title");
            }
        }

        private string description = "";
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                DoNotify("Description");
            }
        }

        /// <summary>
        /// Accepts any BitmapSource; IntroducePage1 assigns BitmapImage instances loaded from
        /// site-of-origin pack URIs.
        /// </summary>
        private BitmapSource guideIcon;
        public BitmapSource GuideIcon
        {
            get
            {
                return guideIcon;
            }
            set
            {
                guideIcon = value;
                DoNotify("GuideIcon");
            }
        }


    }
}
