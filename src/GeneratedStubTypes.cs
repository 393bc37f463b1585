using UnityEngine;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Specifies the stub types that should be generated and used for shortened interface access.
    /// </summary>
    public class GeneratedStubTypes : GeneratedStubTypesBase
    { }

    /// <summary>
    /// Specifies the stub types that should be generated and used for shortened interface access.
    /// </summary>
    public class GeneratedStubTypesBase : ScriptableObject
    {
        /// <summary>
        /// Types returns the serialized array itself, so changing its entries changes the asset's
        /// data in memory.
        /// </summary>
        [Tooltip("Specifies the namespace of the stubs.")]
        [SerializeField] protected string m_Namespace;
        [Tooltip("Specifies the stub types that should be generated.")]
        [SerializeField] protected string[] m_Types;

        public string Namespace { get { return m_Namespace; } }
        public string[] Types { get { return m_Types; } }
    }
}
