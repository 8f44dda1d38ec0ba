/*
 * Declares a three-member enum whose values are Basler, Mvs and Viewer.
 */
namespace NormeDor.Chip;

public enum CamType {
    Basler,
    Mvs,
    Viewer
}
