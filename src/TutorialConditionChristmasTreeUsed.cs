/*
 * Tutorial step that completes when the player's Christmas tree reports a decoration used. Begin
 * subscribes to the tree, and End unsubscribes if one was found.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class TutorialConditionChristmasTreeUsed : TutorialCondition {

    public const string Name = "NY/ChristmasTreeUseDecor";

    EntityChristmasTree  tree;

    public TutorialConditionChristmasTreeUsed() {
    }

    protected override void Begin() {
        tree = Player.Current.Entities.GetEntity<EntityChristmasTree>();
        tree.OnDecorationUsed += OnDecorUsed;
    }

    protected override void End() {
        if (tree != null) { tree.OnDecorationUsed -= OnDecorUsed; }
    }

    void OnDecorUsed (ItemCraftData _itemCraftData) {
        Complete();
    }
}
