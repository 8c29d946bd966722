/*
 * Lists the image button layouts: four images horizontally or vertically, content opacity, or
 * custom.
 */
using System.ComponentModel;

namespace RaldeTro.Controls
{
    public enum MyImageButtonMode
    {
        [Description("横向4图方式")]
        HorizonFour = 0,
        [Description("纵向4图方式")]
        VerticalFour,
        [Description("内容模式")]
        ContentOpacity,
        [Description("自定义模式")]
        Manner,
    }
}
