/*
 * Builds a grayscale Perlin-noise texture that samples one unit of noise space from 0 to just
 * under 1 on each axis, with point filtering so texels stay sharp.
 */
using UnityEngine;

public class Noise {
    
    public static Texture2D PerlinNoise2D(int width, int height){

        Texture2D noise = new Texture2D(width, height);
        
        Color[] colors = new Color[width * height];
        
        float scale = 1;
        float xOrg = 0;
        float yOrg = 0;
        
        for(float y = 0.0f; y < noise.height; y++){
            for(float x = 0.0f; x < noise.width; x++){
                
                // Coordinates are normalised by size: with width 4, pixel x = 2 samples at 0.5.
                float xCoord = xOrg + x / noise.width * scale;
                float yCoord = yOrg + y / noise.height * scale;
                
                float sample = Mathf.PerlinNoise(xCoord, yCoord);
                // The index is row-major, y * width + x, which matches the order SetPixels
                // expects.
                colors[(int)(y * noise.width + x)] = new Color(sample, sample, sample);
            }
        }
        
        noise.SetPixels(colors);
        noise.filterMode = FilterMode.Point;
        noise.Apply();
        
        return noise;
        
    }
}
