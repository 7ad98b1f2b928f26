/*
 * Lets a Button stand in front of an InputField: clicking the button selects the input, and the
 * button's colour transitions tint the input's graphic. OnEndEdit records the keyboard type,
 * focus, cancel and on-screen keyboard state, then its coroutine records the same state again one
 * and two frames later.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;

[RequireComponent(typeof(Button))]
public class InputFieldBugSolver : MonoBehaviour
{
	public InputField input;

	public Button button;

	void Awake()
	{
		this.button.onClick.AddListener(OnButtonClicked);
		// Sharing the graphic makes press and highlight tints show on the input field instead of
		// on the button's own image.
		this.button.targetGraphic = input.targetGraphic;
	}

	void OnButtonClicked()
	{
		input.Select();
	}

	void OnEndEdit(string value)
	{
		UILog.Log("OnEndEdit", "Log0", this.input.keyboardType, "isFocused", this.input.isFocused, "wasCanceled", this.input.wasCanceled, "visible", TouchScreenKeyboard.visible, "currentSelectedGameObject", null == EventSystem.current.currentSelectedGameObject ? "null" : EventSystem.current.currentSelectedGameObject.name);
		StartCoroutine(OnEndEditLog());
	}

	IEnumerator OnEndEditLog()
    {
		// Each yield return null waits one frame, so Log1 and Log2 show how the state settles
		// after editing ends.
		yield return null ;
		UILog.Log("OnEndEdit", "Log1", this.input.keyboardType, "isFocused", this.input.isFocused, "wasCanceled", this.input.wasCanceled, "visible", TouchScreenKeyboard.visible, "currentSelectedGameObject",null == EventSystem.current.currentSelectedGameObject ? "null" : EventSystem.current.currentSelectedGameObject.name);
		yield return null;
		UILog.Log("OnEndEdit", "Log2", this.input.keyboardType, "isFocused", this.input.isFocused, "wasCanceled", this.input.wasCanceled, "visible", TouchScreenKeyboard.visible, "currentSelectedGameObject", null == EventSystem.current.currentSelectedGameObject ? "null" : EventSystem.current.currentSelectedGameObject.name);
	}
}
