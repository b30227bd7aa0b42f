using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// A building found in ruins that the player repairs: the repair recipe (the job queue's recipe
/// for experience, else its first one) is paid, runs as a job, and its finish makes the building
/// repaired. A final tap on the finished repair claims the job's drop, opens the tent put over the
/// building (TentGenerator) and then shows it whole (Build).
/// </summary>
public class EntityRepairable : EntityStatic, EntityDatabase.IUnlockable, TentGenerator.ITent {
    /// <summary>
    /// Raised once for any repairable when it becomes repaired.
    /// </summary>
    public static event Action<EntityBase> OnEntityRepaired;

    /// <summary>
    /// Raised when the building becomes repaired, and again once the repair is finished
    /// (IsRepairing false).
    /// </summary>
    public event Action<EntityDatabase.IUnlockable> OnRepaired;
    /// <summary>
    /// Raised when a repair starts (true): the tent goes up.
    /// </summary>
    public event Action<bool> OnConfirm;
    /// <summary>
    /// Raised when the tent opens over the repaired building.
    /// </summary>
    public event Action OnBoxOpen;
    public virtual event Action OnFinalClick;

    protected bool isRepaired;
    private ComponentAnimatorData anim;

    public ComponentJobQueueData Job { get; protected set; }
    /// <summary>
    /// What the repair costs (Components), takes (Time) and needs (Level).
    /// </summary>
    public ItemCraftData RepairInfo { get; protected set; }
    /// <summary>
    /// The area the building stands in, looked up on a tap.
    /// </summary>
    public Area Area { get; protected set; }

    protected ComponentAnimatorData Anim {
        get { return anim ?? (anim = GetData<ComponentAnimatorData>()); }
    }

    public bool IsRepaired {
        get { return isRepaired; }
        set {
            if (isRepaired == value) {
                return;
            }
            isRepaired = value;
            if (Anim != null) {
                Anim.SetBool("IsRepaired", value);
            }
            if (value) {
                OnRepaired.Execute(this);
                OnEntityRepaired.Execute(this);
            }
        }
    }

    /// <summary>
    /// The repair job is running, or its drop has not been claimed yet.
    /// </summary>
    public bool IsRepairing {
        get { return Job != null && (Job.GotJob() || Job.GotDrop()); }
    }

    public int GetUnlockLevel() {
        return RepairInfo == null ? 0 : RepairInfo.Level;
    }

    protected override void Init() {
        base.Init();

        Job = GetData<ComponentJobQueueData>();
        if (Job != null) {
            Job.OnProduceFinish += (_data, _job) => { IsRepaired = true; };
            if (Job.Settings != null) {
                RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? Job.Settings.RecipeList.First(null);
            }
        }

        if (Map != null) {
            Map.IsClickableSet(this, true, 2);
            Map.OnSelectFirst += OnRepairSelect;
        }
    }

    /// <summary>
    /// Taps before the repair is over belong to the repair: finish it, show its progress, open a
    /// locked area, tell the level needed, or offer the repair. Afterwards taps go on.
    /// </summary>
    private bool OnRepairSelect(bool _isCurrent) {
        if (!_isCurrent || RepairInfo == null) {
            return !isRepaired;
        }

        if (IsRepairing) {
            if (Job.GotDrop()) {
                FinalClick();
            }
            else {
                WindowBase.Open<UIProgressInterface>().Open(this);
            }
            return true;
        }

        if (isRepaired) {
            return false;
        }

        Area = AreaManager.FindArea(ViewObjectPosition);
        int level = Mathf.Max(Area == null ? 0 : Area.Level, RepairInfo.Level);
        if (Area != null && !Area.Unlocked) {
            if (Area.IsClickable) {
                AreaManager.instance.Activate(Area.Index);
                GUIManager.Instance.OnAreaSelect(Area);
            }
            return true;
        }

        if (Player.level < level) {
            SoaringText.instance.Init(level, 1f);
            return true;
        }

        // The entry's data names the repair window of its kind (the port's ship); others take the boat's.
        if (EntityData.GetValue<string>("repairWindow") == nameof(UIRepairShip)) {
            GUIManager.Instance.OpenWindow<UIRepairShip>();
            UIRepairShip.Show(RepairInfo.Components, () => TryRepair(false), StatisticTag.RECIPE, ViewGameObject);
        }
        else {
            UIRepairBoatInterface.Show(RepairInfo.Components, () => TryRepair(false));
        }
        return true;
    }

    /// <summary>
    /// Starts the repair: with _isPaid the price was already taken, otherwise it is paid now
    /// (asking for a shortfall). True when the repair job started at once.
    /// </summary>
    public bool TryRepair(bool _isPaid) {
        if (isRepaired || IsRepairing || RepairInfo == null || Job == null) {
            return false;
        }
        if (_isPaid || RepairInfo.Components == null || RepairInfo.Components.Count == 0) {
            return StartRepair();
        }
        if (Player.Items.RemoveItems(RepairInfo.Components, ViewGameObject, StatisticTag.RECIPE)) {
            return StartRepair();
        }
        Payment.Pay(RepairInfo.Components, StatisticTag.RECIPE, () => StartRepair(), null, ViewGameObject);
        return false;
    }

    private bool StartRepair() {
        if (Job.AddJob(RepairInfo) == null) {
            return false;
        }
        Map.Pump();
        OnConfirm.Execute(true);
        return true;
    }

    /// <summary>
    /// Claims the repair's drop and opens the tent; without a tent the building shows at once.
    /// </summary>
    private void FinalClick() {
        if (!Job.ClaimDropAll()) {
            return;
        }
        IsRepaired = true;
        OnFinalClick.Execute();
        if (ViewObject == null || ViewObject.GetComponent<TentGenerator>() == null) {
            Build();
        }
    }

    /// <summary>
    /// The tent has opened: the repaired building stands.
    /// </summary>
    public void Build() {
        OnBoxOpen.Execute();
        OnRepaired.Execute(this);
    }

    protected override void OnViewEnable() {
        base.OnViewEnable();
        if (Anim != null) {
            Anim.SetBool("IsRepaired", isRepaired);
        }
    }

    public override JsonObject Serialize() {
        var data = base.Serialize();
        if (data != null && isRepaired) {
            data["rp"] = true;
        }
        return data;
    }

    public override void Deserialize(JsonObject _data) {
        base.Deserialize(_data);
        IsRepaired = JSONHelper.Get(_data, "rp", false);
    }
}
