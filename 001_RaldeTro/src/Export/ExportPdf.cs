/*
 * Exports PDF by running the Word exporter with its save-Word flag turned off, passing the
 * parameters and paths through unchanged and returning its result.
 */
using RaldeTro.Common;
using System.Collections.Generic;

namespace RaldeTro.Export
{
    internal class ExportPdf : IExport
    {
        public override ExportErr ExportFile(ExportParam param, List<string> inputFilePaths, string outFilePath)
        {
            ExportErr ret = ExportErr.ERR_OK;
            if (param.ExportType != ExportTypes.PDF)
            {
                ret = ExportErr.ERR_INVALID_PARAM;
                Logger.Error("[Export] in PDF mode, the export type must be PDF\r\n");
                return ret;
            }

            ExportWord exportWord = new ExportWord();
            // Set before ExportFile runs; param still carries PDF as its ExportType when it is
            // handed to ExportWord.
            exportWord.SetIsSaveWord(false);

            ret = exportWord.ExportFile(param, inputFilePaths, outFilePath);

            if (ret != ExportErr.ERR_OK)
            {
                Logger.Error("[Export] Export pdf file failed\r\n");
            }
            return ret;
        }
    }
}
