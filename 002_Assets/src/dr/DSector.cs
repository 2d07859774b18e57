/*
 * Empty serializable component that serves as the base type for sector prefabs.
 */
using System;
using UnityEngine;

namespace dr
{
    [Serializable]
    public class DSector : MonoBehaviour
    {
    }
}
