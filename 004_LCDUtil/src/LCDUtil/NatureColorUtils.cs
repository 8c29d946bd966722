/*
 * Declares entry points into the native color library for the natural-color feature, each called
 * with the C calling convention. This class only marshals the arguments and adds no logic of its
 * own.
 */
using System.Runtime.InteropServices;

namespace LCDUtil
{
    public class NatureColorUtils
    {
        /// <summary>
        /// The three float inputs are passed by value. The native side writes its results back
        /// through the three ref doubles and returns an int.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MergeCircleCtAndSensorCt(float circleR, float circleG, float circleB, ref double r, ref double g, ref double b);

        /// <summary>
        /// frameCount, frameTime, dimmingThreshold and luminanceThresh line up with the algoInfo
        /// attributes that FeatureManager parses. isNewMethod is passed as an int.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNatureColorAll(int frameCount, int frameTime, int isNewMethod, float dimmingThreshold, float ctLowLuma, float luminanceThresh);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearMappingInfo();
        /// <summary>
        /// Each call passes one float key and three double values by value.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddCctMappingInfo(float cct, double rVal, double gVal, double bVal);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNatureColorStatus(int status);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StartMonitorNatureColor();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UninstallNatureColorObject();

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitMonitorId();
        /// <summary>
        /// The native return value is passed through to the caller as an int.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetDefaultNatureColor();

    }
}
