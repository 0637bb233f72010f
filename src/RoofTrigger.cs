/*
 * Hides a set of roof panels while the local player is inside this trigger and shows them again
 * when the player leaves. RegisterRoofPanels finds those panels by overlapping each child box
 * collider with the Roof layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoofTrigger : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        // Only colliders belonging to the local player are counted. With several of its colliders
        // inside, Hide runs when the first enters and Show waits until the last one leaves.
        contactPlayer = other.gameObject.GetComponentInParent<NetworkedPlayer>();
        if (contactPlayer != null && contactPlayer == NetworkedPlayer.myPlayer)
        {
            ++contacts;
        }

        if (contacts == 1)
        {
            Hide();
        }
    }

    void OnTriggerExit(Collider other)
    {
        contactPlayer = other.gameObject.GetComponentInParent<NetworkedPlayer>();
        if (contactPlayer != null && contactPlayer == NetworkedPlayer.myPlayer)
        {
            --contacts;
        }

        if (contacts <= 0)
        {
            // Resetting to zero keeps exits without matching entries from driving the count
            // negative.
            contacts = 0;
            Show();
        }
    }

    void Show()
    {
        for (int i = 0; i < roofPanels.Length; ++i)
        {
            roofPanels[i].gameObject.SetActive(true);
        }
    }

    void Hide()
    {
        for (int i = 0; i < roofPanels.Length; ++i)
        {
            roofPanels[i].gameObject.SetActive(false);
        }
    }

    public void RegisterRoofPanels()
    {
        Debug.LogFormat("Registering roof panels");
        List<GameObject> roofs = new List<GameObject>();
        foreach (BoxCollider boxCollider in GetComponentsInChildren<BoxCollider>())
        {
            // The box is turned into world space, with the center through TransformPoint and the
            // half extents scaled by lossyScale. For example, size (4, 2, 4) at scale (2, 1, 1)
            // gives half extents (4, 1, 2). Trigger colliders are included in the overlap.
            Collider[] colliders = Physics.OverlapBox(boxCollider.transform.TransformPoint(boxCollider.center), Vector3.Scale(boxCollider.size / 2, boxCollider.transform.lossyScale), boxCollider.transform.rotation, 1 << LayerMask.NameToLayer("Roof"), QueryTriggerInteraction.Collide);
            foreach (Collider collider in colliders)
            {
                if (!roofs.Contains(collider.gameObject))
                {
                    roofs.Add(collider.gameObject);
                    Debug.LogFormat("Adding {0}", collider.gameObject.name);
                }
            }
        }

        Debug.LogFormat("Found {0} roof panels", roofs.Count);
        roofPanels = roofs.ToArray();
    }

    [SerializeField] private GameObject[] roofPanels;
    private int contacts = 0;
    private NetworkedPlayer contactPlayer;
}
