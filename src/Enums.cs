/*
 * Declares option enums and callback delegate types shared across the namespace. The delegates
 * hand an ICmd, a ResultInfo, a BigResult or a SmallInfoMap to subscribers, some together with
 * integer indices and a title. The enums name fixed choices whose numeric values follow
 * declaration order unless set explicitly.
 */
namespace NormeDor.Chip;

// 命令执行完成返回事件
public delegate void CmdDoneHandler (ICmd cmd);

public enum ConditionType {
    满足任意一个,
    满足所有,
    关闭
}

public enum DefectContrast {
    暗瑕疵,
    亮瑕疵
}

public enum EdgeDir {
    水平,
    垂直
}

public enum EdgePolarity {
    白到黑,
    黑到白
}

public enum FunType {
    Mean,
    Median,
    Gray,
    Standard,
    Average
}

public enum GroupType {
    不作处理,
    作为去除区域,
    去除其他
}

public enum ImageSpace {
    原始,
    灰度,
    红,
    绿,
    蓝,
    色调H,
    饱和度S,
    明度V,
    RGB自定义
}

public enum ImgType {
    Original,
    Red,
    Green,
    Blue,
    H,
    S,
    V
}

// 检测完成主动反馈
public delegate void InspectDoneHandler (int nBigIndex, ResultInfo result);

/// <summary>
/// Numbering starts at 1, so Pos1 through Pos5 equal 1 to 5, and default(InspectPos) is 0, which
/// matches no member; a zero-based index i maps to (InspectPos)(i + 1).
/// </summary>
public enum InspectPos {
    Pos1 = 1,
    Pos2,
    Pos3,
    Pos4,
    Pos5
}

public enum InspectType {
    普通瑕疵,
    特殊瑕疵
}

/// <summary>
/// 无条件 is first, so a default value leaves the logic check disabled.
/// </summary>
public enum LogicType {
    无条件,
    暗,
    亮,
    相等
}

public enum MeaShapeType {
    圆直径,
    平行边距离,
    矩形长,
    矩形宽,
    直线角度,
    圆心距离
}

public enum MethodType {
    None,
    Match,
    Threshold
}

public enum NGPartten {
    jpg,
    bmp
}

// 取图处理完成回调
public delegate void PosImageProcDoneHandler (int bigIndex, int posIndex, string title, BigResult result);

// 读取共享内存信息回调
public delegate void ReadShmImgHandler (ICmd cmd);

public enum RegionSegType {
    固定区域,
    阈值动态分割,
    形变动态分割,
    匹配动态分割
}

public enum RegionType {
    无角度矩形,
    有角度矩形
}

public enum SaveNGMode {
    channel123,
    channelabc,
    titleBigindex123,
    titleBigindexabc,
    titleBigindexPosReverse
}

/// <summary>
/// Values run 0 to 6 in declaration order, so inserting a member before the end changes the integer
/// value of every later one.
/// </summary>
public enum SaveNGType {
    区分Title工位缺陷类别,
    区分Title,
    区分工位缺陷类别,
    区分工位,
    区分Title工位缺陷名称,
    区分Title工位缺陷拼音名称,
    区分Title光颜色
}

public enum SearchDir {
    从上到下或从左到右,
    从下到上或从右到左
}

public enum SelectType {
    第一个,
    最后一个
}

public delegate void SmallMapDoneHandler (SmallInfoMap smalls);

/// <summary>
/// Values are fixed explicitly from 0 to 13, so reordering the members leaves each integer code
/// unchanged, and None, being 0, is also the default value.
/// </summary>
public enum SolidWeldingDefectType {
    None = 0,
    NoChip = 1,
    ChipOffSet = 2,
    ChipRotate = 3,
    NoWeldWire = 4,
    WeldWireFallOver = 5,
    DoubleWeldWire = 6,
    NoDiaphragm = 7,
    DiaphramOffset = 8,
    DiaphramRotate = 9,
    WeldOffset = 10,
    WeldBallSize = 11,
    SideSizeRowOff = 12,
    SideSizeColOff = 13
}

public enum SortAngleType {
    匹配和排序,
    只匹配,
    只排序
}

// 排序完成回调
public delegate void SortDoneHandler (ResultInfo result);

public enum SortType {
    行,
    列
}

public enum ThresholdType {
    普通,
    循环,
    颜色RGB,
    颜色HSV,
    颜色Plus
}

public enum TrigMode {
    Continue,
    Inspect,
    Software
}
