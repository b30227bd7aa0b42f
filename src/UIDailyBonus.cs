/*
 * Shows the daily-bonus window for an EntityDaily. Open(EntityBase) checks the player's level and
 * any required quest before storing the entity and opening the window. OnOpen falls back to the
 * player's own EntityDaily, fills the reward list through a coroutine, and switches the text and
 * buttons on whether the bonus is already collected. Closing the window collects the bonus, so
 * both buttons just call Close, and entityDaily is cleared after each close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class UIDailyBonus : WindowBase
{
    [SerializeField]
    GUIList daysList;
    [SerializeField]
    StringLocale messageTake = "daily_text";

    [SerializeField]
    StringLocale messageComplete = "daily_text_complete";

    [SerializeField]
    Button takeButton, closeButton;

    [SerializeField]
    Text descriptionText;


	EntityDaily entityDaily;
    public static UIDailyBonus Instance;
    protected override void Awake()
    {
        Instance = this;
        takeButton.onClick.AddListener(Close);
        closeButton.onClick.AddListener(Close);
        base.Awake();

        // Only active transforms under the parent are searched; the first one named
        // salePercentText gets its label replaced, and the return stops the search there.
        Transform[] children = transform.parent.GetComponentsInChildren<Transform>();

        for (int i = 0; i < children.Length; i++)
        {
            if (children[i].name == "salePercentText")
            {
                children[i].GetComponent<Text>().text = "超级奖励";
                return;
            }
        }
    }

    public override bool Open(EntityBase _entity)
	{
		EntityDaily daily = _entity as EntityDaily;
		if(daily == null)
		{
			return false;
        }
        if (_entity.Player.level < daily.LevelRequired)
        {
            // When the level is too low, the required level is shown as floating text instead of
            // opening the window.
            SoaringText.instance.Init(daily.LevelRequired, 1);
            return false;
        }
        // A negative QuestRequired means no quest is needed; otherwise that quest must be in
        // progress or complete.
        if (daily.QuestRequired >= 0 && (_entity.Player.Quests.IsPlayingOrComplete(QuestDatabase.Instance[daily.QuestRequired]) == false))
            return false;
        
        // entityDaily is set before Open() so that OnOpen finds it, and it is reset if the window
        // fails to open.
        entityDaily = daily;
		if(!Open())
        {
            entityDaily = null;
            return false;
        }

		return true;
	}
	
	public override void OnOpen()
	{
		if(entityDaily == null)
			entityDaily = Player.Current.Entities.GetEntity<EntityDaily>();

		if(entityDaily == null)
		{
			Close();
			return;
		}
        takeButton.onClick.AddListener(Close);
        LoadData();
		descriptionText.text = entityDaily.IsCollected ? messageComplete : messageTake;
		takeButton.transform.parent.gameObject.SetActive(!entityDaily.IsCollected);
		closeButton.gameObject.SetActive(entityDaily.IsCollected);
	}
	
	public override void OnClose()
	{
		daysList.Clear();
		if(entityDaily == null)
			return;
		if(!entityDaily.IsCollected)
		{
			// For a bonus that is still uncollected, the camera zooms in and follows the daily
			// entity's view before DoCollect runs.
			GameCamera.instance.Zoom(GameCamera.ZoomLevel.CLOSE);
			GameCamera.instance.Follow(entityDaily.ViewObjectTransform); 
		}
		
		CollectAll();
		entityDaily = null;
	}
	

	private void LoadData()
	{
		Item[] rewards = entityDaily.BonusList;

		StopAllCoroutines();
		StartCoroutine(LoadDays(rewards));
	}
	
	IEnumerator LoadDays(Item[] _rewards)
	{
		if(entityDaily == null)
		{
			Debug.LogError("EntityDaily is null");
			Close();
			yield break;
		}
		
		int currentDay = entityDaily.BonusPosition;
		
		// The short wait moves the list filling to a later frame than OnOpen.
		yield return new WaitForSeconds(0.01f);
		
		for(int i = 0; i < _rewards.Length; ++i)
		{
            DayItemPrefab item = (DayItemPrefab)daysList.getElement(i);
			// Only the last reward passes enabledBg true; with five rewards that is index 4, so
			// its background follows the future-day rule in DayItemPrefab.Init.
			item.Init(_rewards[i], i, currentDay, i == _rewards.Length - 1);
		}

		yield return null;
	}

	private void CollectAll()
	{
		entityDaily.DoCollect();
	}
	
	public struct Bonus
	{
		public int Coins, Gems;
		public Bonus(int _coins, int _gems){Coins = _coins; Gems = _gems;}
	}
}
