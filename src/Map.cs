/*
 * Keeps one scene-wide Map that tracks the selected MapObject, runs a drag mode for moving it, and
 * records which A* grid nodes each object occupies. Selecting a draggable object subscribes the
 * camera's drag callbacks. Each drag step checks the footprint with NodeIsAvailable and
 * re-registers it through ApplyNavArea. DragAccept or DragCancel ends the drag through
 * DragFinalize, which claims the final nodes and returns to normal mode. ApplyNavArea writes
 * node.mapObject and Penalty, and for objects using safety it also writes a ring of nodes one cell
 * around the footprint whose SafetyZones keep other objects out.
 */
using System.Collections.Generic;
using Pathfinding;
using Mimenia.SDK;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Fences;
using System;

public partial class Map : MonoBehaviour
{
	/// <summary>
	/// Raised with the new object before it becomes currentMapObject, and with the old object after
	/// its Deselect call.
	/// </summary>
	public delegate void MapObjectEventHandler(MapObject mapObject);
	public event MapObjectEventHandler onObjectSelect;
	public event MapObjectEventHandler onObjectDeselect;

	
	/// <summary>
	/// Handlers set isAllowed to false to veto; callers that pass _forced go ahead anyway.
	/// </summary>
	public delegate void ConfirmationDelegate(ref bool isAllowed);
	public static event ConfirmationDelegate BeforeDragConfirm;
	/// <summary>
	/// _failedToAccept is true when raised from DragAccept after no valid spot was found, and false
	/// for a plain DragCancel.
	/// </summary>
	public delegate void CancelDelegate(ref bool isAllowed, bool _failedToAccept);
	public static event CancelDelegate BeforeDragCancel;
	/// <summary>
	/// Handlers may change whether onDragEnd shows the confirm bubble instead of ending the drag.
	/// </summary>
	public delegate void DargEndDelegate(ref bool _showConfirm);
	public static event DargEndDelegate BeforeDragEnd;
	public static event Action<MapObject> OnDragEnd;
	public static event Action<MapObject> OnDragFinalize;
	/// <summary>
	/// Raised by ApplyNavArea for every non-null object before any node changes, yard units and
	/// free walkers included.
	/// </summary>
	public static event Action<MapObject> OnApplyNavArea;
	public enum MapControlMode
	{
		Normal,
		Tutorial,
		Drag
	}
	public static Map instance;
	protected GameCamera gameCamera
	{
		get
		{
			return GameCamera.instance;
		}
	}
	/// <summary>
	/// Null outside drag mode even while an object is selected.
	/// </summary>
	public MapObject CurrenltyDragged
	{
		get
		{
			return currentMode == MapControlMode.Drag ? currentMapObject : null;
		}
	}
	public MapControlMode currentMode { get; private set; }
	/// <summary>
	/// Assigned only by SelectMapObject and nulled only by DeselectCurrentMapObject.
	/// </summary>
	protected MapObject currentMapObject;
	[HideInInspector]
	public Bounds sceneBounds;
	public  delegate void GridUpdateEventHandler(Vector3 center, int onGridUpdatewidth, int depth, float _angle);
	/// <summary>
	/// Receives the centre, width, depth and y rotation of the playable area when InitNav runs.
	/// </summary>
	public	static GridUpdateEventHandler onGridUpdate;
	/// <summary>
	/// Per-drag callbacks given to StartDrag or DragMode; DragAccept clears both after running the
	/// confirm callback.
	/// </summary>
	private System.Action OnDragConfirm;
	private System.Action OnDragCancel;
	public const uint basePenalty = 0;

