/*
 * Pools floating coin-catch texts kept as children of coinCatchPoolTransform, all deactivated at
 * start. Each spawn takes the first inactive child, shows it on the main canvas and floats it
 * upward. If every child is active, nothing is shown.
 */
using DG.Tweening;
using UnityEngine;

public class PoolManager:MonoBehaviour
{
	public Transform coinCatchPoolTransform;
	void Start ()
	{
		foreach(Transform child in coinCatchPoolTransform)
		{
			child.gameObject.SetActive (false);
		}
	}
	public void SpawnCoinCatchText(Vector3 _position,string _text)
	{
		foreach(Transform child in coinCatchPoolTransform)
		{
			if (!child.gameObject.activeSelf)
			{
				child.SetParent(GameManager.instance.mainCanvasGO.transform);
				child.transform.position = _position;
				child.GetComponent<CoinCatch>().SetText(_text);
				child.gameObject.SetActive(true);
				// Moves up 60 units over one second, then deactivates and returns to the pool so
				// it can be reused.
				child.GetComponent<RectTransform>().DOLocalMoveY(child.transform.localPosition.y+60, 1).OnComplete(()=>
					{
						child.gameObject.SetActive(false);
						child.SetParent(coinCatchPoolTransform);
					});
				break;
			}
		}
	}
}
