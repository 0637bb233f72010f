/*
 * Turns off every collider found on this object and its active children at start.
 */
using UnityEngine;

public class RoofSelect : MonoBehaviour
{
    void Start()
    {
        foreach (var col in GetComponentsInChildren<Collider>())
        {
            col.enabled = false;
        }
    }
}
