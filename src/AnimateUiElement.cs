/*
 * On each enable, offsets the element's RectTransform by moveAmount and tweens it back with
 * DOTween, optionally fading it in through a CanvasGroup. Both tweens share the same ease,
 * duration and delay, so they run together.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AnimateUiElement:MonoBehaviour
{
	
	public enum AnimType{SWIPE_FROM_LEFT,SWIPE_FROM_BOTTOM};

	public bool isFade;
	public AnimType animType;
	public Ease ease = Ease.InOutQuad;
	public float animTime = 0.5f;
	public float delay;
	public float moveAmount = 100;

	private Vector2 originalAnchoredPosition ;
	private void OnEnable()
	{
		// The position held at the moment of enabling is the tween's target, so it is read again
		// on every enable.
		originalAnchoredPosition = transform.GetComponent<RectTransform> ().anchoredPosition;
		if(animType == AnimType.SWIPE_FROM_BOTTOM)
		{
			// Starts moveAmount below the resting y and slides back to it.
			transform.GetComponent<RectTransform> ().anchoredPosition -= new Vector2(0,moveAmount);
			// Only y is tweened. With y 0 and moveAmount 100, the element jumps to -100, waits
			// delay seconds, then eases back to 0 over animTime.
			transform.GetComponent<RectTransform>().DOAnchorPosY(originalAnchoredPosition.y,animTime).SetEase(ease).SetDelay(delay);
		}
		if(animType == AnimType.SWIPE_FROM_LEFT)
		{
			// Starts moveAmount to the left of the resting x and slides back to it.
			transform.GetComponent<RectTransform> ().anchoredPosition -= new Vector2(moveAmount,0);
			transform.GetComponent<RectTransform>().DOAnchorPosX(originalAnchoredPosition.x,animTime).SetEase(ease).SetDelay(delay);
		}
		if(isFade)
		{
			// A CanvasGroup is added when absent so that one alpha covers the element and all its
			// children.
			if (gameObject.GetComponent<CanvasGroup>() == null)
				gameObject.AddComponent<CanvasGroup> ();
			// Alpha drops to 0 at once, keeping the element hidden during the delay.
			gameObject.GetComponent<CanvasGroup> ().alpha = 0;
			gameObject.GetComponent<CanvasGroup> ().DOFade (1, animTime).SetEase (ease).SetDelay (delay);
		}
	}

	void Start ()
	{
	}
}
