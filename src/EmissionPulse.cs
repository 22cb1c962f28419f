using UnityEngine;

public class EmissionPulse : MonoBehaviour
{
    public Material targetMaterial;
    public Color baseEmissionColor = Color.white;
    public float minIntensity = 0.8f;
    public float maxIntensity = 1.2f;
    public float pulseSpeed = 1f;

    /// <summary>
    /// The sine is mapped to 0..1, so intensity sweeps 0.8 to 1.2 with a period of 2π/pulseSpeed,
    /// about 6.3 seconds at speed 1.
    /// </summary>
    void Update()
    {
        // Calculate the current pulse intensity using a sine wave
        float pulse = Mathf.Lerp(minIntensity, maxIntensity, (Mathf.Sin(Time.time * pulseSpeed) + 1f) / 2f);

        // Set the emission color with pulsing intensity
        Color emissionColor = baseEmissionColor * pulse;
        targetMaterial.SetColor("_EmissionColor", emissionColor);

        // Update real-time GI emission
        DynamicGI.SetEmissive(GetComponent<Renderer>(), emissionColor);
    }

    void OnValidate()
    {
        // Ensure emission is enabled in the Standard shader
        if (targetMaterial != null)
        {
            targetMaterial.EnableKeyword("_EMISSION");
        }
    }
}
