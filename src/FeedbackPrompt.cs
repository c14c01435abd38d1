/*
 * Collects free-text feedback from an input field and posts it as a form submission in a
 * coroutine, along with the player's nickname and an optional bug-report flag. The input field and
 * toggle are cleared each time the component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Sirenix.Utilities;

public class FeedbackPrompt : MonoBehaviour
{
	[SerializeField]
	private TMP_InputField inputField;
	[SerializeField]
	private Toggle bugReportToggle;

	private const string formsUrl = "https://docs.google.com/forms/u/0/d/e/FORM_ID/formResponse";

	// Internal Methods

	private void OnEnable()
	{
		inputField.text = "";
		bugReportToggle.isOn = false;
	}

	// Public Methods
	public void Send()
	{
		// Blank or whitespace-only text sends nothing.
		if(inputField.text.IsNullOrWhitespace())
			return;

		StartCoroutine(SendToGoogleForms(inputField.text, bugReportToggle.isOn));
	}

	private static IEnumerator SendToGoogleForms(string text, bool bugReport = false)
	{
		var form = new WWWForm();
		form.AddField("entry.339748137", PlayerPreferences.Nickname);
		form.AddField("entry.1786415847", text);
		
		// The bug-report field is added only when the toggle is on. Otherwise it is left out of
		// the form entirely.
		if(bugReport)
			form.AddField("entry.66584217", "Yes");

		using var post = UnityWebRequest.Post(formsUrl, form);
		yield return post.SendWebRequest();
	}
}
