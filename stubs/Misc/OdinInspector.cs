// Stand-in for Sirenix Odin Inspector's attributes (Sirenix.OdinInspector): inspector drawing only, no effect at run time.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute { public ShowIfAttribute(string condition, bool animate = true) { } public ShowIfAttribute(string condition, object optionalValue, bool animate = true) { } }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class HideIfAttribute : Attribute { public HideIfAttribute(string condition, bool animate = true) { } public HideIfAttribute(string condition, object optionalValue, bool animate = true) { } }
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute { public ButtonAttribute() { } public ButtonAttribute(string name) { } }
    [AttributeUsage(AttributeTargets.All)]
    public class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }
}
