/*
 * Checks how FeatureManager reads device features, ICC paths and titles. It covers the embedded
 * defaults, an unknown device type, the attribute and value rules of a devices.xml written into
 * the data folder, and titles picked from the language file by app type and culture.
 */
using System.Collections.Generic;
using System.IO;
using LCDUtil;
using LCDUtil.TitleManager;
using LCDUtil.Tools;
using Xunit;

namespace Tests
{
    [Collection("LCD")]
    public class LcdUtilTests : LcdTestBase
    {
        [Fact]
        public void EmbeddedConfigServesTheDefaultDevice()
        {
            List<EyeProtectInfo> eye = new List<EyeProtectInfo>();
            List<ColorFieldInfo> fields = new List<ColorFieldInfo>();
            NatureColorInfo nature = null;

            // Each getter fills its ref argument and returns whether the feature is configured.
            // Because && stops at the first false, the later lists are left untouched if an
            // earlier getter fails.
            Assert.True(FeatureManager.GetProtectInfo(ref eye) && FeatureManager.GetColorFileInfo(ref fields) && FeatureManager.GetNaturalColorInfo(ref nature));
            Assert.True(FeatureManager.IsSupportWhitePoint() && FeatureManager.IsSupportDpInOut() && FeatureManager.IsSupportEsd());
            Assert.Equal((1, true, 0.35), (eye[0].type, eye[0].isPriority, eye[0].protectValue));
            Assert.Equal(2, fields.Count);
            Assert.Equal((10, 0.5f), (nature.frameCount, nature.algParamList[0].lumaValue));
            Assert.Equal((1, ColorFieldMode.P3_MODE, ColorFieldMode.SRGB_MODE, true), (FeatureManager.GetColorFieldSetType(),
                         FeatureManager.GetDefaultMode(), FeatureManager.GetResetMode(), FeatureManager.GetIsPreventChangeDisplayer()));
            Assert.Equal(IccDir + "P3.icm", ColorFieldUtil.GetFullDestIccFileName(ColorFieldMode.P3_MODE));
            // DEFAULT_MODE has no ICC file, so its path is the bare ICC folder.
            Assert.Equal(IccDir, ColorFieldUtil.GetFullDestIccFileName(ColorFieldMode.DEFAULT_MODE));
        }

        [Fact]
        public void UnknownDeviceTypeSupportsNothing()
        {
            // A device type that is absent from the config turns off every feature and leaves the
            // field list empty.
            Setting("SETCOLOR_DEVICE_TYPE", "OTHER");
            List<ColorFieldInfo> fields = new List<ColorFieldInfo>();

            Assert.False(FeatureManager.GetColorFileInfo(ref fields) || FeatureManager.IsSupportEyeProtect() || FeatureManager.IsSupportWhitePoint());
        }

        /// <summary>Rules of the device config, read from the external file that overrides the embedded one.</summary>
        [Theory]
        [InlineData("<whitePoint support=\"True\"/><esd support=\" true \"/>", "eye=False white=False field=False:0 esd=True")]
        [InlineData("<whitePoint/><esd support=\"true\"/>", "eye=False white=False field=False:0 esd=False")]
        [InlineData("<protectEye><item type=\"x\" priority=\"false\">-1</item></protectEye>", "eye=True:0 white=False field=False:0 esd=False")]
        [InlineData("<colorField support=\"true\"><colorFieldMode mode=\"P3\">/p3.icm</colorFieldMode></colorField>", "eye=False white=False field=True:1 esd=False")]
        public void DeviceConfigRules(string features, string expected)
        {
            // The support attribute is read ignoring case and surrounding spaces, and a missing
            // attribute counts as false. An eye item with a non-numeric type and a value of -1
            // still loads and reads back as 0. One colorField mode gives one field entry.
            File.WriteAllText(DataDir + "devices.xml", "<deviceCollection><device type=\"STANDIN-LCD\">" + features + "</device></deviceCollection>");
            List<EyeProtectInfo> eye = new List<EyeProtectInfo>();
            List<ColorFieldInfo> fields = new List<ColorFieldInfo>();

            // eye[0] is read only when the getter reports support, so an empty list is never
            // indexed.
            string eyeText = FeatureManager.GetProtectInfo(ref eye) ? "True:" + eye[0].protectValue : "False";
            bool field = FeatureManager.GetColorFileInfo(ref fields);

            Assert.Equal(expected, $"eye={eyeText} white={FeatureManager.IsSupportWhitePoint()} field={field}:{fields.Count} esd={FeatureManager.IsSupportEsd()}");
        }

        [Fact]
        public void TitleComesFromLanguageFile()
        {
            // Each language element holds one title element per app type and is chosen by its
            // culture name.
            File.WriteAllText(@"C:\Program Files\Galvorio\HwLcdEnhancement\Language.xml",
                "<languages><language name=\"en-US\"><display>Display</display><modeswitch>Mode switch</modeswitch></language>"
                + "<language name=\"zh-CN\"><display>显示</display><modeswitch>模式切换</modeswitch></language></languages>");

            Assert.Equal("显示", TitleManager.GetTitleByType(APP_TYPE.APP_TYPE_DISPLAY_MANAGER, "zh-CN"));
            Assert.Equal("Mode switch", TitleManager.GetTitleByType(APP_TYPE.APP_TYPE_DP_IN_OUT, "en-US"));
            // An app type without a title element gives the empty string, not null.
            Assert.Equal("", TitleManager.GetTitleByType(APP_TYPE.APP_TYPE_UNKNOWN, "en-US"));
        }
    }
}