	void Awake()
	{
		instance = this;
		GUIManager.OnWindowClosed += TimeoutDeselect;
		GUIManager.OnWindowOpened += CancelDeselect;
		GameCamera.instance.onDragEnd += onDragEnd;
		Player.OnBeforeLoad += Reset;
	}
	/// <summary>
	/// Skips the first load of the current player. Any other load cancels the drag, drops the
	/// selection and wipes all node occupancy.
	/// </summary>
	private void Reset(Player _player, bool _isFirstLoad)
	{
		if (_player.IsCurrent() && _isFirstLoad) return;

		DragCancel();
		DeselectCurrentMapObject(null);
		Clear();
	}
	private Coroutine deselectRoutione;
	/// <summary>
	/// A window opening while the delayed hide is pending keeps the highlights visible.
	/// </summary>
	private void CancelDeselect(WindowBase _windowBase)
	{
		if (deselectRoutione != null)
		{
			StopCoroutine(deselectRoutione);
			deselectRoutione = null;
		}
	}
	/// <summary>
	/// Only a close that leaves no window open starts the hide. The one-frame wait in Deselection
	/// lets a window opened in the same frame cancel it.
	/// </summary>
	private void TimeoutDeselect(WindowBase _windowBase)
	{
		if (deselectRoutione != null) return;
		if (GUIManager.Instance.AnyWindowsOpened(true, false)) return;

		deselectRoutione = StartCoroutine(Deselection());
	}
	private System.Collections.IEnumerator Deselection()
	{
		yield return null;
		SelectionHighlight.instance.Hide();
		RoadHighlight.instance.Hide();
		deselectRoutione = null;
	}
	public	static bool NavInitialized;
	/// <summary>
	/// ApplyTownUnitsToGrid must follow InitNav because it reads sceneBounds. NormalMode installs
	/// the input callbacks.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		yield return null;
		InitNav();
		yield return null;
		NavInitialized = true;
		NormalMode();
		ApplyTownUnitsToGrid();
	}
	void OnDestroy()
	{
		instance = null;
	}
	public void InitNav()
	{
		// Extents are half-sizes, so sceneBounds spans 2*Width by 2*Depth around the graph centre;
		// a 100x80 grid gives 200x160 units.
		GridGraph g = AstarPath.active.astarData.graphs[0] as GridGraph;
		sceneBounds = new Bounds();
		sceneBounds.extents = new Vector3(g.Width, 1, g.Depth);
		sceneBounds.center = g.center;
		float angle = 0f;
		Bounds _bounds;
		// MapBorders, when set, supplies the reported area and its y rotation; otherwise the
		// unrotated sceneBounds is reported.
		if (MapBorders != null)
		{
			_bounds = new Bounds(MapBorders.transform.position + MapBorders.center, MapBorders.size);
			angle = MapBorders.transform.rotation.eulerAngles.y;
		}
		else
			_bounds = sceneBounds;
		if (onGridUpdate != null)
			onGridUpdate(_bounds.center, (int)_bounds.size.x, (int)_bounds.size.z, angle);
	}
	/// <summary>
	/// Any earlier selection is force-deselected first, so its pending drag is accepted or reverted
	/// and its camera handlers are removed. Only draggable objects get the drag and click handlers.
	/// </summary>
	public virtual void SelectMapObject(MapObject mapObject)
	{
		if (currentMapObject) DeselectCurrentMapObject(null, true);

		if (this.onObjectSelect != null)
			onObjectSelect(mapObject);
		if (mapObject.Draggable)
		{
			gameCamera.onTryObjectDrag += OnTryObjectDrag;
			gameCamera.onDragCellProgress += OnObjectDragProgress;
			gameCamera.onDragEnd += OnObjectDragEnd;
			// Removed again by the matching OnClick -= in Deselect.
			GameCamera.OnClick += OnSelectionClick;
		}

		currentMapObject = mapObject;
		ShowBubble(currentMapObject);
	}
	/// <summary>
	/// DeselectCurrentMapObject ignores clicks on the selected object or its children.
	/// </summary>
	private void OnSelectionClick(Transform _target)
	{
		if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) != 0) return;
		DeselectCurrentMapObject(_target, true);
	}
	public void DeselectCurrentMapObject(Transform _target)
	{
		DeselectCurrentMapObject(_target, false);
	}

	/// <summary>
	/// The second currentMapObject test is needed because DragAccept can reach DragFinalize, which
	/// in drag mode deselects the object itself. Without _forced, a BeforeDragCancel veto keeps the
	/// selection.
	/// </summary>
	public virtual void DeselectCurrentMapObject(Transform _target, bool _forced)
	{
		if (!currentMapObject || (_target != null && (_target == currentMapObject.transform || _target.IsChildOf(currentMapObject.transform)))) return;
		if (!DragAccept(_forced) || !currentMapObject) return;

		if (currentMapObject) currentMapObject.Deselect();
		if (this.onObjectDeselect != null)
			onObjectDeselect(currentMapObject);
		gameCamera.onTryObjectDrag -= OnTryObjectDrag;
		gameCamera.onDragCellProgress -= OnObjectDragProgress;
		gameCamera.onDragEnd -= OnObjectDragEnd;
		GameCamera.OnClick -= OnSelectionClick;
		currentMapObject = null;
	}

	/// <summary>
	/// Resets every node of the graph, while ApplyTownUnitsToGrid resets only the nodes inside
	/// sceneBounds. SafetyZones are left unchanged.
	/// </summary>
	protected void Clear()
	{
		GridGraph g = AstarPath.active.astarData.gridGraph;
		foreach (GridNode node in g.nodes)
		{
			node.mapObject = null;
			node.Penalty = basePenalty;
		}
	}
	/// <summary>
	/// Rebuilds occupancy from MapObject.objectList. Every object except exeption overrides earlier
	/// claims, so exeption ends up with only the nodes that no other object claims. Yard units and
	/// free walkers are skipped.
	/// </summary>
	protected void ApplyTownUnitsToGrid(MapObject exeption = null)
	{
		if (AstarPath.active == null || AstarPath.active.astarData == null)
		{
			Debug.LogError("AstarPath is inactive");
			return;
		}
		GridGraph g = AstarPath.active.astarData.gridGraph;
		if (g == null)
		{
			Debug.LogError("No GripGraph found for AstarPath");
			return;
		}
		List<GraphNode> nodes = g.GetNodesInArea(sceneBounds);
		if (nodes == null || nodes.Count == 0)
		{
			Debug.LogError("No nodes found.");
			return;
		}
		foreach (GraphNode node in nodes)
		{
			node.mapObject = null;
			node.Penalty = basePenalty;		
		}

		foreach (MapObject _mo in MapObject.objectList)
		{
			var _objectType = _mo.ObjectType;


			if (_objectType == MapObject.Type.YardUnit || _objectType == MapObject.Type.FreeWalker) continue;
			ApplyNavArea(_mo.BoundingBoxCeiled, _mo, exeption != _mo, false);
		}
	}
	/// <summary>
	/// Tests a footprint at a given position without moving the object. Example: a 3x2 object needs
	/// exactly 6 nodes, so near the grid edge fewer nodes come back and the spot is rejected.
	/// MapSize is truncated, so a size of 2.5 counts as 2.
	/// </summary>
	public static bool CheckFreeSpace(MapObject _object, Vector3 _position)
	{
		var _viewObject = _object.data.Entity.ViewObject;
		if (_viewObject == null) return false;
		var _ceiledBounds = _object.BoundingBoxCeiledFor(_position);
		GridGraph g = AstarPath.active.astarData.gridGraph;
		List<GraphNode> nodes = g.GetNodesInArea(_ceiledBounds);
		bool _free = true;

		if ((int)_object.MapSize.x * (int)_object.MapSize.z != nodes.Count) _free = false;
		else
		{
			foreach (var node in nodes)
			{
				if (!NodeIsAvailable(_object, node)) _free = false;
			}	
		}
		return _free;
	}
	public bool IsDragAvailable
	{
		get
		{
			return Player.Current.level >= minDragLevel;
		}
	}
	/// <summary>
	/// Player level that IsDragAvailable requires.
	/// </summary>
	[Header("Entity movement")]
	[SerializeField] private int minDragLevel = 4;
	/// <summary>
	/// Camera callback: the camera's chosen transform is replaced only when the selected object can
	/// be dragged.
	/// </summary>
	protected void OnTryObjectDrag(ref Transform _draggedObject)
	{
		var _newDragged = OnTryObjectDrag(false);
		if (_newDragged != null)
			_draggedObject = _newDragged;
	}
	/// <summary>
	/// Returns null unless the map is in drag mode with a selection. With _noRaycast the drag
	/// starts at once; otherwise it starts only if the selected object is among the objects under
	/// screen point 0.
	/// </summary>
	protected Transform OnTryObjectDrag(bool _noRaycast)
	{
		if (!currentMapObject || currentMode != MapControlMode.Drag) return null;
		// When the active player is not the current one, the transform is returned without
		// starting a drag or touching the grid.
		if (!Player.Active.IsCurrent()) return currentMapObject.transform;
		var _builder = currentMapObject.data.Entity as EntityBuilder;
		var _category = _builder == null ? currentMapObject.data.Entity.EntityData.Category : _builder.Entity.Category;

		// Releases the object's previous nodes and re-claims the free ones at its current spot.
		if (_category != EntityCategory.Fence) ApplyNavArea(CurrenltyDragged.BoundingBoxCeiled, CurrenltyDragged, false);

		if (_noRaycast)
		{
			_OnTryObjectDrag();
			return currentMapObject.transform;
		}
		var _objects = GameCamera.instance.GetScreenPointObjects(0);
		foreach (var _go in _objects)
		{
			if(_go != currentMapObject.gameObject) continue;
			_OnTryObjectDrag();
			return currentMapObject.transform;
		}
		return null;
	}
	/// <summary>
	/// Origin, flip state and last allowed point are recorded only on the first call of a drag, so
	/// DragCancel can restore them.
	/// </summary>
	private void _OnTryObjectDrag()
	{
		if (!dragInProgress)
		{
			lastAllowedPoint = objectOrigin = currentMapObject.transform.position;
			flipOrigin = currentMapObject.IsFlipped;
			dragInProgress = true;
		}
		OnObjectDragProgress();
	}
	/// <summary>
	/// A spot is valid when every cell in MapSize exists and passes NodeIsAvailable.
	/// lastAllowedPoint follows the latest valid spot, and DragAccept later falls back to it.
	/// </summary>
	protected bool OnObjectDragProgress()
	{
		if (currentMapObject == null) return false;

		GridGraph g = AstarPath.active.astarData.gridGraph;
		List<GraphNode> nodes = g.GetNodesInArea(currentMapObject.BoundingBoxCeiled);
		var _viewObject = currentMapObject.data.Entity.ViewObject;

		var _builder = currentMapObject.data.Entity as EntityBuilder;
		var _category = _builder == null ? _viewObject.Entity.EntityData.Category : _builder.Entity.Category;
		bool _highlightBubble = _category == EntityCategory.Factory || _category == EntityCategory.House;
		CollisionHighlight.instance.ShowCollisions(currentMapObject, nodes, _highlightBubble);
		allow = true;
		if ((int)currentMapObject.MapSize.x * (int)currentMapObject.MapSize.z != nodes.Count) allow = false;
		else
		{
			foreach (var node in nodes)
			{
				if (!NodeIsAvailable(currentMapObject, node)) allow = false;
			}
		}
		if (allow)
		{
			lastAllowedPoint = currentMapObject.transform.position;
		}
		if (!allow)
		{
			SoaringText.instance.Init(Language.Get("DragNotAllowed"));
			SelectionHighlight.instance.Hide();
		}
		else
		{
			if (_category != EntityCategory.Fence)
			{
				ApplyNavArea(currentMapObject.BoundingBoxCeiled, currentMapObject, false);
			}
			else
			{
				// Fences claim no nodes. They highlight the house on the first node, or the object
				// whose safety ring holds that node, grown by one cell on each side.
				var go = nodes.First(null).mapObject;
				if (go == null || go.data.Entity.EntityData.Category != EntityCategory.House)
					go = nodes.First(null).GetMapObjectBySafetyNode();
				if (go != null)
				{
					SelectionHighlight.instance.ShowHighlight(go.transform.position, new Vector2(go.MapSize.x + 2, go.MapSize.z + 2));
				}
			}

			SoaringText.instance.Hide();
		}

		return allow;
	}



	public void DoFlip()
	{
		if (currentMapObject != null)
			currentMapObject.data.IsFlipped = !currentMapObject.data.IsFlipped;
	}
	public bool DragAccept()
	{
		return DragAccept(false);
	}
	/// <summary>
	/// Ends a drag in one of three ways: it keeps the object where it is, moves it to a free spot,
	/// or reverts it. Returns false only when a BeforeDragCancel veto stops an unforced revert.
	/// </summary>
	public bool DragAccept(bool _forced)
	{
		if (!dragInProgress || currentMapObject == null) return true;

		// Builder entities are valid only where EntityAnimal.FindYard finds a yard at the
		// position; this replaces the result of the last progress check.
		if(currentMapObject.data.Entity is EntityBuilder)
		{
			var _data = (currentMapObject.data.Entity as EntityBuilder).Entity;
			var _yard = EntityAnimal.FindYard(_data, currentMapObject.transform.position);
			allow = _yard != null;
		}

		// FindFreeSpace may return a different position; the object is moved there when a spot is
		// found.
		if (!allow && currentMapObject != null)
		{
			Vector3 position = currentMapObject.transform.position;
			allow = FindFreeSpace(currentMapObject, position, out position, -1);
			if (allow)
			{
				currentMapObject.transform.position = position;
			}
		}

		bool callSettings = true;

		if (!allow && currentMapObject != null)
		{
			if (BeforeDragCancel != null)
				BeforeDragCancel(ref callSettings, true);
			if (!callSettings && !_forced) return false;
			// Reverting to lastAllowedPoint, not to the drag start, puts the object back at the
			// last spot that passed the check.
			objectOrigin = lastAllowedPoint;
			DragCancel(_forced);
			return true;
		}

		if (BeforeDragConfirm != null)
			BeforeDragConfirm(ref callSettings);
		// An unforced veto returns without finalizing, so the drag stays in progress and both
		// callbacks stay set.
		if (!callSettings && !_forced) return true;
		DragFinalize();
		OnDragConfirm.Execute();
		OnDragConfirm = null;
		OnDragCancel = null;
		return true;
	}
	public bool DragCancel()
	{
		return DragCancel(false);
	}
	/// <summary>
	/// Restores the position and flip recorded at drag start, or lastAllowedPoint when reached from
	/// a failed DragAccept. The cancel callback runs but is not cleared here.
	/// </summary>
	public bool DragCancel(bool _forced)
	{
		if (!dragInProgress) return true;

		bool isAllowed = true;
		if(BeforeDragCancel != null)
			BeforeDragCancel(ref isAllowed, false);
		if (!isAllowed && !_forced) return false;



		if (currentMapObject != null)
		{
			currentMapObject.transform.position = objectOrigin;
			currentMapObject.data.SetFlipped(flipOrigin, false);
		}
		DragFinalize();
		OnDragCancel.Execute();
		return true;
	}
	/// <summary>
	/// Shared tail of accept and cancel. The final footprint is claimed with override, so it takes
	/// nodes even from other objects. dragInProgress is cleared before NormalMode, so the
	/// DragAccept call inside NormalMode returns at once. _dragged keeps the object because the
	/// deselection nulls currentMapObject before OnDragFinalize is raised.
	/// </summary>
	protected void DragFinalize()
	{
		if (CollisionHighlight.instance) CollisionHighlight.instance.HideCollisions();
		SoaringText.instance.Hide();
		var _dragged = currentMapObject;
		if (currentMapObject != null)
		{
			HideBubble();
			if (dragInProgress)
			{
				var _builder = currentMapObject.data.Entity as EntityBuilder;
				var _category = _builder == null ? currentMapObject.data.Entity.EntityData.Category : _builder.Entity.Category;

				if (_category != EntityCategory.Fence) ApplyNavArea(currentMapObject.BoundingBoxCeiled, currentMapObject, true);
			}
			if(HouseFenceBuilder.Instance != null)
				HouseFenceBuilder.Instance.ReBuild(currentMapObject.data.Entity.ID);

			dragInProgress = false;

			if (currentMode == MapControlMode.Drag)
			{
				NormalMode();
				DeselectCurrentMapObject(null);
			}
		}
		OnDragFinalize.Execute(_dragged);
	}
	protected void OnObjectDragEnd()
	{
		OnDragEnd.Execute(currentMapObject);
	}
	/// <summary>
	/// Shows collision markers only in drag mode, and uses BoundingBox rather than
	/// BoundingBoxCeiled.
	/// </summary>
	private void ShowBubble(MapObject mapObject)
	{
		if (mapObject == null) return;
		if (currentMode == MapControlMode.Drag)
		{
			GridGraph g = AstarPath.active.astarData.gridGraph;
			List<GraphNode> nodes = g.GetNodesInArea(mapObject.BoundingBox);
			EntityView ev = mapObject.GetComponent<EntityView>();
			bool highlightBubble = false;
			if (ev != null && ev.Entity != null && ev.Entity.EntityData != null)
			{
				var _category = ev.Entity.EntityData.Category;
				highlightBubble = _category == EntityCategory.Factory || _category == EntityCategory.House;
			}
			CollisionHighlight.instance.ShowCollisions(mapObject, nodes, highlightBubble);
		}
	}

	private void HideBubble()
	{
		if (currentMapObject != null)
		{
			Bubbles.HideConfirm(currentMapObject.BubbleNode);
		}
	}

	/// <summary>
	/// Expects a square, row-major node list and removes its four corners, highest index first so
	/// that lower indices stay valid. Example for 3x3 (indices 0..8): it removes 8, then 6 (count 8
	/// - 3 + 1), then 2, then 0, which leaves 1, 3, 4, 5, 7.
	/// </summary>
	protected void CutCorners(List<GraphNode> nodes)
	{
		if (nodes == null || nodes.Count == 0) return;

		int colCount = (int)Mathf.Sqrt(nodes.Count);
		nodes.RemoveAt(nodes.Count - 1);
		nodes.RemoveAt(nodes.Count - colCount + 1);
		nodes.RemoveAt(colCount - 1);
		nodes.RemoveAt(0);
	}


	/// <summary>
	/// The mode is set before DragAccept so that DragFinalize does not see drag mode and re-enter
	/// NormalMode. A long press switches to drag mode before selecting, so ShowBubble runs in drag
	/// mode.
	/// </summary>
	public void NormalMode()
	{
		currentMode = MapControlMode.Normal;
		DragAccept();
		MapObject.onMapObjectSelect = (MapObject mapObject) => { return true; };
		MapObject.onMapObjectLongPress = (MapObject mapObject) =>
		{
			DragMode();
			SelectMapObject(mapObject);
			return true;
		};
		SetupBuildingLongPress();
		gameCamera.onEmptySpaceClick = () => { SelectionHighlight.instance.Hide(); RoadHighlight.instance.Hide(); };
		gameCamera.onScroll = () => { SelectionHighlight.instance.Hide(); RoadHighlight.instance.Hide(); };
	}
	/// <summary>
	/// Turns off long-press dragging and empty-space handling. Unlike NormalMode, it does not
	/// accept a pending drag.
	/// </summary>
	public void TutorialMode()
	{
		currentMode = MapControlMode.Tutorial;
		MapObject.onMapObjectSelect = (MapObject mapObject) => { return true; };
		MapObject.onMapObjectLongPress = (MapObject mapObject) => { return true; };
		GameCamera.instance.onLongPressStart = null;
		GameCamera.instance.onLongPressCharging = null;
		GameCamera.instance.onLongPressBreak = null;
		gameCamera.onEmptySpaceClick = () => { };
	}

	/// <summary>
	/// Already in drag mode, the object is snapped and grabbed directly, without StartDrag's
	/// deselection and mode switch.
	/// </summary>
	public void SwitchDrag(MapObject _object)
	{
		if (currentMode != MapControlMode.Drag) StartDrag(_object);
		else
		{
			SnapToNavGrid(_object);
			OnTryObjectDrag(true);
			GameCamera.instance.GrabMapObject(_object);
			_object.Select();
		}
	}
	/// <summary>
	/// DragMode must come first: SelectMapObject then shows collision markers, and
	/// OnTryObjectDrag(true), which needs drag mode, starts the drag at the snapped position.
	/// </summary>
	public void StartDrag(MapObject _object, System.Action _onDragConfirm = null, System.Action _onDragCancel = null)
	{
		if (_object != currentMapObject)
			DeselectCurrentMapObject(null, true);
		DragMode(_onDragConfirm, _onDragCancel);
		SelectMapObject(_object);
		SnapToNavGrid(_object);
		OnTryObjectDrag(true);
		GameCamera.instance.GrabMapObject(_object);
		_object.Select();
	}
	/// <summary>
	/// Time drag mode began; onDragEnd sets it to -1, so only the first release can count as quick.
	/// </summary>
	private float DragModeTimer;
	/// <summary>
	/// In this mode, tapping another object selects it instead. Tapping empty space returns to
	/// NormalMode, which accepts the drag.
	/// </summary>
	public void DragMode(System.Action _onDragConfirm = null, System.Action _onDragCancel = null)
	{
		currentMode = MapControlMode.Drag;
		OnDragConfirm = _onDragConfirm;
		OnDragCancel = _onDragCancel;
		DragModeTimer = Time.time;

		ShowBubble(currentMapObject);

		MapObject.onMapObjectSelect = (MapObject _mapObject) =>
		{
			SelectMapObject(_mapObject);
			return false;
		};
		MapObject.onMapObjectLongPress = (MapObject mapObject) => { return false; };

		GameCamera.instance.onLongPressStart = null;
		GameCamera.instance.onLongPressCharging = null;
		GameCamera.instance.onLongPressBreak = null;
		GameCamera.instance.onEmptySpaceClick = () =>
		{
			NormalMode();
			DeselectCurrentMapObject(null);
		};
	}

	/// <summary>
	/// dirs[i] is the neighbour-offset index for leg i of the ring walk, and side[i] = (dirs[i] +
	/// 3) % 4 works out to {0, 1, 2, 3}. steps is shared scratch that each ApplyNavArea and
	/// GetSafetyNodes call overwrites.
	/// </summary>
	static int[] dirs = new int[] { 1, 2, 3, 0 };
	static int[] side = new int[] { (dirs[0] + 3) % 4, (dirs[1] + 3) % 4, (dirs[2] + 3) % 4, (dirs[3] + 3) % 4 };
	static int[] steps = new int[4];

	/// <summary>
	/// Nodes are stored row by row, so index = x + y * Width. Coordinates out of range give null,
	/// so the ring walk can run past the grid edge.
	/// </summary>
	private static GridNode GetNode(GridGraph _gg, int x, int y)
	{
		if (x < 0 || x >= _gg.Width || y < 0 || y >= _gg.Depth) return null;

		return _gg.nodes[x + y * _gg.Width];
	}
	/// <summary>
	/// Moves an object's grid claim to bounds. Old nodes that still point to the object are
	/// released, then nodes in bounds are claimed if they are free or if _override is set. With a
	/// null mapObject, only _override clears occupied nodes. Objects with UseSafety then rebuild
	/// their safety ring.
	/// </summary>
	public static void ApplyNavArea(Bounds bounds, MapObject mapObject = null, bool _override = false, bool _forceClear = false)
	{
		if (AstarPath.active == null)
		{
			return;
		}
		bounds.extents = new Vector3(bounds.extents.x + 0.05f, bounds.extents.y, bounds.extents.z + 0.05f);
		GridGraph g = AstarPath.active.astarData.gridGraph;
		List<GraphNode> nodes;
		if (mapObject != null)
		{

			Action<MapObject> _onApplyNavArea = OnApplyNavArea;

			if (_onApplyNavArea != null) _onApplyNavArea(mapObject);
			// Yard units and free walkers change nodes only when _forceClear is set, and they
			// never record Nodes or safety nodes.
			if (mapObject.ObjectType == MapObject.Type.YardUnit || mapObject.ObjectType == MapObject.Type.FreeWalker)
			{
				if (_forceClear)
				{

					nodes = g.GetNodesInArea(bounds);
					if (nodes == null) return;
					foreach (var node in mapObject.Nodes)
					{
						if (node.mapObject == mapObject)
						{
							node.mapObject = null;
							node.Penalty = basePenalty;
						}
					}
					foreach (GridNode node in nodes)
					{
						if (node.mapObject == null || _override)
						{
							node.mapObject = mapObject;
							node.Penalty = (uint)(mapObject ? mapObject.Penalty : 0);
						}
					}
				}
				return;
			}
		}

		nodes = g.GetNodesInArea(bounds);
		if (nodes == null) return;


		// Lowest and highest grid index among the claimed nodes. For a rectangle these are
		// opposite corners, and the x and z ranges are recovered from them below.
		int minTag = int.MaxValue;
		int maxTag = int.MinValue;

		if (mapObject != null)
		{
			foreach (var node in mapObject.Nodes)
			{
				if (node.mapObject == mapObject)
				{
					node.mapObject = null;
					node.Penalty = basePenalty;
				}
			}
		}

		foreach (GridNode node in nodes)
		{
			if (node.mapObject == null || _override)
			{
				node.mapObject = mapObject;
				node.Penalty = (uint)(mapObject ? mapObject.Penalty : 0);
				if (node.NodeInGridIndex < minTag) minTag = node.NodeInGridIndex;
				if (node.NodeInGridIndex > maxTag) maxTag = node.NodeInGridIndex;
			}
		}
		if (mapObject == null)
		{
			return;
		}

		// Every node in bounds is stored, including nodes left with other owners; the next call
		// releases only those still pointing here.
		mapObject.Nodes = nodes;

		if (!mapObject.UseSafety)
		{
			return;
		}

		// Example: Width 100, minTag 405 and maxTag 506 give x 5..6 and z 4..5.
		int nOuterMinX = minTag % g.Width;
		int nOuterMaxX = maxTag % g.Width;
		int nOuterMinZ = minTag / g.Width;
		int nOuterMaxZ = maxTag / g.Width;

		// Footprint size plus one ring cell on each side: x 5..6 gives 2 + 2 = 4.
		int ceiledMapSizeX = nOuterMaxX - nOuterMinX + 3;
		int ceiledMapSizeZ = nOuterMaxZ - nOuterMinZ + 3;

		steps[0] = ceiledMapSizeX;
		steps[1] = ceiledMapSizeZ;
		steps[2] = ceiledMapSizeX;
		steps[3] = ceiledMapSizeZ;

		// Removes this object from its former ring. Lists left empty become null, which
		// NodeIsAvailable reads through CountSafe.
		foreach (GridNode node in mapObject.SafetyNodes)
		{
			node.SafetyZones.Remove(mapObject);
			if (node.SafetyZones.Count == 0) node.SafetyZones = null;
		}
		mapObject.SafetyNodes.Clear();
		mapObject.BonusNodes.Clear();

		var nStartPosX = nOuterMinX - 1;
		var nStartPosZ = nOuterMinZ - 1;
		sbyte dirsInd = 0;
		// Walks four legs starting from the cell diagonal to the footprint's lowest corner. Each
		// leg visits steps[i] nodes and does not advance after its last node, so each corner is
		// visited twice; the Contains test keeps SafetyNodes unique. A 2x1 footprint gives legs of
		// 4, 3, 4 and 3 nodes: 14 visits and 10 distinct nodes. Each visit also adds the neighbour
		// in direction side[i] to BonusNodes.
		do
		{
			int steps1 = 0;
			while (steps1++ < steps[dirsInd])
			{
				GridNode cnSafety = GetNode(g, nStartPosX, nStartPosZ);
				GridNode cn = GetNode(g, nStartPosX + g.neighbourXOffsets[side[dirsInd]], nStartPosZ + g.neighbourZOffsets[side[dirsInd]]);
				if(cn != null)
				{
					mapObject.BonusNodes.Add(cn);
				}
				if (cnSafety != null && !mapObject.SafetyNodes.Contains(cnSafety))
				{
					mapObject.BonusNodes.Add(cnSafety);
					mapObject.SafetyNodes.Add(cnSafety);
					if (cnSafety.SafetyZones == null) cnSafety.SafetyZones = new List<MapObject>(4);
					cnSafety.SafetyZones.Add(mapObject);
				}
				if (steps1 != steps[dirsInd])
				{
					nStartPosX += g.neighbourXOffsets[dirs[dirsInd]];
					nStartPosZ += g.neighbourZOffsets[dirs[dirsInd]];
				}
			}
			dirsInd++;
		} while (dirsInd < 4);
	}
	/// <summary>
	/// Computes the same ring as ApplyNavArea for any bounds but registers nothing, and scans the
	/// graph first if it does not exist. Returns null when AstarPath, the graph or the nodes are
	/// missing.
	/// </summary>
	public static List<GridNode> GetSafetyNodes(Bounds _bounds)
	{
		if (AstarPath.active == null || AstarPath.active.astarData == null)
		{
			return null;
		}
		if (AstarPath.active.astarData.gridGraph == null)
		{
			AstarPath.active.astarData.Awake();
			AstarPath.active.Scan();
		}
		GridGraph g = AstarPath.active.astarData.gridGraph;
		if (g == null)
		{
			return null;
		}

		List<GraphNode> nodes = g.GetNodesInArea(_bounds);
		if (nodes == null || nodes.Count == 0) return null;

		int minTag = int.MaxValue;
		int maxTag = int.MinValue;

		foreach (GridNode node in nodes)
		{
			if (node.NodeInGridIndex < minTag) minTag = node.NodeInGridIndex;
			if (node.NodeInGridIndex > maxTag) maxTag = node.NodeInGridIndex;
		}

		int nOuterMinX = minTag % g.Width;
		int nOuterMaxX = maxTag % g.Width;
		int nOuterMinZ = minTag / g.Width;
		int nOuterMaxZ = maxTag / g.Width;

		int ceiledMapSizeX = nOuterMaxX - nOuterMinX + 3;
		int ceiledMapSizeZ = nOuterMaxZ - nOuterMinZ + 3;

		steps[0] = ceiledMapSizeX;
		steps[1] = ceiledMapSizeZ;
		steps[2] = ceiledMapSizeX;
		steps[3] = ceiledMapSizeZ;

		var nStartPosX = nOuterMinX - 1;
		var nStartPosZ = nOuterMinZ - 1;
		sbyte dirsInd = 0;
		List<GridNode> _safetyBonus = new List<GridNode>(ceiledMapSizeX * 2 + ceiledMapSizeZ * 2 + 4);
		do
		{
			int steps1 = 0;
			while (steps1++ < steps[dirsInd])
			{
				GridNode cnSafety = GetNode(g, nStartPosX, nStartPosZ);
				if (cnSafety != null && !_safetyBonus.Contains(cnSafety))
				{
					_safetyBonus.Add(cnSafety);
				}
				if (steps1 != steps[dirsInd])
				{
					nStartPosX += g.neighbourXOffsets[dirs[dirsInd]];
					nStartPosZ += g.neighbourZOffsets[dirs[dirsInd]];
				}
			}
			dirsInd++;
		} while (dirsInd < 4);
		return _safetyBonus;
	}
	/// <summary>
	/// Sizes are ceiled first. Odd sizes centre on a cell (x.5) and even sizes on a grid line, so
	/// footprint edges land on whole units. Example at x 4.8: size 3 gives 4.5 and spans 3..6,
	/// while size 2 gives 5 and spans 4..6.
	/// </summary>
	public static Vector3 SnapToNavGrid(Vector3 p, Vector3 _size)
	{
		p.y = 0;
		p.x = Mathf.CeilToInt(_size.x) % 2 != 0 ? Mathf.FloorToInt(p.x) + 0.5f : Mathf.Round(p.x);
		p.z = Mathf.CeilToInt(_size.z) % 2 != 0 ? Mathf.FloorToInt(p.z) + 0.5f : Mathf.Round(p.z);
		return p;
	}
	/// <summary>
	/// Moves the object itself; returns Vector3.zero for null.
	/// </summary>
	public static Vector3 SnapToNavGrid(MapObject mapObject)
	{
		if (mapObject != null)
		{
			Vector3 position = SnapToNavGrid(mapObject.transform.position, mapObject.MapSize);
			mapObject.transform.position = position;
			return position;
		}
		return Vector3.zero;

	}

	public void HideBonusBubble(List<Transform> transforms)
	{
		if (transforms == null) return;
		foreach (var t in transforms)
		{
			Bubbles.Hide(t, "bonus", 0f);
		}
	}

	/// <summary>
	/// The progress bubble appears once the press passes 20% and fills over the remaining 80%:
	/// progress 0.6 shows (0.6 - 0.2) / 0.8 = 0.5. It is hidden at full progress or when the press
	/// breaks. pb is captured per press, so each press creates its own bubble.
	/// </summary>
	void SetupBuildingLongPress()
	{
		GameCamera.instance.onLongPressStart = (_longPressTarget) => {

			MapObject mo = _longPressTarget.GetComponent<MapObject>();
			if (mo == null || ! mo.Draggable)
			{
				GameCamera.instance.onLongPressCharging = null;
				GameCamera.instance.onLongPressBreak = null;
				return;
			}
			ProgressBubble pb = null;
		
			GameCamera.instance.onLongPressCharging = (_unused, progress) => {
				if(mo == null) return;
				if (progress >= 1)
					Bubbles.Hide(mo.BubbleNode, "longpress");

				else if (progress > 0.2f)
				{
					if (pb == null)
					{
						pb = Bubbles.BProgress(Icons.Drag);
						Bubbles.ShowCustom(mo.BubbleNode, "longpress", pb);
					}
					pb.Set((progress - 0.2f) * (1 / 0.8f), null);
				}
			};
			GameCamera.instance.onLongPressBreak = () => {
				if (pb && mo!=null) Bubbles.Hide(mo.BubbleNode, "longpress");
			};
		};
	}
	/// <summary>
	/// Handles the camera's drag end while dragging. A release within 0.25 s of entering drag mode
	/// shows the confirm bubble with DragCancel and DoFlip and stays in drag mode. A later release
	/// deselects, which accepts the drag. Example: entering at 10.0 s, a release at 10.2 s asks and
	/// a release at 10.4 s accepts.
	/// </summary>
	void onDragEnd()
	{
		if (currentMode != MapControlMode.Drag || !currentMapObject) return;

		bool showConfirm = DragModeTimer > 0 && Time.time <= DragModeTimer + 0.25f;
		
		var _onDragEnd = BeforeDragEnd;
		if(_onDragEnd != null) _onDragEnd(ref showConfirm);
		if(HouseFenceBuilder.Instance != null)
			HouseFenceBuilder.Instance.ReBuild(currentMapObject.data.Entity.ID);

		if (!showConfirm)
		{
			// A finger that never took the building (it scrolled the view) leaves no drag to
			// finalize, and finalizing is what ends drag mode.
			if (!dragInProgress) NormalMode();
			DeselectCurrentMapObject(null);
		}
		else
		{
			Bubbles.ShowConfirm(currentMapObject.BubbleNode, null, () => 
			{
				DragCancel();
			}, DoFlip);
		}

		DragModeTimer = -1;
	}
	/// <summary>
	/// Same rule as the fallback at the end of NodeIsAvailable, but with no area, tag or fence
	/// checks, and the category is read straight from EntityData.
	/// </summary>
	public static bool NodeIsAvailableDefault(MapObject mo, GraphNode node)
	{
		return node.Walkable
			&& (node.SafetyZones.CountSafe() == 0 || (node.SafetyZones.Count <= 1 && node.SafetyZones.Contains(mo)) || mo.data.Entity.EntityData.Category == EntityCategory.Road)
			&& (node.mapObject == null || node.mapObject == mo);
	}
	/// <summary>
	/// The area checks apply to every category. Fences are allowed only on nodes owned by a house
	/// or lying in a safety ring (&amp;&amp; binds before ||). Other objects need tag 0 or 3 and
	/// then their own NodeIsAvailable if one is set. Otherwise the node must be walkable, outside
	/// any other object's ring (roads ignore rings), and unowned or owned by mo.
	/// </summary>
	public static bool NodeIsAvailable(MapObject mo, GraphNode node)
	{
		Area _nodeArea = AreaManager.GetArea(node.area);
		if (_nodeArea == null || !_nodeArea.Unlocked || _nodeArea.Mode != Area.AreaMode.Normal) return false;

		var _builder = mo.data.Entity as EntityBuilder;
		var _category = _builder == null ? mo.data.Entity.EntityData.Category : _builder.Entity.Category;
		if (_category == EntityCategory.Fence)
		{
			if (node.mapObject != null && node.mapObject.data.Entity.EntityData.Category == EntityCategory.House || node.GetMapObjectBySafetyNode() != null)
				return true;
			else
				return false;
		}

		if (node.Tag != 0 && node.Tag != 3) return false;

		if (mo.NodeIsAvailable != null) return mo.NodeIsAvailable(mo, mo.data.Entity.EntityData, node);

		return node.Walkable
			&& (node.SafetyZones.CountSafe() == 0 || (node.SafetyZones.Count <= 1 && node.SafetyZones.Contains(mo)) || _category == EntityCategory.Road)
			&& (node.mapObject == null || node.mapObject == mo);
	}
	/// <summary>
	/// Draw grid gizmos
	/// </summary>
	[Header("Editor Grid Drawing")]
	public int width = 50;
	public int height = 50;
	public int GridSize = 12;
	/// <summary>
	/// Editor-only grid, rounded down to whole GridSize steps. Width 50 and GridSize 12 give
	/// halfWidth 50 / 12 * 12 / 2 = 24, so lines fall at -24, -12, 0, 12 and 24. Lines are shifted
	/// one unit toward the main camera.
	/// </summary>
	void OnDrawGizmos()
	{
		Vector3 drawOffset = -Camera.main.transform.forward;
		int halfWidth = width / GridSize * GridSize / 2;
		int halfHeight = height / GridSize * GridSize / 2;
		Gizmos.color = new Color(1, 1, 1, 0.5f);
		for (int x = -halfWidth; x <= halfWidth; x += GridSize)
		{
			Gizmos.DrawLine(new Vector3(x, 0, -halfHeight) + drawOffset, new Vector3(x, 0, halfHeight) + drawOffset);
		}
		for (int y = -halfHeight; y <= halfHeight; y += GridSize)
		{
			Gizmos.DrawLine(new Vector3(-halfWidth, 0, y) + drawOffset, new Vector3(halfWidth, 0, y) + drawOffset);
		}
	}

	[Header("Camera Borders")]
	public BoxCollider MapBorders;

	#region Drag	

	/// <summary>
	/// Position at drag start; a failed DragAccept replaces it with lastAllowedPoint before
	/// reverting.
	/// </summary>
	private Vector3 objectOrigin;
	private bool flipOrigin;
	private Vector3 lastAllowedPoint;
	/// <summary>
	/// Result of the latest footprint check, read again by DragAccept.
	/// </summary>
	private bool allow;
	/// <summary>
	/// True from the first drag step until DragFinalize; while it is false, DragAccept and
	/// DragCancel return true at once.
	/// </summary>
	private bool dragInProgress = false;
	#endregion
}
