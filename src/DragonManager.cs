using UnityEngine;

public class DragonManager : MonoBehaviour
{
    public GameObject dragonPrefabGo;

    /// <summary>
    /// Dragons fly in the butterfly container, where the hammer bonus looks for them.
    /// </summary>
    public void SpawnDragon()
    {
        GameObject _tempDragon = Instantiate(dragonPrefabGo, GameManager.instance.butterflyManager.butterflyContainerTransform);
        _tempDragon.GetComponent<Dragon>().StartFlying();
    }
}
