/*
 * Fills one difficulty entry with its name, note count and density, then wires the main button to
 * select diffIndex on the panel and the delete button to the panel's confirm-delete prompt.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class EditorDifficultyButton : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("name")]
    private TextMeshProUGUI diffName;
    
    [SerializeField]
    private TextMeshProUGUI countAndDensity;
    
    [SerializeField]
    private Button mainButton;
    
    [SerializeField]
    private Button deleteButton;

    [SerializeField]
    private GameObject currentlyEditing;

    public void UpdateUI(EditorDifficultyPanel difficultyPanel, string difficultyName, int diffIndex, int noteCount, float density, bool isCurrentDiff)
    {
        diffName.text = difficultyName;
        countAndDensity.text = $"Note Count: {noteCount} \nNote Density: {density}";
        
        // Index -1, the entry the panel lists first, gets no delete button.
        deleteButton.gameObject.SetActive(diffIndex != -1);
        currentlyEditing.SetActive(isCurrentDiff);

        // The difficulty being edited cannot be reselected.
        mainButton.interactable = !isCurrentDiff;
        // AddListener appends, so each call adds another handler; the panel calls this once on
        // each freshly instantiated button.
        mainButton.onClick.AddListener(() =>
        {
            difficultyPanel.SelectDifficulty(diffIndex);
        });

        deleteButton.onClick.AddListener(() =>
        {
            difficultyPanel.DeleteDifficultyPrompt(diffIndex);
        });
    }
}
