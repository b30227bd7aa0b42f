/*
 * Holds the inspector settings for a tile mining grid: grid size, block and ore types with spawn
 * weights, damage sprites and the available tools. OnValidate numbers block and ore types by array
 * position, so the id-based equality on TypeBase matches each entry's index. Ore types turn into
 * item lists through the item or task databases. Each Tool builds its ToolLogic subclass on first
 * use; the logic picks target tiles on an EntityMine, requires that they include a block, raises
 * the static OnToolUsed event and then hits them with the tool's damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;


public class EntityMineSettings : MonoBehaviour
{
	[Header ("Сетка")]
	[Tooltip ("Ширина сетки")]
	public int GridWidth = 7;
	[Tooltip ("Высота сетки")]
	public int GridHeight = 7;
	[Tooltip ("Обзор будет снижаться чтобы на указанном уровне не было дыр в полу")]
	public int FloorLevel = 7;

	[Header ("Блоки")]
	[Tooltip ("Типы земли")]
	public BlockType[] TileTypes = new BlockType[0];
	[Tooltip ("Кадрый урона. Начиная с самого сильного.")]
	public Sprite[] DamageFrames = new Sprite[0];

	[Header ("Руда")]
	[Tooltip ("Типы руды")]
	public OreType[] OreTypes = new OreType[0];
	[Tooltip ("Шанс на спавн руды")]
	public float OreChance = 0.05f;

	[Header ("Инструменты")]
	[Tooltip ("Типы инструментов")]
	public Tool[] Tools = new Tool[0];


	/// <summary>
	/// Unity calls this in the editor when values change, so reordering or adding entries keeps
	/// every id equal to its current index.
	/// </summary>
	private void OnValidate ()
	{
		for (int i = TileTypes.Length - 1; i >= 0; i--)
			TileTypes [i].id = i;
		for (int i = OreTypes.Length - 1; i >= 0; i--)
			OreTypes [i].id = i;
	}



	[Serializable]
	public class TypeBase
	{
		[HideInInspector]
		public int id;
		[Tooltip ("Имя блока")]
		public string Name;
		[Tooltip ("Вес блока для определения шанса его выпадения. Выше вес - больше шанс")]
		public float Weight = 1;

		/// <summary>
		/// Only ids are compared, so two distinct instances with the same id are equal; the casts
		/// to object keep the null checks from calling this operator again.
		/// </summary>
		public static bool operator == (TypeBase _l, TypeBase _r)
		{
			if ((object)_l == null || (object)_r == null) return (object)_l == (object)_r;
			return _l.id == _r.id;
		}
		public static bool operator != (TypeBase _l, TypeBase _r)
		{
			return !(_l == _r);
		}
	}


	[Serializable]
	public class BlockType : TypeBase
	{
		[Tooltip ("Если истина - блок будет невидим")]
		public bool Transparent;
		[Tooltip ("Множитель для шанса руды в текущем блоке. 0 - руда в нём быть не может")]
		public float OreChanceMultiplier = 1f; 
		[Tooltip ("Прочность блока. Ломается при достижении 0")]
		public int HP = 1;
		[Tooltip ("Расширение блока. Если больше 0 - после создания блок начнёт расширяться во все стороны. Чем больше значение - тем сильнее он расширится")]
		public IntPair Expand = new IntPair (0, 0);
		[Tooltip ("Насколько расширение блока ослабляется при переходе на следующий блок")]
		public IntPair ExpandReduction = new IntPair (0, 0);
		[Tooltip ("Изображения. Центр и 4 стороны часовой стрелке, начиная с верха")]
		public Sprite[] Images = new Sprite[5];
	}


	[Serializable]
	public class OreType : TypeBase
	{
		public enum RewardType { Fixed, Random }
		[Tooltip ("Тип получаемого предмета")]
		public RewardType Type;
		public int DataID;
		[Tooltip ("Изображение закопаной руды")]
		public Sprite Image;
		[Tooltip ("Префаб выкопаной руды")]
		[FormerlySerializedAs("ToolPrefab")]
		public UIMineItem Prefab;


		/// <summary>
		/// Fixed yields one unit of the item at DataID. Random generates a quest from the task at
		/// DataID and collects the items of all its tasks, then all its rewards. Any other value
		/// returns null.
		/// </summary>
		public List<Item> GetItems ()
		{
			switch (Type)
			{
				case RewardType.Fixed:
					List<Item> l1 = new List<Item> ();
					l1.Add (new Item (ItemDatabase.instance [DataID], 1));
					return l1;
				case RewardType.Random:
					QuestInfo qInfo = TaskDatabase.instance [DataID].Generate (null);
					List<Item> l2 = new List<Item> (qInfo.tasks.Count + qInfo.rewards.Count);
					foreach (QuestTask task in qInfo.tasks)
						l2.Add (task.Item);
					foreach (QuestReward reward in qInfo.rewards)
						l2.Add (reward.Item);
					return l2;
				default:
					return null;
			}
		}
	}


	public abstract class ToolLogic
	{
		/// <summary>
		/// The event is static, so one subscriber hears every tool logic; it is raised before the
		/// damage is applied.
		/// </summary>
		public delegate void OnToolUsedDelegate (ToolLogic _logic, EntityMine.Tile _centerTile, EntityMine.Tile[] _targets);
		public static event OnToolUsedDelegate OnToolUsed;

		[NonSerialized]
		public Tool Settings;

		public abstract EntityMine.Tile[] GetTargets (EntityMine _mine, int _x, int _y);


		public bool CanBePlaced (EntityMine _mine, int _x, int _y)
		{
			return CanBePlaced (_mine.Get (_x, _y));
		}
		/// <summary>
		/// A transparent tile needs the AtEmptySpace flag, a solid one needs AtBlocks and must be
		/// destructible. Example: Placement Anywhere (3) on a transparent tile gives 2 &amp; 3 = 2,
		/// so it can be placed. A null tile is refused.
		/// </summary>
		public bool CanBePlaced (EntityMine.Tile _tile)
		{
			if (_tile == null) return false;
			bool placement = ((_tile.Transparent? Tool.PlacementType.AtEmptySpace : Tool.PlacementType.AtBlocks) & (Settings.Placement)) > 0;
			if (placement && !_tile.Transparent && !_tile.IsDestructable) placement = false;
			return placement;
		}

		public bool IsUseable (EntityMine.Tile _tile)
		{
			// The tile's Y goes through Global2Local because GetTargets takes local rows, as
			// Use(Tile) does with YLocal.
			EntityMine.Tile[] targets = GetTargets (_tile.Owner, _tile.X, _tile.Owner.Global2Local (_tile.Y));
			if (targets == null) return false;
			return _tile.Owner.GotBlock (targets);
		}
		public bool Use (EntityMine _mine, int _x, int _y)
		{
			EntityMine.Tile[] targets = GetTargets (_mine, _x, _y);
			if (targets == null) return false;
			// Nothing is hit, and the event is not raised, unless the target set contains a block.
			if (_mine.GotBlock (targets))
			{
				if (OnToolUsed != null)
					OnToolUsed (this , _mine.Get (_x, _y), targets);
				
				_mine.Hit (Settings.Damage, targets);
				return true;
			}
			return false;
		}

		public bool Use (EntityMine.Tile _tile)
		{
			return Use (_tile.Owner, _tile.X, _tile.YLocal);
		}
	}
	public class ToolLogicSingle : ToolLogic
	{
		public override EntityMine.Tile[] GetTargets (EntityMine _mine, int _x, int _y)
		{
			EntityMine.Tile tile = _mine.Get (_x, _y);
			if (tile == null) return null;
			return new EntityMine.Tile[] { tile };
		}
	}
	public class ToolLogicHorizontal : ToolLogic
	{
		/// <summary>
		/// From the column _x the scan goes right, then left, stopping at a missing or
		/// indestructible tile and after the first tile this damage would not break. Example:
		/// damage 2, tiles to the right with HP 1, 3, 1: the first and second are added and the
		/// third is never reached.
		/// </summary>
		public override EntityMine.Tile[] GetTargets (EntityMine _mine, int _x, int _y)
		{
			int damage = Settings.Damage;
			List<EntityMine.Tile> targets = new List<EntityMine.Tile> (_mine.Settings.GridWidth);
			bool selfPlacement = (Settings.Placement & Tool.PlacementType.AtBlocks) > 0;

			// The center tile is a target only when the tool may be placed on blocks.
			if (selfPlacement)
				targets.Add (_mine.Get (_x, _y));

			for (int i = _x + 1; i < _mine.Settings.GridWidth; i++)
			{
				EntityMine.Tile t = _mine.Get (i, _y);
				if (t == null || !t.IsDestructable)
					break;
				targets.Add (t);
				if (t.HP - damage > 0) break;
			}
			for (int i = _x - 1; i >= 0; i--)
			{
				EntityMine.Tile t = _mine.Get (i, _y);
				if (t == null || !t.IsDestructable)
					break;
				targets.Add (t);
				if (t.HP - damage > 0) break;
			}

			return targets.ToArray ();
		}
	}
	public class ToolLogicBox : ToolLogic
	{
		/// <summary>
		/// Covers the 3 by 3 square around the point, up to nine tiles; positions where Get returns
		/// null are skipped, and the center is skipped unless AtBlocks is set.
		/// </summary>
		public override EntityMine.Tile[] GetTargets (EntityMine _mine, int _x, int _y)
		{
			bool selfPlacement = (Settings.Placement & Tool.PlacementType.AtBlocks) > 0;
			List<EntityMine.Tile> targets = new List<EntityMine.Tile> (8);
			for (int y = _y - 1; y <= _y + 1; y++)
			{
				for (int x = _x - 1; x <= _x + 1; x++)
				{
					if (!selfPlacement && x == _x && y == _y) continue;
					EntityMine.Tile tile = _mine.Get (x, y);
					if (tile != null)
						targets.Add (tile);
				}
			}
			return targets.ToArray ();
		}
	}

	[Serializable]
	public class Tool
	{
		/// <summary>
		/// Anywhere equals AtBlocks | AtEmptySpace, which the bitwise tests in CanBePlaced rely on.
		/// </summary>
		[Flags]
		public enum PlacementType { AtBlocks = 1, AtEmptySpace = 2, Anywhere = 3 }

		[Tooltip ("Имя")]
		public string Name;
		[Tooltip ("Тип предмета")]
		[Id(typeof(ItemDatabase))]
		public int Item;
		[Tooltip ("Префаб с анимацией инструмента")]
		public UIMineToolAnimation ToolPrefab;

		[SerializeField]
		[Tooltip ("Логика инструмента")]
		[TypeSerialisedFilter(typeof(ToolLogic))]
		TypeSerialized logic;
		/// <summary>
		/// Created on first use of Logic and then reused.
		/// </summary>
		ToolLogic _logic;

		[Tooltip ("Урон от инструмента")]
		public int Damage = 1;
		[Tooltip ("Использование инструментов на сетке")]
		public PlacementType Placement = PlacementType.AtEmptySpace;


		/// <summary>
		/// Looks the item up in the database on every access.
		/// </summary>
		public ItemData ItemData { get { return ItemDatabase.instance [Item]; } }
		public ToolLogic Logic
		{
			get
			{
				if (_logic == null)
				{
					// The stored type must have a public parameterless constructor; Settings
					// points back to this tool so the logic reads Damage and Placement.
					_logic = (ToolLogic)Activator.CreateInstance ((Type)logic);
					_logic.Settings = this;
				}
				return _logic;
			}
		}
	}
}
