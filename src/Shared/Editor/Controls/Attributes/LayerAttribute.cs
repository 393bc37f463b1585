using System;

namespace Opsive.Shared.Editor.Controls.Attributes
{
    /// <summary>
    /// Shows an int field as a popup of the layer names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LayerAttribute : Attribute { }
}
