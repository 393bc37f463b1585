/*
 * Holds a minimum and a maximum float that Unity serializes through the two private SerializeField
 * fields, with properties and a constructor that set them directly.
 */
using System;
using UnityEngine;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// A minimum and a maximum float value.
    /// </summary>
    [Serializable]
    public struct MinMaxFloat
    {
        [Tooltip("The minimum value.")]
        [SerializeField] private float m_MinValue;
        [Tooltip("The maximum value.")]
        [SerializeField] private float m_MaxValue;

        public float MinValue { get { return m_MinValue; } set { m_MinValue = value; } }
        public float MaxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }

        /// <summary>
        /// The values are stored as given; nothing here orders them or clamps them to a range.
        /// </summary>
        public MinMaxFloat(float minValue, float maxValue)
        {
            m_MinValue = minValue;
            m_MaxValue = maxValue;
        }
    }
}
