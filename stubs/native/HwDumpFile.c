/* Stand-in for HwDumpFile.dll (the product's crash-dump handler, which can't be had here).
 * Only records the registration in the trace (see trace.h). */
#include "trace.h"

void RegisterCrashHandler(int isShowDumpWnd, int ifRestart, int langType)
{
    trace("RegisterCrashHandler(%d,%d,%d)", isShowDumpWnd, ifRestart, langType);
}
