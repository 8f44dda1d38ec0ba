/*
 * Declares SortClass, which holds no state and has only an empty constructor.
 */
namespace NormeDor.Chip
{
    public class SortClass
    {
       

        public SortClass() { }
    }
}
