// Stand-in for ParadoxNotion.Design: the game only imports the namespace, so it holds one empty attribute.
using System;

namespace ParadoxNotion.Design
{
    public sealed class DesignAttribute : Attribute { }
}
