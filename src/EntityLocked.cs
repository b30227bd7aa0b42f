/*
 * Whenever this entity is selected first on the map, shows the localized LockedMessage and returns
 * true.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;

public class EntityLocked : EntityStatic {

    public string LockedMessage = "comingsoon";

    protected override void Init () {
        base.Init();
        Map.OnSelectFirst += _isCurrent => {
            SoaringText.instance.Init(LockedMessage.Localize());
            return true;
        };
    }
}
