/*
 * Builds an amplitude picture of the edited song's audio and lays it along the note timeline. The
 * file is decoded through Threading.Async.Run into absolute sample values. A coroutine then paints
 * mirrored vertical bars into 16384-pixel-wide textures, one texture per frame, and AssignTextures
 * spreads them over the main RawImage and child images. Each LateUpdate resizes and repositions
 * these images so together they span timeline time 0 to the song length. The images are shown only
 * in the Timing editor mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using NAudio.Wave;

using UnityEngine;
using UnityEngine.UI;

using Utils;

public class TimelineWaveform : MonoBehaviour
{
    [SerializeField]
    private SongEditor songEditor;
    [SerializeField]
    private SongEditorModeManager modeManager;
    [SerializeField]
    private NoteTimeline timeline;
    [SerializeField]
    private RawImage waveformImage;

    [Header("Waveform")]
    [SerializeField]
    private float waveFormSaturation = 1f;
    [SerializeField]
    private int waveFormWidth = 1024;
    [SerializeField]
    private int waveFormHeight = 128;

    [Space]
    [SerializeField]
    private float height;
    [SerializeField]
    private Color waveFormColor;

    private RectTransform imageRt = null;
    /// <summary>
    /// Holds images for the second and later textures. It stays null until the textures arrive,
    /// which ToggleWaveform and PositionImage check for.
    /// </summary>
    private RawImage[] childWaveformImages = null;

    private void Awake()
    {
        // The main image stays hidden until the mode manager reports a switch to Timing mode.
        waveformImage.enabled = false;
        imageRt = waveformImage.GetComponent<RectTransform>();

        GetWaveform(GetAudioPath(), waveFormSaturation, waveFormWidth, waveFormHeight, waveFormColor, AssignTextures);

        modeManager.OnEditorModeChanged += mode =>
        {
            ToggleWaveform(mode == SongEditorModeManager.EditorMode.Timing);
        };
    }

    private void AssignTextures(IReadOnlyList<Texture2D> textures)
    {
        waveformImage.texture = textures[0];

        // With one texture this gives an empty array rather than null, so later loops simply do no
        // child work.
        childWaveformImages = new RawImage[textures.Count - 1];
        if (textures.Count <= 1)
        {
            return;
        }

        for (int i = 1; i < textures.Count; i++)
        {
            var go = new GameObject($"WaveFormPart_{i}");

            var image = go.AddComponent<RawImage>();
            image.transform.SetParent(waveformImage.transform);
            image.transform.localScale = Vector3.one;
            image.texture = textures[i];
            image.enabled = modeManager.currentEditorMode == SongEditorModeManager.EditorMode.Timing;
            // A top-left pivot lets PositionImage place each part by its left edge, one part width
            // after the previous one.
            image.rectTransform.pivot = new Vector2(0, 1);

            image.color = waveformImage.color;

            childWaveformImages[i - 1] = image;
        }
    }

    private string GetAudioPath()
    {
        var song = songEditor.song;
        // The editor's song must be a CustomSong for its audio path to be read.
        var customSong = (CustomSong)song;
        return customSong.audioPath;
    }

    public void ToggleWaveform(bool state)
    {
        waveformImage.enabled = state;

        if (childWaveformImages == null)
        {
            return;
        }

        foreach (var childImage in childWaveformImages)
        {
            childImage.enabled = state;
        }
    }

    private void LateUpdate()
    {
        PositionImage();
    }

    private void PositionImage()
    {
        if (waveformImage.enabled == false)
        {
            return;
        }

        // The left edge sits at timeline time 0, raised by half the configured height and shifted
        // left by the width of the song offset.
        var tlStartPos = timeline.transform.TransformPoint(TimeToPos(0));

        float adj = height * 0.5f;
        var imgPos = tlStartPos + Vector3.up * adj;
        imgPos -= timeline.transform.TransformVector(timeline.TimeLengthToWidth(timeline.songOffset) * Vector3.right);

        waveformImage.transform.position = imgPos;

        // But also dynamically change scale according to the bar
        float width = Vector3.Distance(tlStartPos, timeline.transform.TransformPoint(TimeToPos(timeline.songLength)));
        // The total span is split evenly across all images. A span of 900 units with two children
        // gives each of the three images 300 units, with the children at local x 300 and 600.
        if (childWaveformImages != null)
        {
            width /= (childWaveformImages.Length + 1);
        }

        imageRt.sizeDelta = new Vector2(width, height);

        if (childWaveformImages == null)
        {
            return;
        }

        for (int i = 0; i < childWaveformImages.Length; i++)
        {
            childWaveformImages[i].rectTransform.localPosition = new Vector3((i + 1) * width, 0, 0);
            childWaveformImages[i].rectTransform.sizeDelta = new Vector2(width, height);
        }
    }

    /// <param name="saturation">Affects wave amplitude.</param>
    private void GetWaveform(string filePath, float saturation, int width, int height, Color col, Action<Texture2D[]> finishCallback)
    {
        // Decoding runs through Threading.Async.Run. The texture coroutine starts from the
        // ContinueInMainThread continuation, because StartCoroutine and Texture2D belong to
        // Unity's main-thread API.
        Threading.Async.Run(() => GetWaveform(filePath)).ContinueInMainThread(waveSamples =>
        {
            StartCoroutine(GenerateTextureCoroutine(saturation, width, height, col, waveSamples, finishCallback));
        });
    }

    private IEnumerator GenerateTextureCoroutine(float saturation, int width, int height, Color col, float[] waveSamples, Action<Texture2D[]> finishCallback)
    {
        const int maxTextureWidth = 16384;

        // Every texture is 16384 pixels wide whatever the width argument is. The width only sets
        // the count, so the default of 1024 gives one texture.
        int numTextures = Mathf.CeilToInt((float)width / maxTextureWidth);
        int halfheight = height / 2;
        float heightscale = height * 0.75f;

        Texture2D[] textures = new Texture2D[numTextures];

        int totalSampleLength = waveSamples.Length;
        int sampleLengthPerTexture = ((float)totalSampleLength / numTextures).Floor();

        for (int t = 0; t < numTextures; t++)
        {
            Texture2D tex = new Texture2D(maxTextureWidth, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;

            float[] samples = new float[maxTextureWidth];

            // With a single texture the range covers the whole clip. For 1,000,000 samples, column
            // 8192 reads index floor(lerp(0, 999999, 0.5)), which is 499999.
            int startingSample = (t * sampleLengthPerTexture) + t * maxTextureWidth;
            int endingSample = (startingSample + sampleLengthPerTexture) - 1 - t * maxTextureWidth;
            if (t == numTextures - 1)
            {
                endingSample = totalSampleLength - 1;
            }

            for (int i = 0; i < maxTextureWidth; i++)
            {
                int lerpedSampleIndex = Mathf.Lerp(startingSample, endingSample, ((float)i / maxTextureWidth)).Floor();

                if (lerpedSampleIndex >= totalSampleLength)
                {
                    lerpedSampleIndex = totalSampleLength - 1;
                }

                samples[i] = waveSamples[lerpedSampleIndex] * saturation;
            }

            // Every pixel is first set to transparent, so only the bars drawn below are visible.
            Color32 resetColor = Color.clear;
            Color32[] resetColorArray = tex.GetPixels32();

            for (int j = 0; j < resetColorArray.Length; j++)
            {
                resetColorArray[j] = resetColor;
            }

            tex.SetPixels32(resetColorArray);

            // Each column draws a bar mirrored about the middle row, reaching sample × saturation
            // × 0.75 × height. With height 128 and saturation 1, a sample of 0.5 fills rows 64−47
            // through 64+47.
            for (int px = 0; px < maxTextureWidth; px++)
            {
                for (int py = 0; py < samples[px] * heightscale; py++)
                {
                    tex.SetPixel(px, halfheight + py, col);
                    tex.SetPixel(px, halfheight - py, col);
                }
            }

            tex.Apply();

            textures[t] = tex;

            // The callback fires once, after the last texture, and the coroutine yields a frame
            // after each texture.
            if (t == numTextures - 1)
            {
                finishCallback?.Invoke(textures);
            }
            yield return null;
        }
    }

    private float[] GetWaveform(string filePath)
    {
        // WaveChannel32 presents the audio as 32-bit float samples. The loop below reads
        // 16384-byte chunks, converts only the bytes Read reports as copied, and stores each
        // value's absolute amplitude.
        WaveStream pcm = new AudioFileReader(filePath);

        WaveChannel32 audioChannel = new WaveChannel32(pcm);

        List<float> sampleAverages = new List<float>((audioChannel.Length / 16384f).Floor());

        byte[] copyBuffer = new byte[16384];
        while (audioChannel.Position < audioChannel.Length)
        {
            int copied = audioChannel.Read(copyBuffer, 0, 16384);

            // Each sample represents 4 bytes so we loop over them adding it together
            for (int i = 0; i < copied / 4; i++)
            {
                sampleAverages.Add(Mathf.Abs(BitConverter.ToSingle(copyBuffer, i * 4)));
            }
        }

        pcm.Close();

        return sampleAverages.ToArray();
    }

    private Vector3 TimeToPos(float time) => timeline.TimeToPos(time);
}
