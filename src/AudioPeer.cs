using UnityEngine;

/// <summary>
/// Reads the music's spectrum every frame and keeps 8 and 64 frequency bands, each normalised to
/// 0..1 against the highest value that band has reached.
/// </summary>
public class AudioPeer : MonoBehaviour
{
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private float bandDecay = 0.005f;

    private readonly float[] samples = new float[512];
    private readonly float[] bands = new float[8];
    private readonly float[] bandMax = new float[8];
    private readonly float[] bands64 = new float[64];
    private readonly float[] band64Max = new float[64];

    public AudioSource MusicSource => musicSource;

    private void Awake()
    {
        if (musicSource == null)
            musicSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (musicSource == null)
            return;

        musicSource.GetSpectrumData(samples, 0, FFTWindow.Blackman);

        // 8 bands: band i covers 2^(i+1) samples, the last one takes the remaining two
        int sample = 0;
        for (int i = 0; i < 8; i++)
        {
            int count = (int)Mathf.Pow(2, i + 1);
            if (i == 7)
                count += 2;
            bands[i] = Average(ref sample, count);
        }

        // 64 bands: 16 of 1, 16 of 2, 16 of 4, 16 of 16 samples
        sample = 0;
        for (int i = 0; i < 64; i++)
        {
            int count = i < 16 ? 1 : i < 32 ? 2 : i < 48 ? 4 : 16;
            bands64[i] = Average(ref sample, count);
        }

        Normalise(bands, bandMax);
        Normalise(bands64, band64Max);
    }

    private float Average(ref int sample, int count)
    {
        float sum = 0;
        for (int j = 0; j < count && sample < samples.Length; j++, sample++)
            sum += samples[sample] * (sample + 1);
        return sum / count;
    }

    private void Normalise(float[] values, float[] max)
    {
        for (int i = 0; i < values.Length; i++)
        {
            max[i] = Mathf.Max(values[i], max[i] - bandDecay * Time.deltaTime);
            values[i] = max[i] > 0 ? Mathf.Clamp01(values[i] / max[i]) : 0;
        }
    }

    public float AudioBand(int band) => bands[band];

    public float AudioBand64Frequency(int band) => bands64[band];
}
