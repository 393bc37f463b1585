namespace Opsive.Shared.Editor.UIElements
{
    using UnityEngine;

    /// <summary>
    /// Specifies options that are used by the unit elements.
    /// </summary>
    public class AdditionalUnitOptions : AdditionalUnitOptionsBase
    {
    }
}
