/* Stand-in for SetColorDll.dll (the graphics and monitor device library, which can't be had here):
 * the functions the LCD programs' jobs call. Every call is recorded with its arguments in the trace
 * (see trace.h) and answers success (0), unless a setting says otherwise:
 *   SETCOLOR_MONITORS            physical monitor count (default 1)
 *   SETCOLOR_DEVICE_TYPE         device type, matched to device@type in devices.xml (default STANDIN-LCD)
 *   SETCOLOR_LCD_CHANGED=1       IsLcdChanged answers 0, "the display has changed" (default 1, unchanged)
 *   SETCOLOR_WHITEPOINT_INVALID=1  IsWhitePointAdjustValid answers 1, "not valid" */
#include <stdio.h>
#include "trace.h"

/* An integer setting from the environment, or the fallback when it is not set. */
static int setting(const char *name, int fallback)
{
    const char *value = getenv(name);
    return value ? atoi(value) : fallback;
}

int GetPhyMonitorCount(void)
{
    trace("GetPhyMonitorCount()");
    return setting("SETCOLOR_MONITORS", 1);
}

void GetDeviceType(char *deviceType)
{
    const char *type = getenv("SETCOLOR_DEVICE_TYPE");
    trace("GetDeviceType()");
    snprintf(deviceType, 1024, "%s", type ? type : "STANDIN-LCD");
}

void EnterColorObject(void) { trace("EnterColorObject()"); }
void ExitColorObject(void) { trace("ExitColorObject()"); }
void StopLogger(void) { trace("StopLogger()"); }
void InitAdlGamut(void) { trace("InitAdlGamut()"); }
void UninitAdlGamut(void) { trace("UninitAdlGamut()"); }

int SetTemperatureForNvidia(float r, float g, float b, unsigned eyeProtectValue, double blueProtect)
{
    trace("SetTemperatureForNvidia(%g,%g,%g,%u,%g)", r, g, b, eyeProtectValue, blueProtect);
    return 0;
}

int SetTemperatureForAMD(float r, float g, float b, unsigned colorBlue, double protectValue)
{
    trace("SetTemperatureForAMD(%g,%g,%g,%u,%g)", r, g, b, colorBlue, protectValue);
    return 0;
}

int SetTemperature(unsigned colorTemp, unsigned colorBlue)
{
    trace("SetTemperature(%u,%u)", colorTemp, colorBlue);
    return 0;
}

int SetColorAdjust(unsigned colorTemp, unsigned colorBlue)
{
    trace("SetColorAdjust(%u,%u)", colorTemp, colorBlue);
    return 0;
}

int InitWhitePointInfo(void) { trace("InitWhitePointInfo()"); return 0; }
int SetWhitePointForAmd(void) { trace("SetWhitePointForAmd()"); return 0; }
int ResetWhitePointForAmd(void) { trace("ResetWhitePointForAmd()"); return 0; }
int SetWhitePointForIntel(void) { trace("SetWhitePointForIntel()"); return 0; }
int ResetWhitePointForIntel(void) { trace("ResetWhitePointForIntel()"); return 0; }

int IsWhitePointAdjustValid(void)
{
    trace("IsWhitePointAdjustValid()");
    return setting("SETCOLOR_WHITEPOINT_INVALID", 0) ? 1 : 0;
}

int SetColorFieldMode(int mode, const char *iccFilePath, const char *iccCheckFilePath)
{
    trace("SetColorFieldMode(%d,%s,%s)", mode, iccFilePath, iccCheckFilePath);
    return 0;
}

int ReadBiosLutData3D(int mode)
{
    trace("ReadBiosLutData3D(%d)", mode);
    return 0;
}

int IsLcdChanged(int mode, int setType)
{
    trace("IsLcdChanged(%d,%d)", mode, setType);
    return setting("SETCOLOR_LCD_CHANGED", 0) ? 0 : 1;
}

/* NatureColorUtils (LCDUtil's library surface, called as README's example shows). */
void SetNatureColorAll(int frameCount, int frameTime, int isNewMethod, float dimmingThreshold, float ctLowLuma, float luminanceThresh)
{
    trace("SetNatureColorAll(%d,%d,%d,%g,%g,%g)", frameCount, frameTime, isNewMethod, dimmingThreshold, ctLowLuma, luminanceThresh);
}
