/*
 * Plays hover and click sounds for the Selectable on the same object, staying silent while that
 * Selectable is not interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSfx : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler
{
	[SerializeField]
	private AudioSfx hoverSfx;

	[SerializeField]
	private AudioSfx clickSfx;

	private Selectable selectable;

	private void Awake()
	{
		// A Selectable must be on this object, because it is read on every hover and click.
		selectable = GetComponent<Selectable>();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (selectable.interactable)
		{
			hoverSfx.Play();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (selectable.interactable)
		{
			clickSfx.Play();
		}
	}
}
