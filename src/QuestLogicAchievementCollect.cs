/*
 * Quest logic that completes as soon as the player collects any achievement reward. It keeps an
 * IsTaken flag, saved under the "d" key, so a restored quest completes at start. It asks to be
 * abandoned when AbandonIfNoRewardsActive is set and GetDoneAchievementLevel returns a negative
 * value.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;
public class QuestLogicAchievementCollect : QuestLogic {

    public const string Name = "Quests/AchievementCollect";

    public bool IsTaken {
        get; private set;
    }
    public bool AbandonIfNoRewardsActive = false;

    protected override void OnQuestBegin() {
        Mimenia.SDK.Player.Current.Achievements.OnGotReward += RewardTaken;
    }
    protected override void OnEnd() {
        Mimenia.SDK.Player.Current.Achievements.OnGotReward -= RewardTaken;
    }

    public override bool ShouldAbandon() {
        return AbandonIfNoRewardsActive 
            && Mimenia.SDK.Player.Current.Achievements.GetDoneAchievementLevel() < 0;
    }

    /// <summary>
    /// Any achievement counts; the argument is not checked.
    /// </summary>
    void RewardTaken(Mimenia.SDK.Quests.Achievement _achievement) {
        IsTaken = true;
        Complete();
    }

    protected override void OnStart() {
        if (IsTaken)
            Complete();
        else {
            // Detaching before attaching means a repeated start leaves one subscription.
            Mimenia.SDK.Player.Current.Achievements.OnGotReward -= RewardTaken;

            Mimenia.SDK.Player.Current.Achievements.OnGotReward += RewardTaken;
        }
    }

    public override QuestActions.Objective GetObjectivesInfo() {
        return new QuestActions.Objective(this, "QuestAchievementCollect".Localize(), Mimenia.SDK.Player.Current.Achievements.AchievementBuildingType.icon, IsTaken);
    }

    /// <summary>
    /// Highlights the achievement building only when it exists.
    /// </summary>
    public override void Show() {
        var obj = Mimenia.SDK.Player.Current.Achievements.AchievementBuilding;
        if (obj != null)
            ShowObject(obj.gameObject);
    }

    public override JsonObject Serialize() {
        var data = base.Serialize();
        data["d"] = IsTaken;
        return data;
    }

    public override void Deserialize(JsonObject _data) {
        base.Deserialize(_data);
        IsTaken = JSONHelper.Get<bool>(_data, "d");
    }
}
