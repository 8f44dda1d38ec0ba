// Stand-in for HALCON's HClassMlp (HALCON can't be had here): an MLP classifier handle, stored and passed on.
namespace HalconDotNet
{
    public class HClassMlp
    {
    }
}
