/*
 * Empty MonoBehaviour, hidden from the Add Component menu, handed to the resource loader.
 */
using UnityEngine;

namespace IxteTra
{
    [AddComponentMenu("")]
    public class MidLayerComponent : MonoBehaviour
    {
        private void Start()
        {
        }
    }
} // namespace
