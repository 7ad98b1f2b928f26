/*
 * Scales UI panels in and out with DOTween when anim is set, or sets the scale instantly
 * otherwise. Show grows a panel from zero to full size, and Hide shrinks it to zero and then runs
 * the caller's callback; the singleton is kept across scene loads.
 */
using UnityEngine;
using DG.Tweening;


public class UIAnimationMgr : MonoSingleton<UIAnimationMgr>
{
	public bool anim;
	
	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}
	
	public void Show(RectTransform obj)
	{

		if (anim == true) 
		{
			// Starting from zero makes the panel grow in; OutBack overshoots slightly before
			// settling.
			obj.localScale = new Vector3 (0, 0, 0);
			obj.DOScale (new Vector3 (1, 1, 1), 0.6f).SetEase(Ease.OutBack).onComplete = Complete;
		} 
		else 
		{
			obj.localScale = new Vector3 (1, 1, 1);
			Complete ();
		}

	}

	public void Hide(RectTransform obj, TweenCallback callBack)
	 {
		if (anim == true) 
		{
			// The shrink takes 0.15 s against the 0.6 s grow, and callBack runs only once the
			// tween completes.
			obj.DOScale(new Vector3(0,0,0), 0.15f).onComplete = callBack;
		}
		else
		{
			obj.localScale = new Vector3 (0, 0, 0);
			callBack.Invoke ();
		}
	 }

	private void Complete()
	{
	}
}
