/*
 * Shows bubbles over the current targets: either the standard icon bubble or an instance of a
 * custom prefab that lives for Time seconds. Entity targets are handled before UI targets.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionShowBubble : TutorialAction
{
    public const string Name = "Visual/Bubble";
    [Tooltip("Иконка для показа стандартного иконного пузырька")]
    public Sprite          Icon;

    [Header("Нестандартный пузырек. Icon игнорируются когда он указан")]
    public Bubble CustomBubble;

    [Tooltip("Если не проставлена - иконки появяться над всеми указанными целями")]
    public bool FirstTargetOnly = true;

    [Tooltip("Время жизни пузырька")]
    public float Time = 5f;

    protected override void Begin()
    {
        foreach (var entityBase in Owner.Targets)
        {
            // Entities without a view object are skipped and do not count as the first target.
            if (entityBase == null || entityBase.ViewObject == null)
            {
                continue;
            }

            ApplyBubble(entityBase.ViewObjectTransform);
            if (FirstTargetOnly)
            {
                Complete();
                return;
            }
        }
        // With FirstTargetOnly set, this loop is reached only when no entity received a bubble.
        foreach (var viewObject in Owner.UITargets)
        {
            ApplyBubble(viewObject.transform);
            if (FirstTargetOnly)
            {
                Complete();
                return;
            }
        }
        Complete();
    }

    private void ApplyBubble(Transform target)
    {
        if (CustomBubble == null)
        {
            Bubbles.ShowIcon(Bubbles.GetBubbleNode(target), Icon, Time);
        }
        else
        {
            var bubbleGroup = Bubbles.ShowCustom(Bubbles.GetBubbleNode(target), Bubbles.BPrefab(CustomBubble.gameObject));
            // A custom bubble is removed by a delayed Destroy, because only the icon call takes
            // the lifetime.
            Object.Destroy(bubbleGroup.gameObject, Time);
        }
    }
}
