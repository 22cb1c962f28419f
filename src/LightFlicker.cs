using Framework;
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    public float minIntensity = 0.5f;  // Minimum light intensity
    public float maxIntensity = 1.5f;  // Maximum light intensity
    public float flickerSpeed = 0.1f;  // How fast the light flickers
    public float flickerChance = 0.3f; // Chance for the light to change intensity

    public Light pointLight;  // The point light component

    private float timer;

    void Start()
    {
        if (pointLight == null)
        {
            pointLight = GetComponent<Light>();  // Get the point light component if not assigned
        }
    }

    /// <summary>
    /// With flickerSpeed 0.1 and flickerChance 0.3 there are about 10 checks and 3 intensity
    /// changes per second. Time past flickerSpeed is dropped at reset, so the real rate depends on
    /// frame time.
    /// </summary>
    void Update()
    {
        // Update the flicker timer
        timer += Time.deltaTime;

        // Only flicker when the timer exceeds the flicker speed
        if (timer >= flickerSpeed)
        {
            timer = 0f;  // Reset the timer

            // Check if the light should flicker based on the chance
            if (Random.value < flickerChance)
            {
                // Flicker between min and max intensity
                pointLight.intensity = Random.Range(minIntensity, maxIntensity);
            }
        }
    }
}
