/*
 * Empty MonoBehaviour in the dr namespace, declaring no fields or methods.
 */
using UnityEngine;

namespace dr
{
    public class AutoPickable : MonoBehaviour
    {

    }
}
