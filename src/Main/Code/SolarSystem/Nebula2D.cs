/*
 * Sets up a 2D Perlin-noise material on Start by giving the renderer's material the 1D permutation
 * and 2D gradient textures. The color property reads and writes _TintColor on the shared material
 * instead.
 */
using UnityEngine;

public class Nebula2D : MonoBehaviour 
{
    ImprovedPerlinNoise m_perlin;

    public Color color
    {
        set
        {
            GetComponent<Renderer>().sharedMaterial.SetColor( "_TintColor", value );
        }
        get
        {
            return GetComponent<Renderer>().sharedMaterial.GetColor( "_TintColor" );
        }
    }

	// Use this for initialization
	void Start () 
    {
        Create();
	}
	
    void Create () 
    {
        m_perlin = new ImprovedPerlinNoise();

        m_perlin.LoadResourcesFor2DNoise();

        GetComponent<Renderer>().material.SetTexture( "_PermTable1D", m_perlin.GetPermutationTable1D() );
        GetComponent<Renderer>().material.SetTexture( "_Gradient2D", m_perlin.GetGradient2D() );
	}
}
