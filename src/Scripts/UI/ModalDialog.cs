/*
 * Shows a paused modal prompt with a header, body text and up to one choice per child button, and
 * forwards the clicked choice to the attached encounter.
 */
using UnityEngine;

using UnityEngine.UI;
using System.Collections.Generic;

public class ModalDialog : MonoBehaviour
{

	public Text Header;
	public Text Content;
	public RectTransform buttonRoot;
	public Animator animator;

	public Encounter encounter;
	
	public static  ModalDialog instance { get { return Player.ui.modalDialog; } }

	public void Init(string header, string content, ref List<string>choices)
	{
		if (StarMap.open) {
			StarMap.Close();
		}
		Player.ui.animState = 4;

		Time.timeScale = 0;
		Header.text = header;
		Content.text = content;
		Button[] buttons = buttonRoot.GetComponentsInChildren<Button>();
		// Buttons beyond the choice count are disabled and blanked; choices beyond the button
		// count are not shown.
		for (int i =0; i < buttons.Length; i++) {
			if (i < choices.Count) {
				buttons[i].interactable = true;
				Text t  = buttons[i].GetComponentInChildren<Text>();
				t.text =choices[i];
			}
			else 
			{
				buttons[i].interactable = false;
				Text t  = buttons[i].GetComponentInChildren<Text>();
				t.text = string.Empty;
				
			}
		}
		// Body height follows its text, plus 60 units of padding.
		Content.rectTransform.sizeDelta = new Vector2 (Content.rectTransform.sizeDelta.x, Content.preferredHeight + 60);
	}

	public void Dismiss()
	{
		Button[] buttons = buttonRoot.GetComponentsInChildren<Button>();
		for (int i =0; i < buttons.Length; i++) {

				buttons[i].interactable = false;
				Text t  = buttons[i].GetComponentInChildren<Text>();
				t.text = string.Empty;
		}
		Time.timeScale = 1;
		Player.ui.animState = 0;
	}
	
	public void OnResponse(int index)
	{
		if (encounter) {
			// The index must match the button order Init used, since the label is read back from
			// the same button.
			encounter.OnResponse (index, buttonRoot.GetComponentsInChildren<Button> ()[index].GetComponentInChildren<Text> ().text);
		}
	}
}
