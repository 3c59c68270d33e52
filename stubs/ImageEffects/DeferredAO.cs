// Stand-in for the DeferredAO (screen-space ambient occlusion) camera image effect: switched on and off, draws nothing.
using UnityEngine;

public class DeferredAO : MonoBehaviour
{
}
