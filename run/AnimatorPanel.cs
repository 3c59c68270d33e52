// What the panels' show/hide animations did (in the scenes and the UI prefabs), which the stand-in has no clips for. Kept minimal.
using System;
using UnityEngine;

// Stands for a panel's show/hide animation: the panel's canvas is on while the animator's parameter has one of the values
// in which the scene's animator shows it (a bool counts as 1 while on). With a hide trigger, the parameter is the show
// trigger, and each trigger is taken as the animator's transition takes it.
public class AnimatorPanel : MonoBehaviour
{
	public Animator animator;
	public string parameter = "Visible";
	public int[] values = { 1 };
	public string hideTrigger;
	public Canvas panel;

	// Shows PANEL while ANIMATOR's PARAMETER has one of VALUES; hidden until then.
	public static AnimatorPanel Attach(GameObject panel, Animator animator, string parameter, params int[] values)
	{
		AnimatorPanel show = panel.AddComponent<AnimatorPanel>();
		show.animator = animator;
		show.parameter = parameter;
		show.values = values;
		show.panel = panel.GetComponent<Canvas>();
		if (!show.panel)
			show.panel = panel.AddComponent<Canvas>();
		show.panel.enabled = false;
		return show;
	}

	/// <summary>
	/// LateUpdate runs after every Update, so a parameter set during this frame's Update is already
	/// seen here.
	/// </summary>
	void LateUpdate()
	{
		if (!string.IsNullOrEmpty(hideTrigger))
		{
			if (animator.GetBool(hideTrigger))
			{
				// Resetting takes the trigger up, so each firing changes the panel once and is not
				// read again next frame.
				animator.ResetTrigger(hideTrigger);
				panel.enabled = false;
			}
			// The show trigger is checked after the hide trigger, so when both are set in one
			// frame the panel ends up shown.
			if (animator.GetBool(parameter))
			{
				animator.ResetTrigger(parameter);
				panel.enabled = true;
			}
			return;
		}
		// An on bool reads as 1, so the default values {1} fit both a bool and an integer
		// parameter.
		int value = animator.GetBool(parameter) ? 1 : animator.GetInteger(parameter);
		panel.enabled = Array.IndexOf(values, value) >= 0;
	}
}
