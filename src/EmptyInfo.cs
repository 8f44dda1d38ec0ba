/*
 * Holds the settings for an empty-slot check: an image channel, a gray range, a minimum area, two
 * defect IDs and two image-saving switches. Every property carries System.ComponentModel
 * attributes, so a property-grid editor shows them all under one category with their display
 * names.
 */
using System.ComponentModel;

namespace NormeDor.Chip;

public class EmptyInfo
{
    [Category("参数信息")]
    [Description("检测通道")]
    [DisplayName("检测通道")]
    [Browsable(true)]
    public ImageSpace ImageSpace { get; set; }


    [Category("参数信息")]
    [Description("最小灰度")]
    [DisplayName("最小灰度")]
    [Browsable(true)]
    public double ThreDown { get; set; }


    [Category("参数信息")]
    [Description("最大灰度")]
    [DisplayName("最大灰度")]
    [Browsable(true)]
    public double ThreUp { get; set; }

    /// <summary>
    /// The description makes this a strict lower bound: only an area greater than this value counts
    /// as material present.
    /// </summary>
    [Category("参数信息")]
    [Description("最小面积，大于此值认为有料")]
    [DisplayName("最小面积")]
    [Browsable(true)]
    public double MinArea { get; set; }



    [Category("参数信息")]
    [Description("空位ID")]
    [DisplayName("空位ID")]
    [Browsable(true)]
    public int EmptyDefectID { get; set; }

    [Category("参数信息")]
    [Description("满足上述条件赋值此ID")]
    [DisplayName("掉晶涂黑ID")]
    [Browsable(true)]
    public int LostChipID { get; set; }


    [Category("参数信息")]
    [Description("保存小图")]
    [DisplayName("保存小图")]
    [Browsable(true)]
    public bool SaveSmallImage { get; set; }

    [Category("参数信息")]
    [Description("保存拼接图")]
    [DisplayName("保存拼接图")]
    [Browsable(true)]
    public bool SaveTileImage { get; set; }
}
