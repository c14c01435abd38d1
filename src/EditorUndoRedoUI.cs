/*
 * Forwards undo and redo to the NoteTimeline and enables each button only while the timeline has
 * steps in that direction, rechecking on every fixed update. The buttons can be replaced at
 * runtime.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorUndoRedoUI : MonoBehaviour
{
    [SerializeField]
    private NoteTimeline timeline;
    [SerializeField]
    private Button undoButton;
    [SerializeField]
    private Button redoButton;

    public void RegisterUndoButton(Button button)
    {
        undoButton = button;
    }

    public void RegisterRedoButton(Button button)
    {
        redoButton = button;
    }

    private void FixedUpdate()
    {
        undoButton.interactable = timeline.undoAmount > 0;
        redoButton.interactable = timeline.redoAmount > 0;
    }

    public void Undo()
    {
        timeline.Undo();
    }

    public void Redo()
    {
        timeline.Redo();
    }
}
