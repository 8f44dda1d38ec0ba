using System.Collections.Generic;
using System.ComponentModel;

namespace NormeDor.Chip
{
    /// <summary>
    /// One product recipe: its positions and its defect classes. It is loaded from the products
    /// file, and its models, regions and contours lie in the folder named by id.
    /// </summary>
    public class ProductInfo
    {
        [Category("1基本信息")]
        [Description("产品ID,也是配方文件夹名")]
        [DisplayName("产品ID")]
        [Browsable(true)]
        public int id { get; set; }
        [Category("定位信息")]
        [Description("切割波浪检测按通道分别定位")]
        [DisplayName("多通道定位")]
        [Browsable(true)]
        public bool mul_model_channel { get; set; }
        [Category("1基本信息")]
        [Description("各工位的设置")]
        [DisplayName("工位")]
        [Browsable(true)]
        public List<PositionInfo> Positions { get; set; } = new List<PositionInfo>();
        [Category("1基本信息")]
        [Description("缺陷类别")]
        [DisplayName("缺陷类别")]
        [Browsable(true)]
        public List<DefectClass> DefectClasses { get; set; } = new List<DefectClass>();

        /// <summary>
        /// The position whose id is pos, or null when the product has none.
        /// </summary>
        public PositionInfo GetPos(int pos)
        {
            return Positions.Find(p => p.id == pos);
        }

        /// <summary>
        /// The defect class with this ID, or null when the product has none.
        /// </summary>
        public DefectClass GetDefectByID(int defectID)
        {
            return DefectClasses.Find(d => d.id == defectID);
        }

        /// <summary>
        /// The ID of the first class marked OK, or 0 when no class is.
        /// </summary>
        public int OKClassID()
        {
            DefectClass ok = DefectClasses.Find(d => d.isOK);
            return ok == null ? 0 : ok.id;
        }

        /// <summary>
        /// The name of the class with this ID, or the ID itself when the product has no such class.
        /// </summary>
        public string GetNGClassName(int defectID)
        {
            DefectClass defectClass = GetDefectByID(defectID);
            return defectClass == null ? defectID.ToString() : defectClass.name;
        }
    }
}
