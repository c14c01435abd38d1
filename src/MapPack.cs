/*
 * Asset holding a pack's name, preview image, background colour and songs. Select broadcasts the
 * pack to every subscriber of the static OnSelected event.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "MapPack", menuName = "ScriptableObjects/MapPack")]
public class MapPack : ScriptableObject
{
	public string displayName;
	public Sprite previewImage;
	public Color backgroundColor;
	public Song[] songs;

	public static event Action<MapPack> OnSelected;
	public void Select() => OnSelected?.Invoke(this);
}
