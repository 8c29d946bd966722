/* Stand-in for SetDisplayConfig of user32.dll (the Windows display topology call).
 * Records the call in the trace (see trace.h) and answers success (0). */
#include <stdint.h>
#include "trace.h"

int32_t SetDisplayConfig(uint32_t numPaths, void *paths, uint32_t numModes, void *modes, uint32_t flags)
{
    trace("SetDisplayConfig(%u,%p,%u,%p,0x%x)", numPaths, paths, numModes, modes, flags);
    return 0;
}
