/*
 * Shows one level's chest marker as opened or closed by toggling its two objects.
 */
using UnityEngine;

public class ChestRewardUi : MonoBehaviour
{
    public int level;
    public GameObject openedGo;
    public GameObject closedGo;

    public void SetToOpened()
    {
        openedGo.SetActive(true);
        closedGo.SetActive(false);
    }

    public void SetToClosed()
    {
        openedGo.SetActive(false);
        closedGo.SetActive(true);
    }
}
