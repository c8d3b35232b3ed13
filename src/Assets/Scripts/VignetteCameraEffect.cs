/*
 * A camera post-process that blits the image through a vignette shader, tinted by a color that
 * pulses over time. Mask size and texture go into the material only once, in Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VignetteCameraEffect : MonoBehaviour  {
    
    public float intensity;
    public float maskSize;
    public Texture2D maskOfEffect;
    public Color colorOfTheScreen;
    
    private Material material;
    
    // Creates a private material used to the effect
    void Awake ()
    {          
        material = new Material( Shader.Find("Custom/VignetteShader") );
        
        material.SetFloat("_MaskSize", maskSize);
        material.SetTexture("_MaskTex", maskOfEffect);


    }
    
    // Postprocess the image
    void OnRenderImage (RenderTexture source, RenderTexture destination)
    {
        // Zero intensity or no material copies the frame through unchanged.
        if (intensity == 0 || material == null)
        {
            Graphics.Blit (source, destination);
            return;
        }
        
        // The pulse factor is at least 0.7 and at most 1, so with intensity 1 and alpha 0.5 the
        // tint is the color times 0.35 to 0.5.
        Color cord = colorOfTheScreen * colorOfTheScreen.a * Mathf.Max(0.7f, Mathf.Sin(intensity + Time.time / 0.1f)) * intensity;

        material.SetColor ("_ColorItensity", cord);
        
        Graphics.Blit (source, destination, material);
    }
}
