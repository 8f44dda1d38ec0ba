/*
 * Holds the settings for one measurement region in chip inspection and lets them be shown in a
 * property grid and saved as JSON. The settings cover the measurement type, image channels,
 * pixel-to-size conversion, pass ranges, and edge or grey-level parameters for each type.
 * MeasureInfoConverter writes a one-line summary for the collapsed grid row and can build an
 * object from that text. Only six settings survive that round trip; the rest come back at their
 * defaults. SetAvgShow changes which parameter rows the grid lists by writing into Browsable
 * attributes through reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;
namespace NormeDor.Chip
{
    /// <summary>
    /// JsonObject leaves Newtonsoft.Json's default opt-out member handling in place, so every
    /// public property here is written and read, including ones hidden from the grid. TypeConverter
    /// binds the grid display to MeasureInfoConverter below.
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    [TypeConverter(typeof(MeasureInfoConverter))]
    public class MeasureInfo
    {
        /// <summary>
        /// ReadOnly(true) blocks editing only in the grid; code and JSON can still set it. With no
        /// initializer, a new instance holds null.
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型"),
        DisplayName("缺陷名称"), Browsable(true), ReadOnly(true)]

        public string defectClass
        {
            get; set;
        }

        /// <summary>
        /// Backing field for MeaType, which gives new instances the type 圆直径; the MeaType accessors
        /// touch nothing else.
        /// </summary>
        private MeaShapeType _MeaType= MeaShapeType.圆直径;

        /// <summary>
        /// With no initializer, a new instance holds 0.
        /// </summary>
        [Category("基本信息")]
        [Description("1基本信息:代表按此算法检出时的缺陷类型"),
       DisplayName("缺陷类型ID"), Browsable(true), ReadOnly(false)]
         public int defectID
        {
            get; set;
        }
         

        [Category("1基本信息"), Description("1基本信息:测量类型，0-圆形直径，1-平行边距离"),
        DisplayName("测量类型"), Browsable(true)]
        public MeaShapeType MeaType
        {
            get { return _MeaType; }
            set { _MeaType = value; }
        }


        //仅当显示平均灰度时才显示的属性
        public void SetAvgShow(bool bShow)
        {
            // Changing the attribute's private field (<Browsable>k__BackingField) alters what the
            // grid shows, so the grid has to refresh its properties before the change becomes
            // visible.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);
            // Gets the Browsable attribute the grid sees for ThreDown. The collection's indexer
            // yields null for an unknown name, so renaming any property listed in this method
            // makes it throw here.
            Attribute attr = properties["ThreDown"].Attributes[typeof(BrowsableAttribute)];
            // BrowsableAttribute.Browsable has no setter, so its value is reached through the
            // private instance field behind it, found by name. If GetField finds no such field it
            // returns null and the next line throws.
            FieldInfo field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, bShow);

            // The collection is fetched again for each property. ThreDown and ThreUp both take
            // bShow as given, so SetAvgShow(true) lists the grey-level pair.
            properties = TypeDescriptor.GetProperties(this);
            attr = properties["ThreUp"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, bShow);

            //取反
            properties = TypeDescriptor.GetProperties(this);
            // From here each row takes the opposite value. With bShow true, EdgeDir, EdgePola1,
            // SeleType1, EdgePola2, SeleType2 and EdgeThre leave the grid, and with false they
            // return. SearchDir1, SearchDir2, ImageSpace1, ImageSpace2 and RoiWidth are not
            // touched and keep their current visibility.
            attr = properties["EdgeDir"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, !bShow);

            properties = TypeDescriptor.GetProperties(this);
            attr = properties["EdgePola1"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, !bShow);

            properties = TypeDescriptor.GetProperties(this);
            attr = properties["SeleType1"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, !bShow);

            properties = TypeDescriptor.GetProperties(this);
            attr = properties["EdgePola2"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, !bShow);

            properties = TypeDescriptor.GetProperties(this);
            attr = properties["SeleType2"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, !bShow);

            properties = TypeDescriptor.GetProperties(this);
            attr = properties["EdgeThre"].Attributes[typeof(BrowsableAttribute)];
            field = typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, !bShow);
        }

        //设置特性属性
        private void SetPropertyAttribute(object obj, string propertyName, Type attrType, string attrField, object value)
        {
            // Does the same reflection step as SetAvgShow in general form. It reads the attrType
            // attribute of obj's named property and writes value into that attribute's non-public
            // instance field attrField. For example, passing "ThreUp", typeof(BrowsableAttribute),
            // "<Browsable>k__BackingField" and false hides ThreUp just as SetAvgShow(false) does.
            // A wrong property or field name leaves a null and throws.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(obj);
            Attribute attr = properties[propertyName].Attributes[attrType];
            FieldInfo field = attrType.GetField(attrField, BindingFlags.NonPublic | BindingFlags.Instance);
            field.SetValue(attr, value);
        }
        /// <summary>
        /// Defaults to 其他. It is the first value in the converter's summary text. ConvertFrom cuts
        /// it at the first colon and first comma, so a position containing either character shifts
        /// every later field.
        /// </summary>
        [Category("1基本信息")]
        [Description("1基本信息:代表此区域的测量位置点，显示列表名称"),
        DisplayName("测量位置")]
        [Browsable(true)]
        public string MeaPosition { get; set; } = "其他";

        /// <summary>
        /// New regions start switched off.
        /// </summary>
        [Category("1基本信息")]
        [Description("1基本信息:是否开启当前区域测量"),
        DisplayName("启用")]
        [Browsable(true)]
        public bool Enabled { get; set; } = false;

        /// <summary>
        /// Starts at None.
        /// </summary>
        [Category("1基本信息")]
        [Description("固焊项目检测数值输出类别"),
        DisplayName("检测数值输出类别")]
        [Browsable(true)]
        public SolidWeldingDefectType SolidType { get; set; } = SolidWeldingDefectType.None;

        /// <summary>
        /// Both imgchannel and modelChannel start at 1 but are set separately, so the shot used for
        /// locating can differ from the one measured.
        /// </summary>
        [Category("参数信息"),
         Description("1基本信息:检测通道1~3,指相机第n次拍到的照片"),
         DisplayName("检测通道")]

        public int imgchannel { get; set; } = 1;

        [Category("1基本信息"),
         Description("1基本信息:如果是彩色图片，则区分颜色空间"),
         DisplayName("图片空间")]

        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        [Category("参数信息"),
         Description("1基本信息:定位通道1~3,指相机第n次拍到的照片"),
         DisplayName("定位通道")]

        public int modelChannel { get; set; } = 1;

        [Category("1基本信息")]
        [Description("在同一个区域内测量两条边"),
        DisplayName("单区域查找边界")]
        [Browsable(true)]
        public bool SingleRegion { get; set; } = false;


        [Category("1基本信息")]
        [Description("如果画了多个区域，是否要分开测量(与\"单区域测量\"对应,需同时设置)"),
        DisplayName("分区域测量")]
        [Browsable(true)]
        public bool connInspect { get; set; }=false;


        /// <summary>
        /// With the defaults k = 1.0 and b = 0.0, a measured 12.5 becomes 1.0 × 12.5 + 0.0 = 12.5.
        /// The value stays unchanged until these two are calibrated.
        /// </summary>
        [Category("1基本信息")]
        [Description("1基本信息:公式 y = k * x + b中的k"),
        DisplayName("转换比例")]
        [Browsable(true)]
        public double SizeKValue { get; set; }=1.0;

        [Category("1基本信息")]
        [Description("1基本信息:公式 y = k * x + b中的b"),
        DisplayName("转换补偿")]
        [Browsable(true)]
        public double SizeBValue { get; set; } = 0.0;

        /// <summary>
        /// The defaults give a pass band from 5.0 to 50.0. The Max and Min bands below start with
        /// the same numbers and are tied to their own enable flags, which start off.
        /// </summary>
        [Category("1基本信息")]
        [Description("1基本信息:合格的尺寸范围下限"),
        DisplayName("真值下限")]
        [Browsable(true)]
        public double RealSizeDown { get; set; } = 5.0;

        [Category("1基本信息")]
        [Description("1基本信息:合格的尺寸范围上限"),
        DisplayName("真值上限")]
        [Browsable(true)]
        public double RealSizeUp { get; set; } = 50.0;

        /// <summary>
        /// Off by default, so RealSizeDownMax and RealSizeUpMax are shown but start inactive.
        /// </summary>
        [Category("1基本信息")]
        [Description("开启此项则判断最大值是否在设定范围内"),
        DisplayName("最大值启用")]
        [Browsable(true)]
        public bool EnableMaxCheck { get; set; } = false;

        [Category("1基本信息")]
        [Description("1基本信息:合格的尺寸范围下限"),
        DisplayName("最大值下限")]
        [Browsable(true)]
        public double RealSizeDownMax { get; set; } = 5.0;

        [Category("1基本信息")]
        [Description("1基本信息:合格的尺寸范围上限"),
        DisplayName("最大值上限")]
        [Browsable(true)]
        public double RealSizeUpMax { get; set; } = 50.0;


        /// <summary>
        /// Off by default, like EnableMaxCheck, so the Min band starts inactive.
        /// </summary>
        [Category("1基本信息")]
        [Description("开启此项则判断最小值是否在设定范围内"),
        DisplayName("最小值启用")]
        [Browsable(true)]
        public bool EnableMinCheck { get; set; } = false;

        [Category("1基本信息")]
        [Description("1基本信息:合格的尺寸范围下限"),
        DisplayName("最小值下限")]
        [Browsable(true)]
        public double RealSizeDownMin { get; set; } = 5.0;

        [Category("1基本信息")]
        [Description("1基本信息:合格的尺寸范围上限"),
        DisplayName("最小值上限")]
        [Browsable(true)]
        public double RealSizeUpMin { get; set; } = 50.0;

        /// <summary>
        /// Defaults to "red", one of the allowed names.
        /// </summary>
        [Category("1基本信息")]
        [Description("1基本信息:只能是固定的英文,\"red\",\"blue\",\"green\",\"cyan\",\"magenta\",\"yellow\",\"orange\""),
        DisplayName("显示颜色")]
        [Browsable(true)]
        public string ShowColor { get; set; } = "red";

        /// <summary>
        /// The default grey band runs from 100 to 200. This row and ThreUp are the ones
        /// SetAvgShow(true) brings into view.
        /// </summary>
        [Category("2圆直径")]
        [Description("2圆直径:测量圆基本区域灰度下限"),
        DisplayName("灰度下限")]
        [Browsable(true)]
        public double ThreDown { get; set; } = 100;


        [Category("2圆直径")]
        [Description("2圆直径:测量圆基本区域灰度上限"),
        DisplayName("灰度上限")]
        [Browsable(true)]
        public double ThreUp { get; set; } = 200;

        [Category("3平行边")]
        [Description("3平行边:要查找的边界图片空间"),
        DisplayName("平行边空间1")]
        [Browsable(true)]
        public ImageSpace ImageSpace1 { get; set; } = ImageSpace.原始;

        [Category("3平行边")]
        [Description("3平行边:要查找的边界图片空间"),
        DisplayName("平行边空间2")]
        [Browsable(true)]
        public ImageSpace ImageSpace2 { get; set; } = ImageSpace.原始;

        [Category("3平行边")]
        [Description("3平行边:要查找的边界方向"),
        DisplayName("平行边方向")]
        [Browsable(true)]
        public EdgeDir EdgeDir { get; set; } = EdgeDir.水平;

        /// <summary>
        /// Edge 1 defaults to 白到黑 and edge 2 to 黑到白, so the two default searches look for opposite
        /// transitions. Both scan in the same default direction.
        /// </summary>
        [Category("3平行边")]
        [Description("3平行边:测量平行边方向"),
        DisplayName("平边极性方向1")]
        [Browsable(true)]
        public EdgePolarity EdgePola1 { get; set; } = EdgePolarity.白到黑;

        [Category("3平行边")]
        [Description("3平行边:查找边界位置"),
        DisplayName("位置1")]
        [Browsable(true)]
        public SelectType SeleType1 { get; set; } = SelectType.第一个;

        [Category("3平行边")]
        [Description("3平行边:查找边界方向"),
        DisplayName("扫描方向1")]
        [Browsable(true)]
        public SearchDir SearchDir1 { get; set; } = SearchDir.从上到下或从左到右;

        [Category("3平行边")]
        [Description("3平行边:测量平行边方向"),
        DisplayName("平边极性方向2")]
        [Browsable(true)]
        public EdgePolarity EdgePola2 { get; set; } = EdgePolarity.黑到白;

        [Category("3平行边")]
        [Description("3平行边:查找边界位置"),
        DisplayName("位置2")]
        [Browsable(true)]
        public SelectType SeleType2 { get; set; } = SelectType.第一个;

        [Category("3平行边")]
        [Description("3平行边:查找边界方向"),
        DisplayName("扫描方向2")]
        [Browsable(true)]
        public SearchDir SearchDir2 { get; set; } = SearchDir.从上到下或从左到右;

        [Category("3平行边")]
        [Description("3平行边:查找边界灰度差"),
        DisplayName("灰度差")]
        [Browsable(true)]
        public double EdgeThre { get; set; } = 30;

        [Category("3平行边")]
        [Description("3平行边:查找边界的测量框半宽"),
        DisplayName("ROI宽度")]
        [Browsable(true)]
        public double RoiWidth { get; set; } = 10;

        /// <summary>
        /// The default area band runs from 50 to 2000000.
        /// </summary>
        [Category("4矩形长宽")]
        [Description("4矩形长宽:测量矩形长宽面积下限"),
        DisplayName("面积下限")]
        [Browsable(true)]
        public double AreaDown { get; set; } = 50;

        [Category("4矩形长宽")]
        [Description("4矩形长宽:测量矩形长宽面积上限"),
        DisplayName("面积上限")]
        [Browsable(true)]
        public double AreaUp { get; set; } = 2000000;

        /// <summary>
        /// The first line defaults to 水平 and the second to 垂直, each with a width of 10.
        /// </summary>
        [Category("5直线角度")]
        [Description("5直线角度:测量直线角度第一条的方向"),
        DisplayName("直线方向1")]
        [Browsable(true)]
        public EdgeDir EdgeDir1 { get; set; } = EdgeDir.水平;

        [Category("5直线角度")]
        [Description("5直线角度:测量直线角度第一条的单次宽度"),
        DisplayName("直线宽度1")]
        [Browsable(true)]
        public double EdgeWidth1 { get; set; } = 10;


        [Category("5直线角度")]
        [Description("5直线角度:测量直线角度第二条的方向"),
        DisplayName("直线方向2")]
        [Browsable(true)]
        public EdgeDir EdgeDir2 { get; set; } = EdgeDir.垂直;

        [Category("5直线角度")]
        [Description("5直线角度:测量直线角度第二条的单次宽度"),
        DisplayName("直线宽度2")]
        [Browsable(true)]
        public double EdgeWidth2 { get; set; } = 10;

        /// <summary>
        /// Browsable(false) keeps it out of the grid, but it is still a public property and so is
        /// part of the JSON. Starts false.
        /// </summary>
        [Category("1基本信息")]
        [Description(""),
        DisplayName("是否有文件")]
        [Browsable(false)]
        public bool HasFile { get; set; } = false;
    }


    /// <summary>
    /// ExpandableObjectConverter lets the grid unfold a MeasureInfo into its own rows. The
    /// overrides add the collapsed summary text and parsing of that text.
    /// </summary>
    public class MeasureInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Reports true when the target is MeasureInfo, and otherwise whatever the base accepts.
        /// The string form itself is produced in ConvertTo.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {

            if (destinationType == typeof(MeasureInfo))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Writes only six settings, always in the order MeaPosition, Enabled, MeaType,
            // SizeKValue, SizeBValue, RealSizeDown. Each is written as label, colon and value,
            // with commas between and none after the last. The defaults give
            // 测量位置:其他,启用:False,测量类型:圆直径,转换比例:1,转换补偿:0,真值下限:5. ConvertFrom depends on this exact
            // order.
            if (destinationType == typeof(string) && value is MeasureInfo)
            {
                MeasureInfo info = (MeasureInfo)value;
                string str = "";
                str =str+ "测量位置:" + info.MeaPosition + ",";
                str =str+ "启用:" + info.Enabled.ToString() + ",";
                str =str+ "测量类型:" + info.MeaType.ToString() + ",";

                // Numbers are formatted with the current culture. A culture that writes decimal
                // commas adds commas that ConvertFrom will also split on.
                str =str+ "转换比例:" + info.SizeKValue.ToString() + ",";
                str = str + "转换补偿:" + info.SizeBValue.ToString() + ",";

                str = str + "真值下限:" + info.RealSizeDown.ToString();

                return str;

            }
            // Other targets, or values that are not a MeasureInfo, go to the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string str = (string)value;
                // pos and poss move through the text together. Each round finds the next colon
                // after the last comma, then the next comma, and takes the text between them. On
                // the default summary, the first round gives pos 4 and poss 7, so Substring(5, 2)
                // yields 其他.
                int pos = str.IndexOf(':');
                int poss = str.IndexOf(",");
                // Only the first colon and comma are checked. If later separators are missing,
                // Substring or the Parse calls below can throw instead of reaching the base
                // converter.
                if (pos != -1 && poss != -1)
                {
                    string MeaPosition = str.Substring(pos + 1, poss - pos - 1);
                    pos = str.IndexOf(':', poss + 1);
                    poss = str.IndexOf(',', poss + 1);
                    string Enabled = str.Substring(pos + 1, poss - pos - 1);

                    pos = str.IndexOf(':', poss + 1);
                    poss = str.IndexOf(',', poss + 1);
                    string MeaType = str.Substring(pos + 1, poss - pos - 1);
                    pos = str.IndexOf(':', poss + 1);
                    poss = str.IndexOf(',', poss + 1);
                    string SizeKValue= str.Substring(pos + 1, poss - pos - 1);
                    pos = str.IndexOf(':', poss + 1);
                    poss = str.IndexOf(',', poss + 1);
                    string SizeBValue= str.Substring(pos + 1, poss - pos - 1);
                    pos = str.IndexOf(':', poss + 1);
                    // The last field has no trailing comma: it runs to the end of the text.
                    string RealSizeDown= str.Substring(pos + 1);


                    // Builds a new object. bool.Parse accepts True or False in any case,
                    // Enum.Parse needs the member name as ConvertTo wrote it, and double.Parse
                    // uses the current culture. Every setting not in the summary, such as
                    // RealSizeUp or the edge parameters, takes its initializer value.
                    MeasureInfo infoObj = new MeasureInfo { MeaPosition = MeaPosition, Enabled = bool.Parse(Enabled), MeaType = (MeaShapeType)Enum.Parse(typeof(MeaShapeType), MeaType),
                        SizeKValue = double.Parse(SizeKValue), SizeBValue = double.Parse(SizeBValue), RealSizeDown = double.Parse(RealSizeDown) };
                    return infoObj;

                }
            }
            // Non-string values, and text without both a colon and a comma, go to the base
            // converter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
