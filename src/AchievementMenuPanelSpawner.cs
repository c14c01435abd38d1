/*
 * Builds the achievement menu by cloning the template panel once per achievement under the
 * template's parent, binding and initialising each clone, and then hiding the template itself.
 */
using UnityEngine;

public class AchievementMenuPanelSpawner : MonoBehaviour
{
	[SerializeField]
	private AchievementManager achievementManager;

	[SerializeField]
	private AchievementMenuPanel panelTemplate;

	private void Awake()
	{
		Achievement[] allAchievements = achievementManager.allAchievements;
		for (int i = 0; i < allAchievements.Length; i++)
		{
			AchievementMenuPanel achievementMenuPanel = Object.Instantiate(panelTemplate, panelTemplate.transform.parent);
			achievementMenuPanel.achievement = allAchievements[i];
			achievementMenuPanel.Init();
		}
		panelTemplate.gameObject.SetActive(false);
	}
}
