/*
 * Serializable pair of position and velocity for one ribbon node.
 */
using UnityEngine;

[System.Serializable]
public struct RibbonNode {
    public Vector3 pos;
    public Vector3 velocity;
}
