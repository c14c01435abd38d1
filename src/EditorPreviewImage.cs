/*
 * Shows an image in a RawImage and, for the main preview, keeps the song's thumbnail in step with
 * it. OnEnable displays the metadata thumbnail, converted by TextureFromSprite, or else the
 * original texture. ChangeImage opens a file picker whose callback, like GetFileFromPath, runs
 * OutputRoutine to load the file through UnityWebRequestTexture. For the main preview of a
 * CustomSong, the loaded texture becomes the metadata thumbnail sprite and is saved as thumb.png
 * in the song folder.
 */
using System;
using System.Collections;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public class EditorPreviewImage : MonoBehaviour
{
    [SerializeField]
    private SongEditor editor;
    [SerializeField]
    private RawImage image;

    [SerializeField]
    private bool isMainPreviewImage = true;
    
    private Texture baseTex;

    public string filePath = "";

    public Texture texture
    {
        get => image.texture;
        set => image.texture = value;
    }

    void Awake()
    {
        // Caches the scene-assigned texture before anything replaces it, as the fallback for a
        // missing thumbnail.
        baseTex = image.texture;
    }

    void OnEnable()
    {
        if(isMainPreviewImage)
            image.texture = editor.currentMetaData.Thumbnail != null ? TextureFromSprite(editor.currentMetaData.Thumbnail) : baseTex;
    }

    public static Texture2D TextureFromSprite(Sprite sprite)
    {
        // Crops only when the sprite is more than 1 pixel narrower than its texture, such as a
        // 256-wide sprite in a 1024 atlas; otherwise it returns the texture itself.
        if (Math.Abs(sprite.rect.width - sprite.texture.width) > 1)
        {
            Texture2D newTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
            Color[] newColors = sprite.texture.GetPixels((int)sprite.textureRect.x, 
                (int)sprite.textureRect.y, 
                (int)sprite.textureRect.width, 
                (int)sprite.textureRect.height);
            
            newTexture.SetPixels(newColors);
            newTexture.Apply();
            return newTexture;
        }
        
        return sprite.texture;
    }

    public void ChangeImage()
    {
        ExtensionFilter[] ext = {
            new("Images (.jpg, .png)", "png", "jpg")
        };
        
        string location = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        
        StandaloneFileBrowser.OpenFilePanelAsync("Choose image", location, ext, false, ChangeImageCallback);
    }

    void ChangeImageCallback(string[] fileStrings)
    {
        // A cancelled picker gives an empty array and leaves everything unchanged.
        if (fileStrings.Length == 0)
            return;
        
        OutputRoutine(fileStrings[0]).Run();
    }

    public void GetFileFromPath(string path)
    {
        OutputRoutine(path).Run();
    }

    private IEnumerator OutputRoutine(string path)
    {
        // Set before loading, so it holds the path even if the load fails.
        filePath = path;
        
        using UnityWebRequest loader = UnityWebRequestTexture.GetTexture(path);
        yield return loader.SendWebRequest();
        // A failed request leaves the displayed image as it was.
        if (loader.result != UnityWebRequest.Result.Success)
            yield break;
        
        Texture2D newTexture = DownloadHandlerTexture.GetContent(loader);
        image.texture = newTexture;

        // Secondary previews only display the image.
        if (!isMainPreviewImage)
            yield break;

        if (editor.song is CustomSong)
        {
            CustomSong cs = (CustomSong)editor.song;
            
            Rect rect = new(0, 0, newTexture.width, newTexture.height);
            Vector2 pivot = new(0.5f, 0.5f);

            editor.currentMetaData.Thumbnail = Sprite.Create(newTexture, rect, pivot);

            cs.thumbnailFileName = "thumb.png";
            // Re-encodes as PNG whatever the source format, and WriteAllBytes overwrites any
            // existing thumbnail file.
            byte[] bytes = newTexture.EncodeToPNG();
            File.WriteAllBytes(Path.Combine(cs.folderPath, cs.thumbnailFileName), bytes);
        }
    }
}
