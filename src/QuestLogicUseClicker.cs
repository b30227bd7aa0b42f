/*
 * Quest step that counts clicks on clickers whose group index is listed in ClickerTypes and
 * completes once the count reaches Count. It listens to ClickerManager.OnClicked from quest begin
 * until OnEnd, saves progress under "p", and builds the objective text and the on-screen pointer
 * to a matching clicker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestLogicUseClicker : QuestLogic
{
    public const string Name = "Quests/UseClicker";
    public const string Description = "Использовать кликеры указанных типов нужное число раз";

    public List<int> ClickerTypes = new List<int>();
    public int Count = 10;
    public Sprite Icon;
    public StringLocale ClickerName = "Clickers";
    public StringLocale ClickerHint = string.Empty;

    private int progress;

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();

        ClickerManager.OnClicked += OnClick;
    }

    protected override void OnStart()
    {
        // Covers progress restored from a save: for example, p = 10 with Count 10 completes at
        // start without waiting for a click.
        if (progress >= Count)
        {
            Complete();
        }
    }

    protected override void OnEnd()
    {
        ClickerManager.OnClicked -= OnClick;
    }

    private bool OnClick(ClickerManager.ClickerGroup _clickerGroup, object _element, GameObject _gameObject)
    {
        if (ClickerTypes.IndexOf(_clickerGroup.index) < 0)
        {
            return true;
        }

        // Complete runs before onProgressUpdate here, so listeners hear about the last step after
        // completion.
        if (++progress >= Count)
        {
            Complete();
        }

        onProgressUpdate.Execute();

        return true;
    }

    public override JsonObject Serialize()
    {
        var dict = base.Serialize();

        dict["p"] = progress;

        return dict;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        progress = JSONHelper.Get<int>(_data, "p");
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        // The configured hint wins when its tag is set; otherwise the hint comes from the first
        // drop item of the first clicker type.
        string hint = !string.IsNullOrEmpty(ClickerHint.Tag) ? (string)ClickerHint : null;
        if (hint == null)
        {
            var drop = ToolsDropper.GetAllDropItems(ClickerTypes.Get(0));
            if (drop != null && drop.Length > 0)
            {
                hint = GetItemHint(drop[0].Data);
            }
        }

        return new QuestActions.Objective(this, Language.Get("QuestUseClicker") + ": " + ClickerName.Tag.CapitalLocalize(), hint, Icon, progress, Count);
    }

    public override void Show()
    {
        if (ClickerManager.Instance == null) return;

        var instances = ClickerManager.Instance.GetGroupEntities(ClickerTypes, true);
        // If the first query finds nothing, the second one is tried; if both are empty, the
        // template whose Index equals the first clicker type starts its appear timer instead.
        if (instances.Count == 0)
        {
            instances = ClickerManager.Instance.GetGroupEntities(ClickerTypes, false);
        }

        if (instances.Count > 0)
        {
            ShowObject(instances);
        }
        else
        {
            var temp = ClickerManager.Instance.temps.Find(x => x.Index == ClickerTypes[0]);

            StartCoroutine(ClickerManager.Instance.ShowAppearTimer(temp));
        }
    }
}
