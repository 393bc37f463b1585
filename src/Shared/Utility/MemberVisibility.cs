namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Specifies which fields are drawn.
    /// </summary>
    public enum MemberVisibility
    {
        Public, // Public fields and fields marked with SerializeField.
        All     // Every field.
    }
}
