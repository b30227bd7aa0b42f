/*
 * Turns each target entity back into a finished builder at the same spot, and that builder carries
 * the entity's serialized state.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionPackEntity : TutorialAction
{
    public const string Name = "Entities/Pack";

    #region Tutorial

    protected override void Begin()
    {
        foreach (EntityBase target in Owner.Targets)
        {
            if (target == null) continue;
            PackEntity(target);
        }

        Complete();
    }

    void PackEntity(EntityBase _entity)
    {
        // Position and data are read before Destroy. The new builder is then placed there with its
        // build timer completed and the saved JSON attached.
        Vector3 position = _entity.ViewObjectWorldPosition;
        JsonObject data = _entity.Serialize();
        _entity.Destroy(false, true);
        EntityBuilder build = EntityBuilder.CreateStatic(_entity.EntityData, position, false);
        build.BuildTimerComplete();
        build.JSONData = data;
    }

    #endregion
}
