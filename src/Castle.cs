/*
 * On scene start, spawns the quest characters at fixed positions near the castle and picks the
 * castle's damage animation from quest progress. Until the final quest is complete, the sleeping
 * princess appears in the Waiting state. The prince also appears, searching, once the player has
 * reached Level and the first quest is still open.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class Castle : MonoBehaviour
{
    private Animator animator;

    [SerializeField]
    private EntityData sleepingPrincess;
    [SerializeField]
    private EntityData princeData;

    [SerializeField]
    public int AreaIndex = 1;
    [SerializeField]
    public int Level = 7;

    private void Awake()
    {
        var quests = Player.Current.Quests.QuestsCharacter.Quests;
        animator = GetComponent<Animator>();

        if (!Player.Current.Quests.IsComplete(quests[quests.Length - 1]))
        {
            Vector3 test = new Vector3(1.8f, 0f, 4.1f);

            var sleeping = EntityBase.Create(sleepingPrincess, test);
            sleeping.ViewObjectCreate();
            sleeping.StateChange(EntityState.Waiting);

            if (Player.Current.level >= Level && !Player.Current.Quests.IsComplete(quests[0]))
            {
                test = new Vector3(0.7f, 0f, 8.5f);

                var prince = EntityBase.Create(princeData, test);
                prince.ViewObjectCreate();
                prince.StateChange(EntityState.Searching);
            }
        }

        // Scans from the second-to-last quest downward, so the highest completed one wins; for
        // example, with four quests and index 2 complete, it plays broken_3 at once.
        for (int i = quests.Length - 2; i >= 0; i--)
        {
            if (Player.Current.Quests.IsComplete(quests[i]))
            {
                animator.CrossFade("broken_" + (i + 1), 0);
                break;
            }
        }
    }
}
