// Stand-in for Sirenix Odin Inspector's attributes (Sirenix.OdinInspector): inspector drawing only, no effect at run time.
// The game imports the namespace and uses none of its attributes; a namespace is only there with a type in it.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }
}
