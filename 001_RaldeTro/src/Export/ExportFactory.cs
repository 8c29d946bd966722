/*
 * Creates a new exporter for the requested ExportTypes value on every call, so no exporter state
 * is shared between exports. PDF, WORD, TXT, SRT and AUDIO each map to their own class. Any other
 * value is logged and yields null, which callers must check before calling ExportFile.
 */
using RaldeTro.Common;

namespace RaldeTro.Export
{
    internal class ExportFactory
    {
        public IExport ExportFile(ExportTypes type)
        {
            IExport ret = null;

            switch (type)
            {
                case ExportTypes.PDF:
                    {
                        ret = new ExportPdf();
                        break;
                    }
                case ExportTypes.WORD:
                    {
                        ret = new ExportWord();
                        break;
                    }
                case ExportTypes.TXT:
                    {
                        ret = new ExportTxt();
                        break;
                    }
                case ExportTypes.SRT:
                    {
                        ret = new ExportSrt();
                        break;
                    }
                case ExportTypes.AUDIO:
                    {
                        ret = new ExportAudio();
                        break;
                    }
                // Covers BUTT and any value outside the named cases; ret stays null.
                default:
                    {
                        Logger.Error("[Export] type() " + type +
                            "is not in support range [" + ExportTypes.WORD + ExportTypes.BUTT + ")");
                        break;
                    }
            }
            return ret;
        }

    }
}
