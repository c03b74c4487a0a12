// Stand-in for Alchemy: the inspector tab group attribute.
using System;

namespace Alchemy.Inspector
{
    public sealed class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string groupName) { }
    }
}
