// Stand-in for HALCON's HObject (HALCON can't be had here): the common type of images, regions and contours.
namespace HalconDotNet
{
    public class HObject : HObjectBase
    {
    }
}
