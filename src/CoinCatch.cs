/*
 * Holds a UI Text label whose content SetText replaces.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CoinCatch : MonoBehaviour
{
    public Text text;

    public void SetText(string _text)
    {
        text.text = _text;
    }
}
