/*
 * Sets the render queue of each material on this object's Renderer to queue, 3000 by default, when
 * the component wakes.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{
    [SerializeField]
    protected int queue = 3000;

    protected void Awake()
    {
        Material[] materials = GetComponent<Renderer>().materials;
        foreach (Material mat in materials)
            mat.renderQueue = queue;
    }
}
