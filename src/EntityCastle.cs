/*
 * After the player loads, attaches a first-selection check that returns false for a castle whose
 * area is unlocked but whose level is above the player's.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityCastle : EntityStatic {

    private void Awake () {
        Player.OnAfterLoaded += Player_OnAfterLoaded;
    }

    void Player_OnAfterLoaded (Player arg1, bool arg2) {
        GetData<ComponentMapObjectData>().OnSelectFirst += EntityCastle_OnSelectFirst;
    }

    /// <summary>
    /// Example: castle level 5, player level 3, area unlocked gives SoaringText 5 and returns
    /// false. A locked area or a missing Castle child returns true.
    /// </summary>
    bool EntityCastle_OnSelectFirst (bool arg1) {
        var castle = ViewGameObject.GetComponentInChildren<Castle>();
        if (castle != null) {
            if (AreaManager.GetArea(castle.AreaIndex).Unlocked) {
                if (Player.Current.level < castle.Level) {
                    SoaringText.instance.Init(castle.Level, 1f);
                    return false;
                }
            }
        }
        return true;
    }
}
