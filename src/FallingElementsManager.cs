/*
 * Creates falling pickups by instantiating the shared prefab under the active-elements container,
 * moving it into place and calling Init, a call that must follow each Instantiate.
 * CreateFallingElement is the path for broken bricks. It returns early near the end of a level or
 * when enough elements are already falling, then builds a weighted pool from the current game
 * state, rolls the drop chance and adjusts the pick. The other two methods skip those checks and
 * spawn either a chosen type or one of a fixed set of unwelcome types.
 */
using UnityEngine;

/// <summary>
/// Spawns falling elements. The weighted randomizer's integer keys are FallingElementType values.
/// </summary>
public class FallingElementsManager : MonoBehaviour {

    /// <summary>
    /// Chooses only from unwelcome types: SMALLER and REVERSE at weight 2 each, and FASTER at
    /// weight 1. That gives 40%, 40% and 20%.
    /// </summary>
    public void CreateBadFallingElement(Vector3 _position) {
        var shuffler = new Weighted_Randomizer.DynamicWeightedRandomizer<int>();
        shuffler.Add((int)FallingElement.FallingElementType.SMALLER, 2);
        shuffler.Add((int)FallingElement.FallingElementType.REVERSE, 2);
        shuffler.Add((int)FallingElement.FallingElementType.FASTER, 1);
        GameObject go = Instantiate(GameManager.instance.fallingElementPrefab, GameManager.instance.activeElementsContainer.transform);
        go.transform.position = _position;
        go.GetComponent<FallingElement>().Init((FallingElement.FallingElementType)shuffler.NextWithReplacement());
    }

    /// <summary>
    /// Performs no limits or checks and accepts any type, including TIME, which
    /// CreateFallingElement never offers.
    /// </summary>
    public void CreateSelectedFallingElement(Vector3 _position, FallingElement.FallingElementType _fallingElementType)
    {
        GameObject go = Instantiate(GameManager.instance.fallingElementPrefab, GameManager.instance.activeElementsContainer.transform);
        go.transform.position = _position;
        go.GetComponent<FallingElement>().Init(_fallingElementType);
    }

    public void CreateFallingElement(GameObject brickGameObject) {
        
        // Drops stop once two or fewer bricks are left: with 50 bricks and 48 killed, 48 <= 48
        // holds and the method returns.
        if(GameManager.instance.currentLevelBrickCount - 2 <= GameManager.instance.currentLevelKilledBrickCount)
        {
            return;
        }
        if (GameManager.instance.activeFallingElements.Count >= GameManager.instance.maxActiveFallingElements)
        {
            return;
        }


        // A fresh pool is built on each call, so the weights always reflect the current state.
        // With every condition met the weights add up to 150, so a coin comes up 20 times in 150,
        // about 13%.
        var shuffler = new Weighted_Randomizer.DynamicWeightedRandomizer<int>();
        shuffler.Add((int)FallingElement.FallingElementType.COIN, 20);
        
        if(GameManager.instance.activeBalls.Count <= 4)
        {
            shuffler.Add((int)FallingElement.FallingElementType.MULTIBALL, 15);
        }

        // A full shield is offered only when no shield is up; each half is offered unless the full
        // shield or that same half is active.
        if (!GameManager.instance.isShieldBonusActive && !GameManager.instance.isHalfLeftShieldBonusActive && !GameManager.instance.isHalfRightShieldBonusActive)
        {
            shuffler.Add((int)FallingElement.FallingElementType.SHIELD, 10);
        }
        if (!GameManager.instance.isShieldBonusActive && !GameManager.instance.isHalfLeftShieldBonusActive)
        {
            shuffler.Add((int)FallingElement.FallingElementType.SHIELD_LEFT, 10);
        }
        if (!GameManager.instance.isShieldBonusActive && !GameManager.instance.isHalfRightShieldBonusActive)
        {
            shuffler.Add((int)FallingElement.FallingElementType.SHIELD_RIGHT, 10);
        }
        shuffler.Add((int)FallingElement.FallingElementType.MAGNET, 10);
        // BIGGER is left out at the maximum paddle width and SMALLER at the minimum; between the
        // two limits both are offered.
        if(GameManager.instance.paddleGO.GetComponent<SpriteRenderer>().size.x < GameManager.instance.paddleMaxSizeX)
        {
            shuffler.Add((int)FallingElement.FallingElementType.BIGGER, 10);
        }
        if(GameManager.instance.paddleGO.GetComponent<SpriteRenderer>().size.x > GameManager.instance.paddleMinSizeX)
        {
            shuffler.Add((int)FallingElement.FallingElementType.SMALLER, 10);
        }
        if(GameManager.instance.lifes < GameManager.instance.maxLifes)
        {
            shuffler.Add((int)FallingElement.FallingElementType.LIFE, 3);
        }
        shuffler.Add((int)FallingElement.FallingElementType.FIREBALL, 4);
        shuffler.Add((int)FallingElement.FallingElementType.ROCKET, 3);

        if (!GameManager.instance.isGiftDroppedAtCurrentLevel)
        {
            shuffler.Add((int)FallingElement.FallingElementType.GIFT, 3);
        }
        shuffler.Add((int)FallingElement.FallingElementType.FASTER, 10);
        shuffler.Add((int)FallingElement.FallingElementType.SLOWER, 10);
        shuffler.Add((int)FallingElement.FallingElementType.REVERSE, 2);
        shuffler.Add((int)FallingElement.FallingElementType.EXPLOSIVE, 2);
        shuffler.Add((int)FallingElement.FallingElementType.MEGA_COIN, 1);
        shuffler.Add((int)FallingElement.FallingElementType.BIGGER_BALL, 10);
        shuffler.Add((int)FallingElement.FallingElementType.HAMMER, 5);
        shuffler.Add((int)FallingElement.FallingElementType.RAINBOW, 2);




        // Range(0, 100) gives 0 to 99 and the test uses <=, so a percentage of 25 passes on 26 of
        // the 100 values.
        int random = UnityEngine.Random.Range(0, 100);
        if (random <= GameManager.instance.GetfallingElementDropPercentage())
        {
            FallingElement.FallingElementType fallingElementType = (FallingElement.FallingElementType)shuffler.NextWithReplacement();
            if (fallingElementType == FallingElement.FallingElementType.MULTIBALL)
            {
                // A multiball chosen by the pool resets the count of bricks killed without one.
                GameManager.instance.currentLevelKilledBricksWithoutMultiballBonus = 0;
            }
            // After more than 30 such kills, the pick is forced to MULTIBALL as long as no more
            // than four balls are in play.
            if(GameManager.instance.currentLevelKilledBricksWithoutMultiballBonus > 30&& GameManager.instance.activeBalls.Count <= 4)
            {
                fallingElementType = FallingElement.FallingElementType.MULTIBALL;
            }
            // This check runs last, so even a forced MULTIBALL becomes a coin when one is already
            // falling; coins may fall in any number.
            if (fallingElementType != FallingElement.FallingElementType.COIN && GameManager.instance.activeFallingElements.Contains(fallingElementType))
            {
                fallingElementType = FallingElement.FallingElementType.COIN;
            }
            GameObject go = Instantiate(GameManager.instance.fallingElementPrefab, GameManager.instance.activeElementsContainer.transform);
            go.transform.position = brickGameObject.transform.position;
            go.GetComponent<FallingElement>().Init(fallingElementType);
            if (fallingElementType == FallingElement.FallingElementType.GIFT)
            {
                // Keeps GIFT out of later pools for the rest of the level.
                GameManager.instance.isGiftDroppedAtCurrentLevel = true;
            }

        }
    }

}
