// Stand-in for HALCON's HNCCModel (HALCON can't be had here): a type only, since no built code calls a member.
namespace HalconDotNet
{
    public class HNCCModel
    {
    }
}
