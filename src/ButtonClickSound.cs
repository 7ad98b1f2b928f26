/*
 * Plays the shared button-click sound, either on pointer clicks according to two inspector flags
 * or through OnClick, which ignores both flags.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//给UIButton组件快速添加点击按钮音效
public class ButtonClickSound : MonoBehaviour, IPointerClickHandler
{
	[Tooltip("PointerClick触发点击音效(含从child传导的点击)")]
	public bool PointerClick = false;
	[Tooltip("PointerClick触发点击音效(不含从child传导的点击)")]
	public bool PointerClickRaw = false;

	public void OnPointerClick(PointerEventData pointerEventData)
	{
		// PointerClickRaw takes precedence over PointerClick, and it sounds only when the press
		// began on this object itself rather than on a child.
		if (this.PointerClickRaw)
		{
			if(pointerEventData.rawPointerPress == this.gameObject)
            {
				MonoSingleton<Sound>.Instance.PlaySound_ButtonClick();
			}
		}
		else if (this.PointerClick) {
			MonoSingleton<Sound>.Instance.PlaySound_ButtonClick();
		}
	}

	public void OnClick() {
		MonoSingleton<Sound>.Instance.PlaySound_ButtonClick();
	}
}
