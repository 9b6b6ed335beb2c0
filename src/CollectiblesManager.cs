/*
 * Keeps the names of collected collectibles and drives the collectibles panel and gift box.
 * OpenPanel marks each Collectible child as locked or unlocked, by whether its object name is in
 * the list. OpenGiftBox picks one still-locked name at random, spends a gift, saves and refreshes
 * the panel. Object names double as cubimal atlas sprite names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Collectibles panel. A gift box caught in a level or won from a chest opens here and unlocks one
/// collectible that is not collected yet; its image comes from the cubimal atlas by its name.
/// </summary>
public class CollectiblesManager : MonoBehaviour
{
    /// <summary>
    /// Object names in unlock order; OpenGiftBox only adds a name that is not yet present.
    /// </summary>
    public List<string> collectedCollectibles = new List<string>();

    public Transform collectiblesParentTransform;
    public GameObject boxOpenPanelGo;
    public Image boxOpenCollectibleImage;

    public void OpenPanel()
    {
        foreach (Transform _tempCurrentElement in collectiblesParentTransform)
        {
            Collectible _tempCollectible = _tempCurrentElement.GetComponent<Collectible>();
            // Children without a Collectible are ignored.
            if (_tempCollectible == true)
            {
                if (collectedCollectibles.Contains(_tempCollectible.name))
                {
                    // The real sprite is set only for unlocked entries.
                    _tempCollectible.collectibleImage.sprite = GameManager.instance.cubimalAtlas.GetSprite(_tempCollectible.name);
                    _tempCollectible.SetUnlocked();
                }
                else
                {
                    _tempCollectible.SetLocked();
                }
            }
        }
    }

    public void OpenGiftBox()
    {
        AudioManager.instance.Click();
        // With no unopened gifts, nothing changes beyond the click sound.
        if (GameManager.instance.notOpenedGifts <= 0)
        {
            return;
        }
        List<string> lockedCollectibles = new List<string>();
        foreach (Transform _tempCurrentElement in collectiblesParentTransform)
        {
            if (_tempCurrentElement.GetComponent<Collectible>() == true && !collectedCollectibles.Contains(_tempCurrentElement.name))
            {
                lockedCollectibles.Add(_tempCurrentElement.name);
            }
        }
        if (lockedCollectibles.Count == 0)
        {
            // When every collectible is collected, the gift is kept, not spent.
            return;
        }
        // Integer Random.Range excludes its upper bound, so with 3 locked names the index is 0, 1
        // or 2.
        string unlocked = lockedCollectibles[Random.Range(0, lockedCollectibles.Count)];
        GameManager.instance.notOpenedGifts--;
        collectedCollectibles.Add(unlocked);
        // Saved right after the gift is spent and the name is added.
        GameManager.instance.SaveGame();
        boxOpenCollectibleImage.sprite = GameManager.instance.cubimalAtlas.GetSprite(unlocked);
        // Refreshes the panel so the new collectible shows as unlocked.
        OpenPanel();
        GameManager.instance.ShowTransformWithAnimation(boxOpenPanelGo, 3);
    }

    public void CloseGiftBoxPanel()
    {
        AudioManager.instance.Click();
        GameManager.instance.HideTransformWithAnimation(boxOpenPanelGo, 3);
    }
}
