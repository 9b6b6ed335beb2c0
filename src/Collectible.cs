using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows either the lock or the collectible image, never both at once.
/// </summary>
public class Collectible : MonoBehaviour
{
    public GameObject lockImageGo;
    public GameObject collectibleImageGo;
    public Image collectibleImage;

    public void SetUnlocked()
    {
        lockImageGo.SetActive(false);
        collectibleImageGo.SetActive(true);
    }

    public void SetLocked()
    {
        lockImageGo.SetActive(true);
        collectibleImageGo.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
