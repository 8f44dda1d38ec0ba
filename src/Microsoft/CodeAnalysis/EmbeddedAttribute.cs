/*
 * Declares an empty, sealed internal attribute with no members beyond its constructor.
 */
using System;

namespace Microsoft.CodeAnalysis
{
        internal sealed class EmbeddedAttribute : Attribute
        {
            public EmbeddedAttribute() { }
        }


}
