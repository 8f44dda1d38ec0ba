// Stand-in for HALCON's HObjectBase (HALCON can't be had here): the root of the iconic objects.
using System;

namespace HalconDotNet
{
    public class HObjectBase : IDisposable
    {
        /// <summary>Frees the object's data; the object stays usable and is refilled by Gen*/Read*.</summary>
        public virtual void Dispose()
        {
        }
    }
}
