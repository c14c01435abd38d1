/*
 * Menu row for one achievement. Init loads the saved state and draws the row, and ClaimStars pays
 * the star reward once the achievement is achieved and not yet claimed, then redraws. The icon,
 * the claim button's state and label, and the grey colouring all follow the achieved and claimed
 * flags.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class AchievementMenuPanel : MonoBehaviour
{
	[SerializeField]
	private StarSpawner starSpawner;

	public Achievement achievement;

	[Space]
	[SerializeField]
	private Image icon;

	[FormerlySerializedAs("name")]
	[SerializeField]
	private TextMeshProUGUI displayName;

	[SerializeField]
	private TextMeshProUGUI description;

	[SerializeField]
	private Button claimButton;

	[SerializeField]
	private GameObject checkmark;

	[SerializeField]
	private Color grey = Color.gray;

	[SerializeField]
	private string completeText = "Completed";

	[SerializeField]
	private string incompleteText = "Incomplete";

	[SerializeField]
	private string claimText = "Claim";

	/// <summary>
	/// For example, claimText "Claim" with starReward 5 gives "Claim (5)".
	/// </summary>
	private string ClaimString => $"{claimText} ({achievement.starReward})";

	public void Init()
	{
		achievement.LoadProgress();
		UpdateUI();
	}

	public void UpdateUI()
	{
		icon.overrideSprite = (achievement.achieved ? achievement.achievedIcon : achievement.unachievedIcon);
		displayName.text = achievement.displayName;
		description.text = achievement.description;
		// Text colour is only ever changed to grey here and never set back.
		if (achievement.achieved)
		{
			description.color = grey;
		}
		claimButton.interactable = achievement.achieved && !achievement.claimed;
		TextMeshProUGUI buttonText = claimButton.GetComponentInChildren<TextMeshProUGUI>();
		buttonText.text = ((!achievement.achieved) ? incompleteText : ((!achievement.claimed) ? ClaimString : completeText));
		if (!achievement.achieved || achievement.claimed)
		{
			buttonText.color = grey;
		}
		checkmark.SetActive(achievement.achieved);
	}

	public void ClaimStars()
	{
		// Repeats the button's interactable test, so stars are granted only once per achievement.
		if (!achievement.achieved || achievement.claimed)
		{
			return;
		}
		starSpawner.SpawnStarOverlayCanvas(claimButton.transform.position, 0f, achievement.starReward);
		// The claimed flag is saved before the stars are added and the row is redrawn.
		achievement.claimed = true;
		achievement.SaveProgress();
		StarSystem.AddStars(achievement.starReward);
		UpdateUI();
	}
}
