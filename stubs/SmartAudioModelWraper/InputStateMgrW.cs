// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// keyboard/mouse hook and text injection. No hook is installed, so no key or click is
// reported; text "typed" into the focused application is kept in one buffer for the process
// and written whole to the TypedTextFile record after every change.
using System;
using System.Text;

namespace SmartAudioModelWraper
{
    public class InputStateMgrW
    {
        private static readonly StringBuilder typed = new StringBuilder();

        public event Action<ushort> OnMouseClick
        {
            add { }
            remove { }
        }

        public event Action<ushort> OnKeyDown
        {
            add { }
            remove { }
        }

        private InputStateMgrW()
        {
        }

        public static InputStateMgrW Create()
        {
            return new InputStateMgrW();
        }

        public long Start()
        {
            return 0;
        }

        public long Stop()
        {
            return 0;
        }

        public void ToUserInput(string text)
        {
            ToUserInput(0, text);
        }

        /// <summary>
        /// Deletes backLength characters before the caret (the end of the text), then types
        /// diffText.
        /// </summary>
        public void ToUserInput(uint backLength, string diffText)
        {
            lock (typed)
            {
                int back = (int)Math.Min(backLength, (uint)typed.Length);
                typed.Remove(typed.Length - back, back).Append(diffText);
                Engine.WriteAll(Engine.PathOf("TypedTextFile", "typedtext.txt"), typed.ToString());
            }
        }
    }
}
