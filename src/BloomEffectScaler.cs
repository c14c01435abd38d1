/*
 * Keeps the bloom intensity of the Volume on this object equal to the stored bloom amount, at
 * Start and on each change event.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class BloomEffectScaler : MonoBehaviour
{
    Volume postProcess;

    void Awake()
    {
        postProcess = GetComponent<Volume>();
    }

    void Start()
    {
        ApplyBloomScale(PlayerPreferences.BloomAmount);
    }

    void OnEnable()
    {
        PlayerPreferences.OnBloomAmountChanged += ApplyBloomScale;
    }

    void OnDisable()
    {
        PlayerPreferences.OnBloomAmountChanged -= ApplyBloomScale;
    }

    void ApplyBloomScale(float amount)
    {
        if (postProcess.profile.TryGet<Bloom>(out var bloom))
        {
            // Without the override flag the profile's own intensity would stay in effect. A
            // profile with no Bloom override is left unchanged.
            bloom.intensity.overrideState = true;
            bloom.intensity.value = amount;
        }
    }
}
