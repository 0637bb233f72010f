/*
 * Sizes a circle outline by scaling this object to the radius, keeping the line's texture repeat
 * and width in step with that scale.
 */
using UnityEngine;

public class SafeAreaLine : MonoBehaviour
{
    [SerializeField]
    public int segments = 36;

    public void SetRadius(float radius)
    {
        if (radius <= 0)
        {
            transform.localScale = Vector3.zero;
            return;
        }

        transform.localScale = Vector3.one * radius;
        
        // Radius 40 gives tiling 5 and width 0.02. The width is divided by radius to offset the
        // transform scale.
        float tiling = 0.125f * Mathf.Round(radius);
        float width = 0.8f / radius;
        
        LineRenderer lineRenderer = GetComponentInChildren<LineRenderer>();
        lineRenderer.sharedMaterial.SetTextureScale("_MainTex", new Vector2(tiling, 1f));
        lineRenderer.startWidth = lineRenderer.endWidth = width;
    }
}
