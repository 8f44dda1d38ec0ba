// Stand-in for HALCON's HOCRMlp (HALCON can't be had here): an OCR classifier handle, stored and passed on.
namespace HalconDotNet
{
    public class HOCRMlp
    {
    }
}
