/*
 * Sets up a 3D Perlin-noise nebula material and exposes its colors, frequency and offset as shader
 * properties. On Start, Create copies the renderer's shared material, attaches the permutation and
 * gradient textures from ImprovedPerlinNoise, optionally picks a random frequency, and assigns the
 * copy back as the shared material. The color properties read and write _FrontColor and _TintColor
 * on the renderer's material.
 */
using UnityEngine;
using System.IO;
using System;

[Serializable]
public class NebulaColor
{
    public Color front;
    public Color back;
}

public class Nebula : MonoBehaviour
{
    public bool randomFreq = false;
    public float basePower = 5.0f;
    public float baseIntensity = 5.0f;

    ImprovedPerlinNoise m_perlin;

    const float minFreq = 0.66f;
    const float maxFreq = 2.55f;

    /// <summary>
    /// The getter builds a new NebulaColor on each read, so changing the returned object does not
    /// touch the material. Assign a whole NebulaColor to change both colors.
    /// </summary>
    public NebulaColor color
    {
        set{
            this.backColor = value.back;
            this.frontColor = value.front;
        }
        get
        {
            NebulaColor color = new NebulaColor();
            color.back = this.backColor;
            color.front = this.frontColor;
            return color;
        }
    }

    public Color frontColor{
        get { return this.GetComponent<Renderer>().material.GetColor( "_FrontColor" ); }
        set { this.GetComponent<Renderer>().material.SetColor( "_FrontColor", value ); }
    }
    public Color backColor{
        get { return this.GetComponent<Renderer>().material.GetColor( "_TintColor" ); }
        set { this.GetComponent<Renderer>().material.SetColor( "_TintColor", value ); }
    }

    public float frequency
    {
        get { return this.GetComponent<Renderer>().material.GetFloat( "_Frequency" ); }
        set { this.GetComponent<Renderer>().material.SetFloat( "_Frequency", value ); }
    }

    public Vector3 offset
    {
        get { return this.GetComponent<Renderer>().material.GetVector( "_Offset" ); }
        set { this.GetComponent<Renderer>().material.SetVector( "_Offset", value ); }
    }

    void Start()
    {
        Create();
    }

    void Create()
    {
        Renderer rend = GetComponent<Renderer>();
        m_perlin = new ImprovedPerlinNoise();

        m_perlin.LoadResourcesFor3DNoise();
        // Working on a copy keeps the textures and frequency set below off the original shared
        // material asset.
        Material mat = new Material( rend.sharedMaterial );
        Texture2D permTableTexture = m_perlin.GetPermutationTable2D();
        Texture2D gradientTexture = m_perlin.GetGradient3D();

        mat.SetTexture( "_PermTable2D", permTableTexture );
        mat.SetTexture( "_Gradient3D", gradientTexture );

        if (randomFreq)
        {
            // Picks a frequency between 0.66 and 2.55.
            mat.SetFloat( "_Frequency", UnityEngine.Random.Range( minFreq, maxFreq ) );
        }

        rend.sharedMaterial = mat;
    }

    void SaveTextureToFile(Texture2D texture, string fileName)
    {
        byte[] bytes = texture.EncodeToPNG();
        System.IO.File.WriteAllBytes( Application.dataPath + "/" + fileName, bytes );
    }
}
