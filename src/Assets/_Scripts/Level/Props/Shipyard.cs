using UnityEngine;

/// <summary>
/// The shipyard prop placed at a neutral hub or the home station.
/// Its bounds are shown by the ship editor when a ship grows too large.
/// </summary>
[DisallowMultipleComponent]
public class Shipyard : MonoBehaviour
{
    public GameObject boundsRoot;

    void Awake()
    {
        Utility.SetTagRecursively(gameObject, "Shipyard");
    }

    public void OnPlayerWarpBegin()
    {
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            c.enabled = false;
        }
    }

    public void OnPlayerWarpExit()
    {
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            c.enabled = true;
        }
    }
}
