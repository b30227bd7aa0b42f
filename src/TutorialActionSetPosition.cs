/*
 * Moves target entities to Position, optionally relative to the first target, and each gets its
 * own random offset from RandomOffset.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSetPosition : TutorialAction
{
    public const string Name = "Entities/SetPosition";
    [Tooltip("Дополнительное случайное смещение относительно итоговой точки")] public Vector3 RandomOffset = Vector3.zero;
    [Tooltip("Если истина - позиция будет выставлена относительно первой сущности в целях")] public bool FirstEntityAsRoot;
    [VectorPositioner] public Vector3 Position;

    #region Tutorial

    protected override void Begin()
    {
        Vector3 root;
        int startIndex;
        // Relative mode needs at least two targets, and the first is the anchor and is not moved.
        // With one target, Position is used as an absolute position.
        if (FirstEntityAsRoot && Owner.Targets.Count > 1)
        {
            root = Owner.Targets[0].ViewObjectWorldPosition;
            startIndex = 1;
        }
        else
        {
            root = Vector3.zero;
            startIndex = 0;
        }

        for(int i = startIndex; i < Owner.Targets.Count; i++)
        {
            // With the anchor at (10,0,0) and Position (2,0,0), each other target lands near
            // (12,0,0).
            Owner.Targets[i].ViewObjectWorldPosition = root + Position + Extensions.RandomXYZ(RandomOffset, -0.5f, 0.5f);
        }

        Complete();
    }
    #endregion
}
