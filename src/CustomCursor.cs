/*
 * Draws its own cursor in place of the system one: the system cursor is hidden on awake, this
 * object follows the mouse after other updates, and it shrinks while the left button is held,
 * tweening back to full size. Disable shows the system cursor again and hides the parent canvas.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CustomCursor : Shapes.ImmediateModeShapeDrawer
{
    [SerializeField] private AutoTween scaleTween;
    [SerializeField] private float clickScale = 0.9f;

    Camera mainCam;
    Canvas canvas;

    void Awake()
    {
        mainCam = Camera.main;
        canvas = GetComponentInParent<Canvas>();

        Cursor.visible = false;
    }

    private void LateUpdate()
    {
        transform.position = Mouse.current.position.ReadValue();

        if (Mouse.current.leftButton.isPressed)
        {
            // This runs every frame the button stays down, so the cursor stays at clickScale until
            // release and then tweens back.
            transform.localScale = clickScale.ToVector3();
            scaleTween.Play(transform.LeanScale(Vector3.one, scaleTween.time));
        }
    }

    public void Disable()
    {
        Cursor.visible = true;
        canvas.gameObject.SetActive(false);
    }
}
