/*
 * Keeps two string arrays as a ScriptableObject asset, editable in the inspector, and exposes each
 * through a read-only property.
 */
namespace Opsive.Shared.Editor.UIElements
{
    using UnityEngine;

    /// <summary>
    /// Specifies options that are used by the unit elements.
    /// </summary>
    public class AdditionalUnitOptionsBase : ScriptableObject
    {
        [Tooltip("Specifies any additional available types.")]
        [SerializeField] protected string[] m_AvailableTypes;
        [Tooltip("Specifies any additional favorite types.")]
        [SerializeField] protected string[] m_FavoriteTypes;

        /// <summary>
        /// Returns the array itself, not a copy, so changing its elements changes the object's
        /// data.
        /// </summary>
        public string[] AvailableTypes { get { return m_AvailableTypes; } }
        public string[] FavoriteTypes { get { return m_FavoriteTypes; } }
    }
}
