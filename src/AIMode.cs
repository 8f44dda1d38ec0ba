/*
 * Declares a two-member enum whose values are 图像分类 and 目标检测.
 */
namespace NormeDor.Chip;

public enum AIMode {
    图像分类,
    目标检测
}
