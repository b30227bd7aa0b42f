/*
 * Runs a mine as a scrolling grid: a fixed window of GridHeight rows of Tile objects, each row
 * rolled from weighted block types whose blocks spread into neighbours, with ore seeded along the
 * new row. Tiles keep a global Y that counts on as rows are added, and Global2Local turns it into
 * the current row index using the shared depth counter. Hit damages tiles, reveals open space by
 * flood fill, and turns broken ore tiles into OreItem drops that fall through open cells. Whenever
 * a revealed opening reaches row FloorLevel - 1, NextLine drops the top row and appends a new one,
 * repeating until no opening remains. Listeners learn of each step through the events, and grid,
 * ores and ore chance round-trip through JSON.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EntityMine : EntityRepairable {
	/// <summary>
	/// _lineDepth receives the Depth property after the row was added.
	/// </summary>
	public delegate void OnLineAddedDelegate(IList<Tile> _newLine, int _lineDepth);
	public delegate void OnTilesModifiedDelegate(IList<Tile> _tiles);
	public delegate void OnOreMinedDelegate(Tile _sourceTile, OreItem _ore);
	public delegate void OnOreGatheredDelegate(OreItem _ore);
	/// <summary>
	/// _yPrevious is the ore's global Y before it fell.
	/// </summary>
	public delegate void OnOreMovedDelegate(OreItem _ore, int _yPrevious);

	/// <summary>
	/// One grid cell; X is its column and Y its global row, so its index in Tiles shifts as rows
	/// scroll while Y stays fixed.
	/// </summary>
	public class Tile : TiledGrid.ITile, ISerializable<JsonObject> {
		/// <summary>
		/// Four neighbour offsets as (x, y); entries d and (d + 2) % 4 point opposite ways, e.g. 1
		/// is (1, 0) and 3 is (-1, 0), which UpdateTileMaskNeighbours relies on.
		/// </summary>
		public static IntPair[] Dir4 = new IntPair[] {
			new IntPair(0, -1),
			new IntPair(1, 0),
			new IntPair(0, 1),
			new IntPair(-1, 0)
		};
		/// <summary>
		/// Eight neighbour offsets going round the tile; entries d and (d + 4) % 8 are opposite,
		/// e.g. 1 is (-1, -1) and 5 is (1, 1).
		/// </summary>
		public static IntPair[] Dir8 = new IntPair[] {
			new IntPair(-1, 0),
			new IntPair(-1, -1),
			new IntPair(0, -1),
			new IntPair(1, -1),
			new IntPair(1, 0),
			new IntPair(1, 1),
			new IntPair(0, 1),
			new IntPair(-1, 1),
		};

		public EntityMine Owner;

		public int X;
		public int Y;

		public EntityMineSettings.BlockType Block;
		public EntityMineSettings.OreType Ore;
		/// <summary>
		/// How far this tile's block can still spread into neighbours during generation; zero or
		/// less stops spreading.
		/// </summary>
		public int Expand;
		/// <summary>
		/// Remaining hits; a destructible tile at zero HP counts as transparent.
		/// </summary>
		public int HP = 1;

		public bool IsVisible;

		/// <summary>
		/// Row-major index from the tile's current local row, e.g. X 3 on local row 2 of a width-8
		/// grid gives 19.
		/// </summary>
		public int NodeInGridIndex { get { return X + (Owner.Global2Local(Y) * Owner.Settings.GridWidth); } }

		public int YLocal { get { return Owner.Global2Local(Y); } }
		/// <summary>
		/// Blocks with negative HP ignore Hit and never open up through damage.
		/// </summary>
		public bool IsDestructable { get { return Block.HP >= 0; } }
		public bool Transparent { get { return (HP <= 0 && IsDestructable) || Block.Transparent; } }
		/// <summary>
		/// Bit d is set when the neighbour at Dir4[d] has the same block and the same transparency,
		/// e.g. matches at Dir4[0] and Dir4[1] only give 3.
		/// </summary>
		public int Mask { get; private set; }
		/// <summary>
		/// Bit d is set when the neighbour at Dir8[d] is outside the grid or not yet visible.
		/// </summary>
		public int ShadowMask { get; private set; }

		public Tile() { }
		public Tile(EntityMine _owner, int _x, int _y, EntityMineSettings.BlockType _type) {
			Owner = _owner;
			X = _x;
			Y = _y;
			Block = _type;
			HP = _type.HP;
			// Unity's integer Random.Range excludes its maximum, hence the + 1 so Right can be
			// rolled.
			Expand = UnityEngine.Random.Range(_type.Expand.Left, _type.Expand.Right + 1);
		}
		public Tile(EntityMine _owner, JsonObject _data) {
			Owner = _owner;
			Deserialize(_data);
		}

		/// <summary>
		/// Reads neighbours through Owner.Tiles at the tile's local row, so it gives the right bits
		/// only once its neighbours sit in the grid.
		/// </summary>
		public void UpdateTileMask() {
			int y = Owner.Global2Local(Y);
			Mask = 0;
			for (int d = Dir4.Length - 1; d >= 0; --d) {
				IntPair dir = Dir4[d];
				Mask |= CheckConnection(X + dir.Left, y + dir.Right) ? (1 << d) : 0;
			}
		}
		/// <summary>
		/// Sets or clears one bit without looking at neighbours.
		/// </summary>
		public void UpdateTileMask(int _directionIndex, bool _isConnected) {
			if (_isConnected) {
				Mask |= (1 << _directionIndex);
			} else {
				Mask &= ~(1 << _directionIndex);
			}
		}
		public void UpdateTileMask(int _directionIndex) {
			var dir = Dir4[_directionIndex];
			UpdateTileMask(_directionIndex, CheckConnection(X + dir.Left, YLocal + dir.Right));
		}
		/// <summary>
		/// Pushes this tile's state into the bit (d + 2) % 4 of each neighbour, the one pointing
		/// back here, so neighbours follow a change without a full rescan; this tile's own Mask is
		/// left as is.
		/// </summary>
		public void UpdateTileMaskNeighbours() {
			int y = Owner.Global2Local(Y);
			for (int d = Dir4.Length - 1; d >= 0; --d) {
				IntPair dir = Dir4[d];
				UpdateTileMaskNeighbours(X + dir.Left, y + dir.Right, (d + 2) % 4);
			}
		}
		void UpdateTileMaskNeighbours(int _x, int _y, int _direction) {
			Tile tile = EntityMine.Get(Owner.Tiles, _x, _y);
			if (tile == null) {
				return;
			}
			tile.UpdateTileMask(_direction, tile.CheckConnection(this));
		}
		bool CheckConnection(int _x, int _y) {
			return CheckConnection(EntityMine.Get(Owner.Tiles, _x, _y));
		}
		bool CheckConnection(Tile _tile) {
			// A null neighbour, outside the grid or in an ungenerated row, never connects.
			return _tile != null && _tile.Block == Block && _tile.Transparent == Transparent;
		}

		public void UpdateShadowMask() {
			int y = Owner.Global2Local(Y);
			ShadowMask = 0;
			for (int d = Dir8.Length - 1; d >= 0; --d) {
				IntPair dir = Dir8[d];
				ShadowMask |= CheckShadow(X + dir.Left, y + dir.Right) ? (1 << d) : 0;
			}
		}
		public void UpdateShadowMask(int _directionIndex, bool _gotShadow) {
			if (_gotShadow) {
				ShadowMask |= (1 << _directionIndex);
			} else {
				ShadowMask &= ~(1 << _directionIndex);
			}
		}
		public void UpdateShadowMask(int _directionIndex) {
			var dir = Dir8[_directionIndex];
			UpdateShadowMask(_directionIndex, CheckShadow(X + dir.Left, YLocal + dir.Right));
		}
		/// <summary>
		/// Shadow counterpart of UpdateTileMaskNeighbours, writing each neighbour's opposite bit (d
		/// + 4) % 8.
		/// </summary>
		public void UpdateShadowMaskkNeighbours() {
			int y = Owner.Global2Local(Y);
			for (int d = Dir8.Length - 1; d >= 0; --d) {
				IntPair dir = Dir8[d];
				int x = X + dir.Left;
				int neighbourY = y + dir.Right;
				Tile tile = EntityMine.Get(Owner.Tiles, x, neighbourY);
				if (tile == null) {
					continue;
				}
				tile.UpdateShadowMask((d+4)%8, tile.CheckShadow(this));
			}
		}
		bool CheckShadow(int _x, int _y) {
			return CheckShadow(EntityMine.Get(Owner.Tiles, _x, _y));
		}
		/// <summary>
		/// Missing neighbours count as shadowing, so tiles on the grid edge keep those bits set.
		/// </summary>
		bool CheckShadow(Tile _tile) {
			return _tile == null || !_tile.IsVisible;
		}

		public override string ToString() {
			return Block.Name + " [" + X.ToString() + ", " + Y.ToString() + "]";
		}

		/// <summary>
		/// Values equal to their defaults are left out: h only when HP differs from the block's HP,
		/// v only when visible, e only when positive; Deserialize restores those defaults.
		/// </summary>
		public JsonObject Serialize() {
			JsonObject data = new JsonObject();

			data["x"] = X;
			data["y"] = Y;
			data["b"] = Block.id;

			if (Ore != null) {
				data["o"] = Ore.id;
			}

			if (HP != Block.HP) {
				data["h"] = HP;
			}

			if (IsVisible) {
				data["v"] = true;
			}

			if (Expand > 0) {
				data["e"] = Expand;
			}

			return data;
		}

		public void Deserialize(JsonObject _data) {
			X = JSONHelper.Get(_data, "x", 0);
			Y = JSONHelper.Get(_data, "y", 0);
			// The saved id is used directly as an index into TileTypes, so each type's id must
			// equal its position there.
			Block = Owner.Settings.TileTypes[JSONHelper.Get(_data, "b", 0)];
			// A missing "o" key passes -1 to OreTypes.Get with a null fallback.
			Ore = Owner.Settings.OreTypes.Get(JSONHelper.Get(_data, "o", -1), null);
			HP = JSONHelper.Get(_data, "h", Block.HP);
			IsVisible = JSONHelper.Get(_data, "v", false);
			Expand = JSONHelper.Get(_data, "e", 0);
		}
	}

	/// <summary>
	/// A mined ore lying in the mine at column X and global row Y, holding the items the player
	/// gets when it is gathered.
	/// </summary>
	public class OreItem : ISerializable<JsonObject> {
		public EntityMine Owner;

		public int X;
		public int Y;

		public EntityMineSettings.OreType Ore;
		public List<Item> Container;

		public OreItem(EntityMine _owner, EntityMineSettings.OreType _ore) {
			Owner = _owner;
			Ore = _ore;
			Container = _ore.GetItems();
		}
		public OreItem(EntityMine _owner, Tile _tile) : this(_owner, _tile.Ore) {
			X = _tile.X;
			Y = _tile.Y;
		}
		public OreItem(EntityMine _owner, JsonObject _data) {
			Owner = _owner;
			Deserialize(_data);
		}

		public int YLocal { get { return Owner.Global2Local(Y); } }

		public override string ToString() {
			return Ore.Name + " [" + X + ", " + Y + " (" + YLocal + ")]";
		}

		public JsonObject Serialize() {
			JsonObject data = new JsonObject();

			data["x"] = X;
			data["y"] = Y;
			data["o"] = Ore.id;

			// Only Random rewards store their rolled items; other types roll them again from
			// Ore.GetItems() on load.
			if (Ore.Type == EntityMineSettings.OreType.RewardType.Random) {
				JsonArray container = new JsonArray(Container.Count);
				foreach (var item in Container) {
					container.Add(item.Serialize());
				}
				data["r"] = container;
			}

			return data;
		}

		public void Deserialize(JsonObject _data) {
			X = JSONHelper.Get(_data, "x", 0);
			Y = JSONHelper.Get(_data, "y", 0);
			Ore = Owner.Settings.OreTypes[JSONHelper.Get(_data, "o", 0)];
			var container = JSONHelper.Get<JsonArray>(_data, "r", null);
			if (container != null) {
				Container = new List<Item>(container.Count);
				foreach (JsonObject itemData in container) {
					Container.Add(new Item(itemData));
				}
			} else {
				Container = Ore.GetItems();
			}
		}
	}

	/// <summary>
	/// Backing delegates for the events below; each is null-checked before it is raised.
	/// </summary>
	OnLineAddedDelegate onLineAdded;
	OnTilesModifiedDelegate onTilesModified;
	OnTilesModifiedDelegate onTileVisibilityChanged;
	OnOreMinedDelegate onOreMined;
	OnOreGatheredDelegate onOreGathered;
	OnOreMovedDelegate onOreMoved;
	EntityMineSettings.ToolLogic.OnToolUsedDelegate onToolUsed;

	public event OnLineAddedDelegate OnLineAdded {
		add { onLineAdded += value; }
		remove { onLineAdded -= value; }
	}
	public event OnTilesModifiedDelegate OnTilesModified {
		add { onTilesModified += value; }
		remove { onTilesModified -= value; }
	}
	public event OnTilesModifiedDelegate OnTileVisibilityChanged {
		add { onTileVisibilityChanged += value; }
		remove { onTileVisibilityChanged -= value; }
	}
	public event OnOreMinedDelegate OnOreMined {
		add { onOreMined += value; }
		remove { onOreMined -= value; }
	}
	public event OnOreGatheredDelegate OnOreGathered {
		add { onOreGathered += value; }
		remove { onOreGathered -= value; }
	}
	public event OnOreMovedDelegate OnOreMoved {
		add { onOreMoved += value; }
		remove { onOreMoved -= value; }
	}
	public event EntityMineSettings.ToolLogic.OnToolUsedDelegate OnToolUsed {
		add { onToolUsed += value; }
		remove { onToolUsed -= value; }
	}

	/// <summary>
	/// Filled lazily from the EntityMineSettings component on the entity's prefab.
	/// </summary>
	protected EntityMineSettings settings;
	public EntityMineSettings Settings {
		get {
			if (settings == null) {
				settings = EntityData.prefab.GetComponent<EntityMineSettings>();
			}
			return settings;
		}
	}

	/// <summary>
	/// Window of GridHeight rows of GridWidth tiles, indexed [localY][x]; NextLine drops row 0 and
	/// appends new rows at the end.
	/// </summary>
	public Tile[][] Tiles;
	/// <summary>
	/// Count of rows generated so far and the global Y the next row gets, e.g. after Regenerate
	/// with GridHeight 10 it is 10 and the rows hold Y 0 to 9.
	/// </summary>
	int depth;
	/// <summary>
	/// With GridHeight 10, FloorLevel 6 and depth 13 this is 13 - 10 + 6 = 9; it starts at
	/// FloorLevel and rises by one per added row.
	/// </summary>
	public int Depth { get { return depth - Tiles.Length + Settings.FloorLevel; } }
	/// <summary>
	/// Kept ordered by SortOres, largest Y first.
	/// </summary>
	public List<OreItem> Ores = new List<OreItem>();

	/// <summary>
	/// Ore chance for the next tile that can hold ore; it carries over between rows and is saved.
	/// </summary>
	float currentOreChance;

	protected override void Init() {
		base.Init();
		// The static event is shared by every mine, so the handler is removed again in Destroy and
		// filtered in the proxy.
		EntityMineSettings.ToolLogic.OnToolUsed += OnToolUsedProxy;
		Regenerate();
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
		EntityMineSettings.ToolLogic.OnToolUsed -= OnToolUsedProxy;
		base.Destroy(_isClearing, _removeViewObject);
	}

	void OnToolUsedProxy(EntityMineSettings.ToolLogic _logic, Tile _centerTile, Tile[] _targets) {
		if (onToolUsed != null) {
			// Forwards only uses whose center tile belongs to this mine.
			if (_centerTile != null && _centerTile.Owner == this) {
				onToolUsed(_logic, _centerTile, _targets);
			}
		}
	}

	bool GotTools() {
		foreach (var tool in Settings.Tools) {
			if (Player.Items.ItemCount(tool.Item) > 0) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Ignores changes to items that are not tools; for a tool it rechecks whether any tool is
	/// still held.
	/// </summary>
	void ItemsChanged(int _pId, int _pCount, StatisticTag _pStatisticTag) {
		for (int i=Settings.Tools.Length - 1; i>= 0; --i) {
			if (Settings.Tools[i].Item == _pId) {
				PlayAnimation(GotTools());
				return;
			}
		}
	}

	void PlayAnimation(bool _isEnabled) {
		Anim.SetBool("IsEnabled", _isEnabled);
	}

	/// <summary>
	/// One-shot handler: it unsubscribes itself, then starts tracking tools like a repaired mine.
	/// </summary>
	void PlayerOnRepaired(EntityDatabase.IUnlockable _unlock) {
		OnRepaired -= PlayerOnRepaired;
		PlayAnimation(GotTools());
		Player.Items.ItemsUpdatedEvent += ItemsChanged;
	}

	protected override void OnViewEnable() {
		base.OnViewEnable();
		if (IsRepaired) {
			PlayAnimation(GotTools());
			Player.Items.ItemsUpdatedEvent += ItemsChanged;
		} else {
			OnRepaired += PlayerOnRepaired;
		}
	}

	/// <summary>
	/// Removes both handlers because either may be subscribed, depending on repair state at enable
	/// time.
	/// </summary>
	protected override void OnViewDisable() {
		base.OnViewDisable();
		Player.Items.ItemsUpdatedEvent -= ItemsChanged;
		OnRepaired -= PlayerOnRepaired;
	}

	/// <summary>
	/// Rebuilds the grid top to bottom, each row able to spread blocks into the one before it, then
	/// computes masks, reveals row 0 and scrolls if an opening already reaches the floor row.
	/// </summary>
	public void Regenerate() {
		depth = 0;
		currentOreChance = Settings.OreChance;
		// Rows stay null until generated, and Get returns null for them.
		Tiles = new Tile[Settings.GridHeight][];
		for (int y = 0; y < Settings.GridHeight; ++y) {
			Tiles[y] = GenerateLine(y <= 0 ? null : Tiles[y - 1]);
		}

		// Masks read all neighbours, so they are computed only after every row exists.
		for (int y = 0; y < Tiles.Length; ++y) {
			var line = Tiles[y];
			for (int x = 0; x < line.Length; ++x) {
				line[x].UpdateTileMask();
				line[x].UpdateShadowMask();
			}
		}

		for (int x = Settings.GridWidth - 1; x >= 0; --x) {
			SetVisible(x, 0);
		}

		if (GotHole()) {
			NextLine();
		}
	}

	/// <summary>
	/// Scrolls the window by one row and refreshes the rows next to the new one.
	/// </summary>
	void NextLine() {
		int globalY = Local2Global(0);
		for (int i = Ores.Count - 1; i >= 0; --i) {
			OreItem ore = Ores[i];
			// Only ores on the outgoing top row are handled; those not taken by GatherOre are
			// dropped as world items near the mine.
			if (ore.Y > globalY) {
				continue;
			}
			if (!GatherOre(ore)) {
				foreach (Item item in ore.Container) {
					ItemObject.Create(item, ViewObjectPosition + Vector3.one.RandomXZ(-4f, +4f));
				}
				Ores.Remove(ore);
			}
		}

		int lastIndex = Settings.GridHeight - 1;
		int beforeLastIndex = Settings.GridHeight - 2;
		// After this copy, Tiles[beforeLastIndex] and Tiles[lastIndex] hold the same old last row
		// until newLine takes the last slot.
		for (int y=0; y<lastIndex; ++y) {
			Tiles[y] = Tiles[y + 1];
		}
		var lastLine = Tiles[beforeLastIndex];
		var newLine = GenerateLine(lastLine);
		Tiles[lastIndex] = newLine;

		// GenerateLine can rewrite the previous row through Expand, so that row, the row before it
		// and the new row get fresh masks.
		for (int y = Settings.GridHeight - 3; y < Settings.GridHeight; ++y) {
			var line = Tiles[y];
			for (int x = 0; x < newLine.Length; ++x) {
				Tile tile = line[x];
				tile.UpdateTileMask();
				tile.UpdateShadowMask();
			}
		}

		// Revealed tiles of the old last row flood again, carrying open space on into the new row.
		for (int x = Settings.GridWidth - 1; x >= 0; --x) {
			if (lastLine[x].IsVisible) {
				SetVisible(x, beforeLastIndex);
			}
		}

		if (onLineAdded != null) {
			onLineAdded(Tiles[lastIndex], Depth);
		}

		// New open cells may let ores fall, and a fresh opening on the floor row scrolls again
		// until none remains.
		MoveOres();

		if (GotHole()) {
			NextLine();
		}
	}
	/// <summary>
	/// Builds a row at global Y depth, spreads blocks across it and the previous row, keeps each
	/// row from being fully indestructible, seeds ore on the new row only, then advances depth.
	/// </summary>
	Tile[] GenerateLine(Tile[] _previousLine = null) {
		Tile[] result = new Tile[Settings.GridWidth];
		for (int x = Settings.GridWidth - 1; x >= 0; --x) {
			result[x] = new Tile(this, (byte)x, depth, GetRandom(Settings.TileTypes));
		}
		// Expand works on this two-row array, so spreading reaches the previous row and no
		// further; y 0 is the previous row when one is given.
		var array = _previousLine == null ? new Tile[][] { result } : new Tile[][] { _previousLine, result };
		for (int y = 0; y < array.Length; ++y) {
			var line = array[y];
			for (int x = 0; x < line.Length; ++x) {
				Expand(array, x, y);
			}
		}

		// The previous row is checked again because Expand may have replaced its only destructible
		// tile.
		FixInpassibility(_previousLine);
		FixInpassibility(result);

		// Example with OreChance 0.1 and a current chance of 0.1: a tile that can't hold ore turns
		// it into 0.9 * 0.9 = 0.81; a next tile with multiplier 1 gets ore when Random.value is at
		// most 0.81, which resets the chance to 0.1, while a failed roll keeps 0.81.
		for (int x = 0; x < Settings.GridWidth; ++x) {
			Tile tile = result[x];
			if (tile.Block.OreChanceMultiplier <= 0f || !tile.IsDestructable) {
				currentOreChance = (1f - currentOreChance) * (1f - Settings.OreChance);
			} else {
				if (UnityEngine.Random.value > currentOreChance * tile.Block.OreChanceMultiplier) {
					continue;
				}
				currentOreChance = Settings.OreChance;
				tile.Ore = GetRandom(Settings.OreTypes);
			}
		}

		// Raised only after the row is built, so its tiles got the old value as Y.
		depth += 1;

		return result;
	}

	/// <summary>
	/// When no tile in the row is destructible, one tile picked by GetRandom gets TileTypes[0];
	/// only Block changes, HP stays.
	/// </summary>
	void FixInpassibility(Tile[] _line) {
		if (_line == null) {
			return;
		}
		bool gotPath = false;
		foreach (Tile tile in _line) {
			if (tile.IsDestructable) {
				gotPath = true;
				break;
			}
		}
		if (!gotPath) {
			_line.GetRandom(null).Block = Settings.TileTypes[0];
		}
	}

	void Expand(Tile[][] _lines, int _x, int _y) {
		Tile source = _lines[_y][_x];
		if (source.Expand <= 0) {
			return;
		}
		_ExpandInternal(_lines, source, _x - 1, _y);
		_ExpandInternal(_lines, source, _x + 1, _y);
		_ExpandInternal(_lines, source, _x, _y + 1);
		_ExpandInternal(_lines, source, _x, _y - 1);
	}

	/// <summary>
	/// Overwrites a neighbour with the source's block and HP unless it already has that block or a
	/// higher Expand, then gives it the source's Expand minus a rolled reduction and spreads on
	/// while that stays positive. Example: source Expand 5 with ExpandReduction (1, 3) rolls 1 or
	/// 2, as the maximum is excluded, so the target gets 4 or 3.
	/// </summary>
	void _ExpandInternal(Tile[][] _lines, Tile _source, int _x, int _y) {
		Tile target = Get(_lines, _x, _y);
		if (target == null || target.Block == _source.Block) {
			return;
		}
		if (target.Expand > _source.Expand) {
			return;
		}
		target.Block = _source.Block;
		target.HP = _source.HP;
		target.UpdateTileMask();
		// Ore is removed when its tile turns transparent or indestructible, with the same chance
		// change as a tile that can't hold ore.
		if (target.Ore != null) {
			if (target.Block.Transparent || !target.IsDestructable) {
				target.Ore = null;
				currentOreChance = (1f - currentOreChance) * (1f - Settings.OreChance);
			}
		}
		target.Expand = Mathf.Max(0, _source.Expand - UnityEngine.Random.Range(_source.Block.ExpandReduction.Left, _source.Block.ExpandReduction.Right));
		if (target.Expand > 0) {
			Expand(_lines, _x, _y);
		}
	}

	/// <summary>
	/// Reveals the tile at local (x, y) even if already visible, floods from it, then updates the
	/// neighbours' shadow bits for each tile reached and reports them.
	/// </summary>
	public void SetVisible(int _x, int _y) {
		Tile target = Get(Tiles, _x, _y);
		if (target == null) {
			return;
		}
		List<Tile> result = new List<Tile>();
		_SetVisibleInternal(_x, _y, result, true);
		for (int t=result.Count-1; t>= 0; --t) {
			result[t].UpdateShadowMaskkNeighbours();
		}
		if (onTileVisibilityChanged != null) {
			onTileVisibilityChanged(result);
		}
	}

	/// <summary>
	/// Recursion stops at tiles already visible, except the first, and at solid tiles, which are
	/// revealed but don't pass visibility on.
	/// </summary>
	void _SetVisibleInternal(int _x, int _y, List<Tile> _tiles, bool _ignoreSelfVisibility = false) {
		Tile target = Get(Tiles, _x, _y);
		if (target == null || (target.IsVisible && !_ignoreSelfVisibility)) {
			return;
		}
		_tiles.Add(target);
		target.IsVisible = true;
		if (target.Transparent) {
			_SetVisibleInternal(_x - 1, _y, _tiles);
			_SetVisibleInternal(_x + 1, _y, _tiles);
			_SetVisibleInternal(_x, _y + 1, _tiles);
			_SetVisibleInternal(_x, _y - 1, _tiles);
		}
	}

	/// <summary>
	/// Damages each listed tile, clamping HP at zero; tiles that open up pass their ore to Ores as
	/// an OreItem, then the tiles are revealed, reported, ores fall and the grid may scroll.
	/// </summary>
	public void Hit(int _damage, params Tile[] _tiles) {
		if (_tiles == null || _tiles.Length == 0) {
			return;
		}
		bool wasDestroyed = false;
		foreach (Tile tile in _tiles) {
			// Open and indestructible tiles take no damage.
			if (tile == null || tile.Transparent || !tile.IsDestructable) {
				continue;
			}
			tile.HP = Math.Max(0, tile.HP - _damage);

			if (tile.Transparent) {
				tile.UpdateTileMaskNeighbours();
				if (tile.Ore != null) {
					var oreItem = new OreItem(this, tile);
					tile.Ore = null;
					Ores.Add(oreItem);
					SortOres();
					if (onOreMined != null) {
						onOreMined(tile, oreItem);
					}
				}
			}
			// Set for every tile that took damage, even one still standing.
			wasDestroyed = true;
		}
		if (!wasDestroyed) {
			return;
		}
		// Each listed tile is revealed and floods further if it is open now.
		foreach (Tile tile in _tiles) {
			if (tile == null) {
				continue;
			}
			SetVisible(tile.X, tile.YLocal);
		}
		if (onTilesModified != null) {
			onTilesModified(_tiles);
		}
		MoveOres();
		if (GotHole()) {
			NextLine();
		}
	}

	/// <summary>
	/// Adds the ore's items when AddItems accepts them, then grants experience as the sum of
	/// ExpOnUse times Count rounded to an int (0.4 * 3 = 1.2 gives 1), removes the ore and lets
	/// others fall; when AddItems refuses, it returns false and the ore stays.
	/// </summary>
	public bool GatherOre(OreItem _ore) {
		if (Player.Items.AddItems(_ore.Container, ViewGameObject, StatisticTag.DROP, ProcessMethod.Reject, DisplayType.Hidden)) {
			float exp = 0;
			foreach (Item item in _ore.Container) {
				exp += item.Data.ExpOnUse * item.Count;
			}
			Player.Items.AddItem(ItemDatabase.instance.expId, Mathf.RoundToInt(exp), null, StatisticTag.SYSTEM, ProcessMethod.Reject, DisplayType.Normal);
			Ores.Remove(_ore);
			if (onOreGathered != null) {
				onOreGathered(_ore);
			}
			MoveOres();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Drops each ore down its column through open tiles until a solid tile or another ore stops
	/// it; FloorLevel - 1 is the deepest row it can reach. Because Ores is sorted largest Y first,
	/// a lower ore settles before one above it looks for blockers.
	/// </summary>
	void MoveOres() {
		foreach (OreItem ore in Ores) {
			int yPrevious = ore.Y;
			int new_Y = yPrevious;
			for (int localY = ore.YLocal + 1; localY<Settings.FloorLevel; ++localY) {
				// Rows outside the grid are logged and skipped instead of ending the fall.
				if (!Tiles.IsInRange(localY) || !Tiles[localY].IsInRange(ore.X)) {
					Tile[] line = Tiles.Get(localY, null);
					Debug.LogError("Tiles [" + ore.X + ", " + localY + "] is not in range of Tiles[" + (line != null ? line.Length.ToString() : "?") + ", " + Tiles.Length + "]");
					continue;
				}
				Tile tile = Tiles[localY][ore.X];
				if (!tile.Transparent) {
					break;
				}
				int globalY = Local2Global(localY);
				bool isBlocked = false;
				for (int o = Ores.Count - 1; o >= 0; --o) {
					OreItem otherOre = Ores[o];
					if (otherOre == ore) {
						continue;
					}
					if (otherOre.X == ore.X && otherOre.Y == globalY) {
						isBlocked = true;
						break;
					}
				}
				if (isBlocked) {
					break;
				}
				new_Y = tile.Y;
			}
			if (new_Y != yPrevious) {
				ore.Y = new_Y;
				if (onOreMoved != null) {
					onOreMoved(ore, yPrevious);
				}
			}
		}
		SortOres();
	}

	void SortOres() {
		// Largest Y first, e.g. Y 12, 15 and 9 become 15, 12, 9.
		Ores.Sort((OreItem _l, OreItem _r) => { return Math.Sign(_r.Y - _l.Y); });
	}

	/// <summary>
	/// With 10 rows and depth 15, global 12 maps to 12 - 15 + 10 = 7; Local2Global is the inverse.
	/// </summary>
	public int Global2Local(int _y) {
		return _y - depth + Tiles.Length;
	}
	public int Local2Global(int _y) {
		return _y + depth - Tiles.Length;
	}

	/// <summary>
	/// True when any tile on local row FloorLevel - 1, or on the given row, is both revealed and
	/// open; callers then scroll.
	/// </summary>
	bool GotHole(Tile[] _line = null) {
		if (_line == null) {
			_line = Tiles[Settings.FloorLevel - 1];
		}
		for (int i = _line.Length - 1; i >= 0; --i) {
			Tile tile = _line[i];
			if (tile.IsVisible && tile.Transparent) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when any listed tile is solid and destructible; null or empty input gives false.
	/// </summary>
	public bool GotBlock(params Tile[] _tiles) {
		if (_tiles == null || _tiles.Length == 0) {
			return false;
		}
		foreach (Tile tile in _tiles) {
			if (tile != null && !tile.Transparent && tile.IsDestructable) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns null for coordinates outside the grid and for rows not generated yet.
	/// </summary>
	public static Tile Get(Tile[][] _lines, int _x, int _y) {
		if (_y < 0 || _y >= _lines.Length || _lines[_y] == null || _x < 0 || _x >= _lines[_y].Length) {
			return null;
		}
		return _lines[_y][_x];
	}

	public Tile Get(int _x, int _y) {
		return Get(Tiles, _x, _y);
	}

	/// <summary>
	/// Weighted pick: with weights 1 and 3 the sum is 4, and a roll of 2.5 passes the running total
	/// 1 and stops at 4, giving the second type. An empty array gives null.
	/// </summary>
	static T GetRandom<T>(T[] _array) where T : EntityMineSettings.TypeBase {
		float sum = 0f;
		foreach (T t in _array) {
			sum += t.Weight;
		}
		float weight = 0f;
		float randomValue = UnityEngine.Random.value * sum;
		for (int i = 0; i < _array.Length; ++i) {
			T t = _array[i];
			weight += t.Weight;
			if (randomValue <= weight) {
				return _array[i];
			}
		}
		return null;
	}

	public override JsonObject Serialize() {
		JsonObject save = base.Serialize();

		save["c"] = currentOreChance;

		var ores = new JsonArray(Ores.Count);
		foreach (OreItem ore in Ores) {
			ores.Add(ore.Serialize());
		}
		save["o"] = ores;

		// Tiles are written row by row, which Deserialize relies on to rebuild x and y from the
		// index.
		var tiles = new JsonArray(Settings.GridWidth * Settings.GridHeight);
		for (int y=0; y<Tiles.Length; ++y) {
			Tile[] line = Tiles[y];
			for (int x=0; x<line.Length; ++x) {
				tiles.Add(line[x].Serialize());
			}
		}
		save["t"] = tiles;

		return save;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);
		// Tiles must already hold a full grid, since saved values go into the existing Tile
		// objects; depth then rises to the largest saved Y + 1, and masks are computed only
		// afterward because Global2Local depends on it.
		depth = Settings.GridHeight;
		currentOreChance = JSONHelper.Get(_data, "c", Settings.OreChance);

		Ores.Clear();
		var ores = JSONHelper.Get<JsonArray>(_data, "o", null);
		if (ores != null) {
			foreach (JsonObject oreData in ores) {
				Ores.Add(new OreItem(this, oreData));
			}
		}

		var tiles = JSONHelper.Get<JsonArray>(_data, "t", null);
		if (tiles != null) {
			for (int i = 0; i < tiles.Count; ++i) {
				// With GridWidth 8, index 19 gives x 3 and y 2.
				int x = i % Settings.GridWidth;
				int y = i / Settings.GridWidth;
				Tile tile = Tiles[y][x];
				tile.Deserialize((JsonObject)tiles[i]);
				depth = Math.Max(tile.Y + 1, depth);
				// Open tiles can't hold ore, so any saved ore on them is dropped.
				if (tile.Transparent && tile.Ore != null) {
					tile.Ore = null;
				}
			}
		}
		SortOres();
		for (int y=0; y<Tiles.Length; ++y) {
			var line = Tiles[y];
			for (int x=0; x<line.Length; ++x) {
				line[x].UpdateTileMask();
				line[x].UpdateShadowMask();
			}
		}
	}
}
