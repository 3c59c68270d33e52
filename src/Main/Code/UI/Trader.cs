/*
 * Passes this object and the Shop tag to Utility.SetTagRecursively on Awake.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class Trader : MonoBehaviour 
{
    public NeutralHubEncounter hub;

	void Awake () 
    {
        Utility.SetTagRecursively( this.gameObject, "Shop" );
	}
}
