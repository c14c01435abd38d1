/*
 * Lets the player page through a fixed array of map packs, showing the current cover beside its
 * neighbours. The previous or next button is hidden at either end. Each page change and each
 * enable refreshes the covers and title and selects the pack, which raises MapPack.OnSelected.
 * SelectPack hands the current pack to the song carousel. A static index set by SetPlayedPackIndex
 * lets the carousel reopen on the last played pack after a scene reload.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapPackCarousel : MonoBehaviour
{
	[SerializeField]
	private MapPack[] packs;
	[SerializeField]
	private Button currentPack, nextPack, previousPack;
	[SerializeField]
	private Image currentPackCover, nextPackCover, previousPackCover;
	[SerializeField]
	private ScaleTween[] scaleTweenParents;
	[SerializeField]
	private TextMeshProUGUI bottomText;
	[SerializeField]
	private AudioSfx changePackSfx;

	[Space]
	[SerializeField]
	private SongSelectionCarousel songSelectionCarousel;

	private int currentPackIndex = 0;
	/// <summary>
	/// Static, so it outlives scene reloads. Null means start at the first pack.
	/// </summary>
	private static int? playedPackIndex;

	// Internal Methods
	
	private void Awake()
	{
		currentPackIndex = playedPackIndex ?? 0;
		previousPack.gameObject.SetActive(currentPackIndex != 0);
		// With three packs and index 2, index+1 equals the length, so the next button is hidden.
		nextPack.gameObject.SetActive(!(currentPackIndex+1 == packs.Length));
	}

	private void OnEnable()
	{
		// On enable, the covers and text refresh without the parent scale tweens, though the
		// bottom text still scales.
		UpdateUI(false);
	}

	// Public Methods

	public void Next()
	{
		if(currentPackIndex+1 == packs.Length)
			return;

		currentPackIndex++;
		previousPack.gameObject.SetActive(true);
		nextPack.gameObject.SetActive(!(currentPackIndex+1 == packs.Length));
		
		changePackSfx.Play();
		UpdateUI();
	}
	public void Previous()
	{
		if(currentPackIndex == 0)
			return;

		currentPackIndex--;
		nextPack.gameObject.SetActive(true);
		previousPack.gameObject.SetActive(currentPackIndex != 0);
		
		changePackSfx.Play();
		UpdateUI();
	}

	private void UpdateUI(bool scaleTweens = true)
	{
		currentPackCover.sprite = packs[currentPackIndex].previewImage;

		// Neighbour covers are set only when their buttons are active, which guards the index. At
		// index 0 the previous button is hidden, so packs[-1] is never read.
		if(previousPack.gameObject.activeSelf)
			previousPackCover.sprite = packs[currentPackIndex - 1].previewImage;
		if(nextPack.gameObject.activeSelf)
			nextPackCover.sprite = packs[currentPackIndex + 1].previewImage;
		
		bottomText.text = packs[currentPackIndex].displayName;
		bottomText.GetComponent<ScaleTween>().Scale();
		
		if(scaleTweens)
		{
			foreach(var scaleTweenParent in scaleTweenParents)
				scaleTweenParent.Scale();
		}

		packs[currentPackIndex].Select();
	}

	public void SelectPack()
	{
		songSelectionCarousel.ChangePack(packs[currentPackIndex]);
	}

	public void SetPlayedPackIndex(MapPack pack) => playedPackIndex = packs.ToList().IndexOf(pack);

	/// <summary>
	/// Flattens every pack's songs into one array in pack order.
	/// </summary>
	public Song[] GetAllMaps() => packs.SelectMany(pack => pack.songs).ToArray();
}
