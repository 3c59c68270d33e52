/*
 * Darkens the skybox as the camera nears the planet. Around a player warp it moves the planet
 * between roots, keeping it if it belongs to the new sector and destroying it if it belongs to the
 * previous one.
 */
using UnityEngine;
using System.Collections.Generic;

public class Planet : MonoBehaviour 
{
    public Sector sector;

    public float extraRadius;
    public List<Encounter> extraEncounters = new List<Encounter>();
    public List<Encounter> extraFlavourEncounters = new List<Encounter>();
    public Vector3 pos = Vector3.zero;

    void Update()
    {
        float black = 0;
        // Blackness fades from 1 at 1.01 times the radius to 0 at 1.25 times. For example, scale
        // 100 gives bounds of 50.5 and 62.5, so a camera 56.5 away gives 0.5. Mathf.Lerp clamps,
        // so closer is 1 and farther is 0.
        float maxDist = this.transform.lossyScale.x * 0.5f * 1.25f;
        float minDist = this.transform.lossyScale.x * 0.5f * 1.01f;
        float dist = Vector3.Distance( Cameras.main.transform.position, this.transform.position );
        dist = (dist - minDist) / (maxDist - minDist);
        black = Mathf.Max( black, Mathf.Lerp( 1, 0, dist ) );
        SkyboxManager.instance.targetBlack = black;
    }

    public void OnPlayerWarpBegin()
    {
        if ( sector == StarMap.sector )
        {
            transform.SetParent( StarMap.sectorRoot );
        }
        else
        {
            transform.SetParent( StarMap.prevSectorRoot );
        }
    }

    public void OnPlayerWarpExit()
    {
        if ( sector == StarMap.sector )
        {
            transform.SetParent( Roots.instance.backgroundSystem );
            transform.localPosition = pos;
        }
        else if ( sector == StarMap.prevSector )
        {
            Destroy( gameObject );
        }
        else
        {
            Debug.LogError( "This should not be happening", this );
        }
    }
}
