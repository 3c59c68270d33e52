using UnityEngine;

public class UVMove : MonoBehaviour {
    public MeshRenderer mr;
    public Vector2 speed = Vector2.zero;

    // Update is called once per frame
    void Update () {

        // Offset grows with Time.time. Reading .material gives this renderer its own material
        // instance.
        mr.material.SetTextureOffset ("_NoiseTex", Time.time * speed);
        
    }
}
