/*
 * Builds, tracks, selects, deletes and saves fences that ring houses on the pathfinding grid, one
 * record per house id in `fences`. AddFence and ReBuild both go through BuildFence, which takes
 * the ring of grid nodes around a house, moves blocked sides one node inward, trims corner tiles,
 * and instantiates one prefab per tile, turning entrance tiles into gates. OnClick sets
 * SelectedFence and shows the delete bubble, and the confirmation callback then deletes whatever
 * is selected. Navigation agents report steps through OnMobMove, which later plays gate
 * animations. Saved data holds only fence and house ids; Deserialize restores the records, and
 * their tiles are built by ReBuild, which InitReBuild runs on MapObject.OnAllCollidersActivated
 * once Deserialize has subscribed it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Events;

namespace Mimenia.SDK.Fences
{
    public class HouseFenceBuilder : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened builder wins; OnClick also goes through
        /// it.
        /// </summary>
        public static HouseFenceBuilder Instance;
        /// <summary>
        /// Its first bubble's BubbleButton is wired to the delete confirmation, and the group is
        /// moved over the selected fence while shown.
        /// </summary>
        public BubbleGroup DeleteButton;
        /// <summary>
        /// The fence that the parameterless DeleteFence acts on, set by OnClick or by
        /// DeleteFence(ushort) and cleared by DeselectFence.
        /// </summary>
        private HouseFence SelectedFence;
        /// <summary>
        /// Records used instead of saved data when Deserialize finds no "fence" array.
        /// </summary>
        public List<HouseFence> InitFences;
        /// <summary>
        /// Every fence record. Lookups by HouseId return the first match, so a second record for
        /// the same house is never found by them.
        /// </summary>
        private List<HouseFence> fences = new List<HouseFence>();
        /// <summary>
        /// DragFence moves tiles by currentPosition minus prevPosition. A currentPosition of zero
        /// marks a fresh drag, and ReBuild resets it to zero.
        /// </summary>
        Vector3 prevPosition;
        Vector3 currentPosition = Vector3.zero;

        /// <summary>
        /// Passed to the confirmation window opened by OnDeleteBubbleClick.
        /// </summary>
        private const string DeleteTag = "delete_fence";

        /// <summary>
        /// Reads the short "coins" local filter value of the house's fence entity and divides it by
        /// 100, e.g. 25 gives 0.25. It returns 0 when the house has no fence or the value is
        /// absent, since the default is 0.
        /// </summary>
        public float GetCoinBonus(ushort houseID)
        {
            var fence = GetFenceByHouseID(houseID);

            if (fence == null)
                return 0;

            var data = EntityDatabase.instance[fence.FenceID];
            var filterValues = Filter<FilterValuesGlobalData, FilterValuesLocalData>.GetLocals(data);
            var bonus = filterValues.GetValue<short>("coins", 0) / 100f;


            return bonus;
        }

        /// <summary>
        /// Registers Serialize and Deserialize with PlayerData under the "fence" key, so loading a
        /// player calls Deserialize.
        /// </summary>
        void Awake()
        {
            Instance = this;

            PlayerData.SerializationSubscribe<JsonObject>("fence", Serialize, Deserialize);
        }

        /// <summary>
        /// Hooks the rebuild and empty-click deselection only when the active player is the current
        /// one, so another player's fences are never rebuilt through InitReBuild.
        /// </summary>
        void Suscribe()
        {
            if (Player.Active.IsCurrent())
            {
                // InitReBuild removes itself after running once, so each subscription rebuilds one
                // time.
                MapObject.OnAllCollidersActivated += InitReBuild;
                GameCamera.OnEmptyClick += OnEmptyClick;
            }
        }

        /// <summary>
        /// Removing handlers that are not attached is harmless, so this runs safely before every
        /// Suscribe.
        /// </summary>
        void UnSuscribe()
        {
            MapObject.OnAllCollidersActivated -= InitReBuild;
            GameCamera.OnEmptyClick -= OnEmptyClick;
        }

        /// <summary>
        /// A parameterless overload beside Object.Destroy(Object). It only detaches the static
        /// event handlers, which would otherwise keep calling into a destroyed builder.
        /// </summary>
        void Destroy()
        {
            UnSuscribe();
        }

        void OnDestroy()
        {
            Destroy();
        }

        void OnEmptyClick()
        {
            DeselectFence();
        }

        /// <summary>
        /// Resolves the fence through the clicked tile's back-link. A hit highlights the fence's
        /// bounding box and shows the delete bubble. A miss deselects, unless the confirmation
        /// window is open, so a pending delete keeps its target.
        /// </summary>
        public void OnClick(FenceView target)
        {
            var houseFence = GetHouseFenceByTile(target);
            if (houseFence != null)
            {
                // Removed before it is added, so only one handler runs when the button is pressed.
                var deleteBubble = DeleteButton.bubbles[0].GetComponent<BubbleButton>();
                deleteBubble.onClick -= OnDeleteBubbleClick;
                deleteBubble.onClick += OnDeleteBubbleClick;

                // Bounding box of tile positions, starting from extreme values so the first tile
                // sets every bound.
                var minX = float.MaxValue;
                var minZ = float.MaxValue;
                var maxX = float.MinValue;
                var maxZ = float.MinValue;
                foreach (var tile in houseFence.FenceTiles)
                {
                    if (tile.go.transform.position.x < minX)
                        minX = tile.go.transform.position.x;
                    if (tile.go.transform.position.z < minZ)
                        minZ = tile.go.transform.position.z;
                    if (tile.go.transform.position.x > maxX)
                        maxX = tile.go.transform.position.x;
                    if (tile.go.transform.position.z > maxZ)
                        maxZ = tile.go.transform.position.z;
                }



                // Worked case: tile x from 2 to 6 and z from 1 to 5 give center (4, y, 3) and a
                // highlight size of 5 by 5. The +1 adds one tile width to the span between the
                // outer tile centers, and y comes from the first tile.
                Vector3 targetCenter = new Vector3((maxX + minX) / 2, houseFence.FenceTiles.First().go.transform.position.y, (maxZ + minZ) / 2);
                SelectionHighlight.instance.ShowHighlight(targetCenter, new Vector2(maxX - minX + 1, maxZ - minZ + 1));
                SelectedFence = houseFence;


                // The bubble floats 2 units up and 2 units along x and z from the center.
                DeleteButton.transform.position = targetCenter + 2 * Vector3.one;
                DeleteButton.gameObject.SetActive(true);
            }
            else if(!GUIManager.Instance.GetWindow<UIConfirmAction>().IsOpened)
            {
                 HouseFenceBuilder.Instance.DeselectFence();
            }
        }


        /// <summary>
        /// Uses -1 as a "not found" marker for the first fence of the house. It returns null when
        /// there is none, and otherwise the price of the fence entity, not of the house.
        /// </summary>
        public Item GetFencePrice(int houseId)
        {
            var fenceId = -1;
            foreach (var fence in fences)
            {
                if (fence.HouseId == houseId)
                {
                    fenceId = fence.FenceID;
                    break;
                }
            }

            if (fenceId == -1)
                return null;

            var prefabData = EntityDatabase.instance[fenceId];
            var price = EntityHelper.Price(prefabData);

            return price;
        }


        /// <summary>
        /// Compares nodes by reference across all tiles of all fences. houseId is written only on a
        /// hit, so on false the caller's value is unchanged.
        /// </summary>
        public bool CheckNodeHasFence(GraphNode node, ref ushort houseId)
        {
            foreach (var fence in fences)
                foreach (var tile in fence.FenceTiles)
                {
                    if (tile.Node == node)
                    {
                        houseId = fence.HouseId;
                        return true;
                    }
                }
            return false;
        }

        /// <summary>
        /// Counts the nodes under the object's bounding box that hold a fence tile or belong to an
        /// object whose entity ID equals houseId. True means some nodes count but not all, e.g. 2
        /// of 6 gives true, while 0 or 6 gives false.
        /// </summary>
        public bool CheckCrossFence(MapObject mo)
        {
            var count = 0;
            // houseId starts at 0 and carries over between nodes: once a fenced node is seen,
            // later nodes of that house's object also count.
            ushort houseId = 0;
            var gridGraph = AstarPath.active.astarData.gridGraph;
            var noDgnodes = gridGraph.GetNodesInArea(mo.BoundingBox);
            foreach (var node in noDgnodes)
            {
                MapObject NodeMapObject = node.GetMapObjectBySafetyNode();
                if (CheckNodeHasFence(node, ref houseId) || (NodeMapObject != null && NodeMapObject.data.Entity.ID == houseId))
                {
                    count++;
                }
            }
            return count != 0 && count != noDgnodes.Count;
        }

        /// <summary>
        /// The lambda calls DeleteFence at confirmation time, so it deletes whatever SelectedFence
        /// is then.
        /// </summary>
        void OnDeleteBubbleClick()
        {
            var window = GUIManager.Instance.OpenWindow<UIConfirmAction>();
            window.Init(() => DeleteFence(), null, DeleteTag);
            DeleteButton.gameObject.SetActive(false);
        }

        public void DeselectFence()
        {
            // DeleteButton is checked because this can run before it is assigned or after it is
            // destroyed.
            SelectedFence = null;
            if (DeleteButton != null)
            {
                DeleteButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves the house's tiles with the house during a drag. The first call after a reset lifts
        /// every tile by 0.64 instead of moving it. Later calls shift by the house's movement, e.g.
        /// house from (3,0,3) to (4,0,3) moves each tile +1 on x.
        /// </summary>
        public void DragFence(ushort houseId)
        {
            var fence = GetFenceByHouseID(houseId);
            if (fence == null)
                return;

            var foundEntity = Player.Current.Entities.GetEntityByID(houseId);
            prevPosition = currentPosition;
            currentPosition = foundEntity.ViewObjectPosition;

            foreach (var tile in fence.FenceTiles)
            {
                // prevPosition holds the old currentPosition here, so zero means this is the first
                // call since the last reset.
                if (prevPosition == Vector3.zero)
                {
                    tile.go.transform.position += new Vector3(0, 0.64f, 0);
                }
                else
                {
                    tile.go.transform.position += currentPosition - prevPosition;
                }

            }
        }

        void InitReBuild()
        {
            ReBuild();
            MapObject.OnAllCollidersActivated -= InitReBuild;
        }

        /// <summary>
        /// houseId -1 rebuilds every fence, otherwise only that house's fence. Tile objects are
        /// destroyed and the list emptied before BuildFence fills it again.
        /// </summary>
        public void ReBuild(int houseId = -1)
        {
            for (int i = 0; i < fences.Count; i++)
            {
                if (houseId == -1 || fences[i].HouseId == houseId)
                {
                    // Records with no tile list are skipped here and not built.
                    if (fences[i].FenceTiles == null)
                        continue;

                    foreach (var tile in fences[i].FenceTiles)
                    {
                        Destroy(tile.go);
                    }

                    fences[i].FenceTiles.Clear();

                    // A ref argument cannot bind to a list indexer, so the element goes through a
                    // local and is stored back.
                    var fence = fences[i];
                    BuildFence(ref fence);
                    fences[i] = fence;

                    // Resets the drag baseline, so the next DragFence lifts the rebuilt tiles
                    // instead of shifting them.
                    currentPosition = Vector3.zero;
                }
            }

        }

        /// <summary>
        /// Replaces a built fence of the house with a fresh one of the given type, then adds the
        /// new record after building its tiles.
        /// </summary>
        public void AddFence(EntityData fenceEntity, ushort houseId)
        {
            var houseFence = new HouseFence
            {
                FenceID = fenceEntity.id,
                HouseId = houseId
            };

            // FenceExists counts only fences that have tiles, so a record without tiles is not
            // deleted here.
            if (FenceExists(houseFence.HouseId))
            {
                DeleteFence(houseId);
            }
            BuildFence(ref houseFence);
            fences.Add(houseFence);
        }

        HouseFence GetFenceByHouseID(ushort houseID)
        {
            foreach (var fence in fences)
            {
                if (fence.HouseId == houseID)
                    return fence;
            }
            return null;
        }

        /// <summary>
        /// Routes through SelectedFence. If the house has no fence, the selection becomes null and
        /// only the highlight is hidden.
        /// </summary>
        public void DeleteFence(ushort houseID)
        {
            var fence = GetFenceByHouseID(houseID);

            SelectedFence = fence;


            DeleteFence();
        }

        void DeleteFence()
        {
            // The highlight is hidden even when nothing is selected. SelectedFence keeps the
            // removed record afterwards.
            SelectionHighlight.instance.Hide();
            if (SelectedFence != null)
            {
                foreach (var f in SelectedFence.FenceTiles)
                {
                    Destroy(f.go);
                }
                fences.Remove(SelectedFence);
            }
        }

        /// <summary>
        /// fenceId -1 matches any fence type. A record without built tiles never counts.
        /// </summary>
        public bool FenceExists(ushort houseID, int fenceId = -1)
        {
            foreach (var fence in fences)
                if (fence.HouseId == houseID)
                    if (fenceId == -1 || fence.FenceID == fenceId)
                        if (fence.FenceTiles.Count > 0)
                            return true;
            return false;
        }


        /// <summary>
        /// Builds the tiles of one fence in stages. It takes the ring of nodes around the house,
        /// then assigns each node a side, then runs three passes that each mark sides to move one
        /// node inward and drop their end tiles, and finally instantiates the tiles. The method
        /// returns with no tiles when the house entity or its map object is missing.
        /// </summary>
        void BuildFence(ref HouseFence houseFence)
        {
            Dictionary<Direction, int> tilesCountInRow = new Dictionary<Direction, int>()
            {
                {Direction.UP, 0},
                {Direction.LEFT, 0},
                {Direction.DOWN, 0},
                {Direction.RIGHT, 0}
            };

            var gridGraph = AstarPath.active.astarData.gridGraph;

            var playerEntity = Player.Current.Entities.GetEntityByID(houseFence.HouseId);
            if (playerEntity == null)
                return;
            var compositeMapObjectData = playerEntity.GetData<ComponentMapObjectData>();
            var mapObject = compositeMapObjectData.mapObject;
            if (mapObject == null)
                return;
            // The house footprint in whole nodes, used to size the two boxes below.
            var Width = (int)Math.Round(mapObject.MapSize.x);
            var Height = (int)Math.Round(mapObject.MapSize.z);
            var settings = playerEntity.GetSettings<ComponentMapObjectSettings>();
            var startPosition = settings.EntrancePosition;


            // The first node in a unit box at the entrance offset from the house. The tile on this
            // node becomes a door.
            var fentrance = gridGraph.GetNodesInArea(new Bounds(mapObject.transform.position + startPosition, Vector3.one)).First();

            var fenceTiles = new List<FenceTile>();

            var fenceNodes = new List<GraphNode>();
            var shiftingDirections = new Dictionary<Direction, bool>()
            {
                { Direction.DOWN, false },
                { Direction.UP, false },
                { Direction.LEFT, false },
                { Direction.RIGHT, false }
            };
            // The ring is the nodes in a box 4 larger than the footprint that are not in a box 2
            // larger. For a 3×3 house that is a 7×7 box minus a 5×5 box, 24 nodes if each box
            // holds one node per unit.
            foreach (var node in gridGraph.GetNodesInArea(new Bounds(mapObject.transform.position, new Vector3(Width + 4, 1, Height + 4))))
            {
                var msnodes = gridGraph.GetNodesInArea(new Bounds(mapObject.transform.position, new Vector3(Width + 2, 1, Height + 2)));
                if (!msnodes.Contains(node))
                {
                    fenceNodes.Add(node); 
                }
            }
            foreach (var node in fenceNodes)
            {
                // A node with a ring neighbour up or down lies on a vertical side. West of the
                // house center it gets RIGHT, east of it LEFT, so the direction names the side
                // rather than the node's place.
                if (fenceNodes.Contains(node.GetNeighboor(Direction.DOWN)) || fenceNodes.Contains(node.GetNeighboor(Direction.UP)))
                {
                    if (((Vector3)node.position).x < mapObject.transform.position.x)
                    {
                        var fenceTile = new FenceTile();
                        fenceTile.Node = node;
                        fenceTile.Direction = Direction.RIGHT;
                        fenceTiles.Add(fenceTile);
                    }
                }
                if (fenceNodes.Contains(node.GetNeighboor(Direction.DOWN)) || fenceNodes.Contains(node.GetNeighboor(Direction.UP)))
                {
                    if (((Vector3)node.position).x > mapObject.transform.position.x)
                    {
                        var fenceTile = new FenceTile();
                        fenceTile.Node = node;
                        fenceTile.Direction = Direction.LEFT;
                        fenceTiles.Add(fenceTile);
                    }
                }
                // Likewise, nodes on a horizontal side get UP below the center z and DOWN above
                // it. A ring corner has both kinds of neighbour, so it gets two tiles, one per
                // side.
                if (fenceNodes.Contains(node.GetNeighboor(Direction.LEFT)) || fenceNodes.Contains(node.GetNeighboor(Direction.RIGHT)))
                {
                    if (((Vector3)node.position).z < mapObject.transform.position.z)
                    {
                        var fenceTile = new FenceTile();
                        fenceTile.Node = node;
                        fenceTile.Direction = Direction.UP;
                        fenceTiles.Add(fenceTile);
                    }
                }
                if (fenceNodes.Contains(node.GetNeighboor(Direction.LEFT)) || fenceNodes.Contains(node.GetNeighboor(Direction.RIGHT)))
                {
                    if (((Vector3)node.position).z > mapObject.transform.position.z)
                    {
                        var fenceTile = new FenceTile();
                        fenceTile.Node = node;
                        fenceTile.Direction = Direction.DOWN;
                        fenceTiles.Add(fenceTile);
                        
                    }
                }
            }



            // First pass: a side is marked when one of its non-corner tiles sits on a node that
            // fails FenceAvailible or holds any map object, the house itself included.
            foreach (var fence in fenceTiles)
            {
                if (!FenceAvailible(fence.Node, playerEntity.ID) || (fence.Node.GetMapObjectBySafetyNode() != null))
                {
                    if (!IsCornerNode(fence.Node, fenceNodes))
                    {
                        shiftingDirections[fence.Direction] = true;
                    }
                }
            }


            RemoveCornerNodes(fenceTiles, shiftingDirections, fenceNodes);

            // Marked sides move one node toward the house, opposite to their direction label, e.g.
            // an UP tile goes to its DOWN neighbour.
            for (var i = 0; i < fenceTiles.Count; i++)
            {
                if (shiftingDirections[fenceTiles[i].Direction])
                {
                    switch (fenceTiles[i].Direction)
                    {
                        case Direction.UP:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.DOWN);
                            break;
                        case Direction.LEFT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.RIGHT);
                            break;
                        case Direction.DOWN:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.UP);
                            break;
                        case Direction.RIGHT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.LEFT);
                            break;
                    }
                }
            }

            // Refreshes fenceNodes from the moved tiles, so the corner checks in the next passes
            // use the new positions.
            fenceNodes.Clear();
            foreach (var fenceTile in fenceTiles)
            {
                fenceNodes.Add(fenceTile.Node);
            }

            shiftingDirections = new Dictionary<Direction, bool>()
            {
                { Direction.DOWN, false },
                { Direction.UP, false },
                { Direction.LEFT, false },
                { Direction.RIGHT, false }
            };

            // Second pass: the house's own map object no longer counts as an obstacle, only other
            // objects or unavailable nodes.
            for (var i = 0; i < fenceTiles.Count; i++)
            {
                if (!FenceAvailible(fenceTiles[i].Node, playerEntity.ID) || (fenceTiles[i].Node.GetMapObjectBySafetyNode() != null && fenceTiles[i].Node.GetMapObjectBySafetyNode() != mapObject))
                {
                    if (!IsCornerNode(fenceTiles[i].Node, fenceNodes))
                    {
                        shiftingDirections[fenceTiles[i].Direction] = true;
                    }
                }
            }

            // Corner pass: a blocked corner node holds two tiles. The first of the two in list
            // order marks its side while the other side is still unmarked, so only one side moves.
            // For example, if UP comes before RIGHT, UP is marked and RIGHT then sees UP marked
            // and stays.
            for (var i = 0; i < fenceTiles.Count; i++)
            {
                if (!FenceAvailible(fenceTiles[i].Node, playerEntity.ID) || (fenceTiles[i].Node.GetMapObjectBySafetyNode() != null && fenceTiles[i].Node.GetMapObjectBySafetyNode() != mapObject))
                {
                    if (IsCornerNode(fenceTiles[i].Node, fenceNodes))
                    {
                        foreach (var node in fenceTiles)
                        {
                            if (node.Node.NodeIndex == fenceTiles[i].Node.NodeIndex)
                            {
                                if (node != fenceTiles[i] && !shiftingDirections[node.Direction])
                                {
                                    shiftingDirections[fenceTiles[i].Direction] = true;
                                }
                            }
                        }
                    }
                }
            }

            RemoveCornerNodes(fenceTiles, shiftingDirections, fenceNodes);
            
            
            
            for (var i = 0; i < fenceTiles.Count; i++)
            {
                if (shiftingDirections[fenceTiles[i].Direction])
                {
                    switch (fenceTiles[i].Direction)
                    {
                        case Direction.UP:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.DOWN);
                            break;
                        case Direction.LEFT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.RIGHT);
                            break;
                        case Direction.DOWN:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.UP);
                            break;
                        case Direction.RIGHT:
                            fenceTiles[i].Node = fenceTiles[i].Node.GetNeighboor(Direction.LEFT);
                            break;
                    }
                }
            }
            
            fenceNodes.Clear();
            foreach (var fenceTile in fenceTiles)
            {
                fenceNodes.Add(fenceTile.Node);
            }


            shiftingDirections = new Dictionary<Direction, bool>()
            {
                { Direction.DOWN, false },
                { Direction.UP, false },
                { Direction.LEFT, false },
                { Direction.RIGHT, false }
            };

            // Third pass: a tile on a decoration marks its side when any node of that decoration
            // is neither under a tile nor one of the house's safety nodes. This covers a
            // decoration that only partly overlaps the fence.
            foreach (var fenceTile in fenceTiles)
            {
                if (fenceTile.Node.mapObject != null && fenceTile.Node.mapObject.data.Entity.EntityData.Category == EntityCategory.Decoration 
                    && fenceTile.Node.mapObject)
                {
                    foreach (var decorNode in fenceTile.Node.mapObject.Nodes)
                    {
                        var appropriateNode = fenceTiles.Find(x => x.Node.NodeIndex == decorNode.NodeIndex);
                        if (appropriateNode == null)
                        {
                            if(!mapObject.SafetyNodes.Contains(decorNode))
                                shiftingDirections[fenceTile.Direction] = true;
                        }
                            
                    }
                }
            }

            // Sides marked in the third pass are moved during instantiation below, not by a
            // separate shift loop.
            RemoveCornerNodes(fenceTiles, shiftingDirections, fenceNodes);

            {
                var entityPrefab = EntityDatabase.instance[houseFence.FenceID];

                GameObject go;


                // Each tile gets its back-link to the fence, a node (moved if its side is marked),
                // and an offset and rotation for its side.
                for (var i = 0; i < fenceTiles.Count; i++)
                {
                    var fence = fenceTiles[i];

                    fence.Fence = houseFence;

                    Vector3 translation = new Vector3(), rotation = new Vector3(), scale = new Vector3();

                    switch (fence.Direction)
                    {
                        case Direction.UP:
                            {
                                if (shiftingDirections[fence.Direction])
                                {
                                    // Marked sides move by the grid's stored neighbour offset for
                                    // that side's index, instead of GetNeighboor as in the earlier
                                    // moves.
                                    fence.Node = gridGraph.nodes[(fence.Node as GridNode).NodeInGridIndex + gridGraph.neighbourOffsets[2]];
                                }

                                // The tile sits half a node from its node center, on a cell edge,
                                // e.g. an UP tile at node (5,0,2) goes to (5,0,1.5). UP and DOWN
                                // turn 180° and LEFT and RIGHT turn 90°.
                                translation = fence.Node.position + new Vector3(0f, 0f, -0.5f);
                                rotation = new Vector3(0.0f, 180f, 0f);

                                tilesCountInRow[Direction.UP]++;
                                break;
                            }
                        case Direction.LEFT:
                            {
                                if (shiftingDirections[fence.Direction])
                                {
                                    fence.Node = gridGraph.nodes[(fence.Node as GridNode).NodeInGridIndex + gridGraph.neighbourOffsets[3]];
                                }
                                translation = fence.Node.position + new Vector3(0.5f, 0f, 0f);
                                rotation = new Vector3(0.0f, 90f, 0f);

                                tilesCountInRow[Direction.LEFT]++;
                                break;
                            }
                        case Direction.DOWN:
                            {
                                if (shiftingDirections[fence.Direction])
                                {
                                    fence.Node = gridGraph.nodes[(fence.Node as GridNode).NodeInGridIndex + gridGraph.neighbourOffsets[0]];
                                }
                                translation = fence.Node.position + new Vector3(0f, 0f, 0.5f);
                                rotation = new Vector3(0.0f, 180f, 0f);

                                tilesCountInRow[Direction.DOWN]++;
                                break;
                            }
                        case Direction.RIGHT:
                            {
                                if (shiftingDirections[fence.Direction])
                                {
                                    fence.Node = gridGraph.nodes[(fence.Node as GridNode).NodeInGridIndex + gridGraph.neighbourOffsets[1]];
                                }
                                translation = fence.Node.position + new Vector3(-0.5f, 0f, 0.0f);
                                rotation = new Vector3(0.0f, 90f, 0f);

                                tilesCountInRow[Direction.RIGHT]++;
                                break;
                            }
                    }


                    // The offset is added to the prefab's own position, so any position set in the
                    // prefab shifts every tile.
                    go = Instantiate(entityPrefab.prefab);


                    go.transform.position += translation;
                    go.transform.localScale += scale;
                    go.transform.Rotate(rotation);
                    // Tiles are parented to the builder, so they live under its transform.
                    go.transform.SetParent(transform);

                    // The view and tile point at each other. GetHouseFenceByTile and OpenGate rely
                    // on these links.
                    var view = go.GetComponent<FenceView>();
                    view.Tile = fence;
                    fence.View = view;
                    fence.go = view.gameObject;

                    houseFence.FenceTiles.Add(fence);

                    // The entrance node, or any tile whose node and outward neighbour both have
                    // tag 3, becomes a door. If SetDoor fails, the sprite is hidden, leaving a
                    // gap. Otherwise the animator is enabled, which OpenGate requires.
                    if(fence.Node.NodeIndex == fentrance.NodeIndex || IsEntrace(fence))
                    {
                        if (!view.SetDoor())
                        {
                            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
                            sprite.enabled = false;
                        }
                        else
                        {
                            var animator = go.GetComponent<Animator>();
                            animator.enabled = true;
                        }
                    }
                    else
                    {
                        view.SetFence();
                    }
                    
                }
            }

            // Runs in a separate loop, after every tile of this fence is instantiated and added.
            foreach (var fenceTile in fenceTiles)
            {
                fenceTile.View.Set();
            }
        }

        /// <summary>
        /// For each marked side, drops the tiles of the two perpendicular sides whose neighbour in
        /// that side's direction is not in fenceNodes. These are the perpendicular sides' end tiles
        /// at the marked side, which the inward move would otherwise overlap.
        /// </summary>
        void RemoveCornerNodes(List<FenceTile> fenceTiles, Dictionary<Direction, bool> shiftingDirections, List<GraphNode> fenceNodes)
        {
            var cornerNodes = new List<FenceTile>();
            foreach (var shiftingDir in shiftingDirections)
            {
                if (!shiftingDir.Value) continue;
                switch (shiftingDir.Key)
                {

                    case Direction.UP:
                        {
                            for (var i = 0; i < fenceTiles.Count; i++)
                            {
                                if (fenceTiles[i].Direction == Direction.LEFT || fenceTiles[i].Direction == Direction.RIGHT)
                                {
                                    if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.UP)))
                                    {
                                        cornerNodes.Add(fenceTiles[i]);
                                    }
                                }

                            }
                            break;
                        }
                    case Direction.LEFT:
                        {
                            for (var i = 0; i < fenceTiles.Count; i++)
                            {
                                if (fenceTiles[i].Direction == Direction.UP || fenceTiles[i].Direction == Direction.DOWN)
                                {
                                    if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.LEFT)))
                                    {
                                        cornerNodes.Add(fenceTiles[i]);
                                    }
                                }

                            }
                            break;
                        }
                    case Direction.DOWN:
                        {
                            for (var i = 0; i < fenceTiles.Count; i++)
                            {
                                if (fenceTiles[i].Direction == Direction.LEFT || fenceTiles[i].Direction == Direction.RIGHT)
                                {
                                    if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.DOWN)))
                                    {
                                        cornerNodes.Add(fenceTiles[i]);
                                    }
                                }

                            }
                            break;
                        }
                    case Direction.RIGHT:
                        {
                            for (var i = 0; i < fenceTiles.Count; i++)
                            {
                                if (fenceTiles[i].Direction == Direction.UP || fenceTiles[i].Direction == Direction.DOWN)
                                {
                                    if (!fenceNodes.Contains(fenceTiles[i].Node.GetNeighboor(Direction.RIGHT)))
                                    {
                                        cornerNodes.Add(fenceTiles[i]);
                                    }
                                }

                            }
                            break;
                        }
                }
            }

            // Tiles are collected first and removed afterwards, so the list is not changed while
            // it is being scanned.
            foreach (var cornerNode in cornerNodes)
            {
                fenceTiles.Remove(cornerNode);
            }
        }
        


        /// <summary>
        /// A node is not a corner when both vertical or both horizontal neighbours are in the zone,
        /// as on a straight side. A ring corner, or a node with no zone neighbours, returns true. A
        /// null node returns false.
        /// </summary>
        bool IsCornerNode(GraphNode node, List<GraphNode> zone)
        {
            if (node == null)
                return false;

            if ((zone.Contains(node.GetNeighboor(Direction.UP)) && zone.Contains(node.GetNeighboor(Direction.DOWN))) ||
                (zone.Contains(node.GetNeighboor(Direction.LEFT)) && zone.Contains(node.GetNeighboor(Direction.RIGHT))))
                return false;

            return true;
        }

        bool FenceAvailible(GraphNode node, ushort houseId)
        {
            // A node is unusable when it is null, has a tag other than 0 or 3, has area -1 or a
            // locked area, or holds a non-decoration object of another entity. In the last clause,
            // CheckNodeHasFence overwrites houseId with the owning fence's house, and the node's
            // object is compared against that.
            if (node == null || (node.Tag != 0 && node.Tag != 3) || node.area == -1 || !AreaManager.GetUnlocked(node.area) ||
                (node.mapObject && node.mapObject.data.Entity.ID != houseId && node.mapObject.data.Entity.EntityData.Category != EntityCategory.Decoration) ||
                (CheckNodeHasFence(node, ref houseId) && ((node.mapObject && node.mapObject.data.Entity.ID != houseId))))
                return false;

            return true;
        }

        /// <summary>
        /// A tile is an entrance when its node and its neighbour in the tile's direction both carry
        /// tag 3.
        /// </summary>
        bool IsEntrace(FenceTile fence)
        {
            switch (fence.Direction)
            {
                case Direction.DOWN:
                    {
                        var neighbourNode = fence.Node.GetNeighboor(Direction.DOWN);
                        if ((fence.Node.Tag == 3) && (neighbourNode.Tag == 3))
                            return true;
                        break;
                    }
                case Direction.RIGHT:
                    {
                        var neighbourNode = fence.Node.GetNeighboor(Direction.RIGHT);
                        if ((fence.Node.Tag == 3) && (neighbourNode.Tag == 3))
                            return true;
                        break;
                    }
                case Direction.UP:
                    {
                        var neighbourNode = fence.Node.GetNeighboor(Direction.UP);
                        if ((fence.Node.Tag == 3) && (neighbourNode.Tag == 3))
                            return true;
                        break;
                    }
                case Direction.LEFT:
                    {
                        var neighbourNode = fence.Node.GetNeighboor(Direction.LEFT);
                        if ((fence.Node.Tag == 3) && (neighbourNode.Tag == 3))
                            return true;
                        break;
                    }

            }
            return false;
        }

        /// <summary>
        /// After one second, maps both points to nodes. It opens a gate when the current node is an
        /// entrance tile and the next node is its neighbour in the tile's direction, then checks
        /// the same the other way round. Finally it clears WaitForGateCheck so the agent can
        /// trigger another check.
        /// </summary>
        IEnumerator<object> CheckGate(NavAgent target, Vector3 curPoint, Vector3 nextPoint)
        {
            float time_in_seconds = 1.0f;
            yield return new WaitForSeconds(time_in_seconds);

            var gridGraph = AstarPath.active.astarData.gridGraph;
            var curGateNode = gridGraph.GetNodesInArea(new Bounds(curPoint, Vector3.one)).First();
            var nextGateNode = gridGraph.GetNodesInArea(new Bounds(nextPoint, Vector3.one)).First();

            bool needOpen = false;

            ushort houseId = 0;
            if (CheckNodeHasFence(curGateNode, ref houseId))
            {
                foreach (var fenceTile in GetFenceByHouseID(houseId).FenceTiles)
                {
                    if (fenceTile.Node == curGateNode)
                    {
                        if (IsEntrace(fenceTile))
                        {
                            switch (fenceTile.Direction)
                            {
                                case Direction.DOWN:
                                    needOpen = curGateNode.GetNeighboor(Direction.DOWN) == nextGateNode;
                                    break;
                                case Direction.UP:
                                    needOpen = curGateNode.GetNeighboor(Direction.UP) == nextGateNode;
                                    break;
                                case Direction.LEFT:
                                    needOpen = curGateNode.GetNeighboor(Direction.LEFT) == nextGateNode;
                                    break;
                                case Direction.RIGHT:
                                    needOpen = curGateNode.GetNeighboor(Direction.RIGHT) == nextGateNode;
                                    break;
                            }
                        }
                        break;
                    }
                }
            }

            if (needOpen)
            {
                StartCoroutine(OpenGate(houseId, curGateNode));
            }


            // houseId keeps the first lookup's value when the next node has no fence, and the
            // check only uses it on a hit.
            needOpen = false;
            if (CheckNodeHasFence(nextGateNode, ref houseId))
            {
                foreach (var fenceTile in GetFenceByHouseID(houseId).FenceTiles)
                {
                    if (fenceTile.Node == nextGateNode)
                    {
                        if (IsEntrace(fenceTile))
                        {
                            switch (fenceTile.Direction)
                            {
                                case Direction.DOWN:
                                    needOpen = nextGateNode.GetNeighboor(Direction.DOWN) == curGateNode;
                                    break;
                                case Direction.UP:
                                    needOpen = nextGateNode.GetNeighboor(Direction.UP) == curGateNode;
                                    break;
                                case Direction.LEFT:
                                    needOpen = nextGateNode.GetNeighboor(Direction.LEFT) == curGateNode;
                                    break;
                                case Direction.RIGHT:
                                    needOpen = nextGateNode.GetNeighboor(Direction.RIGHT) == curGateNode;
                                    break;
                            }
                        }
                        break;
                    }
                }
            }

            if (needOpen)
            {
                StartCoroutine(OpenGate(houseId, nextGateNode));
            }


            target.WaitForGateCheck = false;
        }

        /// <summary>
        /// Allows one pending check per agent. Moves reported while a check is pending are dropped,
        /// not queued.
        /// </summary>
        public void OnMobMove(NavAgent target, Vector3 curPoint, Vector3 nextPoint)
        {
            if (!target.WaitForGateCheck)
            {
                StartCoroutine(CheckGate(target, curPoint, nextPoint));
                target.WaitForGateCheck = true;
            }
        }

        /// <summary>
        /// Plays "openGate" on the gate node's view, then "closedGate" two seconds later. It does
        /// nothing unless the view's animator is enabled, which BuildFence does only for doors
        /// whose SetDoor succeeded.
        /// </summary>
        IEnumerator<object> OpenGate(ushort houseID, GraphNode gateNode)
        {
            var fence = GetFenceByHouseID(houseID);
            FenceView fv = null;
            foreach (var tile in fence.FenceTiles)
            {
                if (tile.Node.NodeIndex == gateNode.NodeIndex)
                {
                    fv = tile.View;
                    break;
                }
            }
            if (fv != null && fv.GetComponent<Animator>() && fv.GetComponent<Animator>().enabled)
            {
                fv.GetComponent<Animator>().CrossFade("openGate", 0f);
                yield return new WaitForSeconds(2.0f);
                // A destroyed Unity object compares equal to null, so a tile removed during the
                // wait is skipped.
                if (fv != null)
                {
                    fv.GetComponent<Animator>().CrossFade("closedGate", 0f);
                }
            }


        }

        /// <summary>
        /// Returns null for a missing view or for a view not linked to a tile.
        /// </summary>
        public HouseFence GetHouseFenceByTile(FenceView go)
        {
            return (go == null || go.Tile == null) ? null : go.Tile.Fence;
        }

        #region Serialization

        /// <summary>
        /// Saves only the fence entity id ("eId") and house id of each record. Tiles are not saved
        /// because BuildFence recreates them from these ids.
        /// </summary>
        public JsonObject Serialize(Player player)
        {

            var list = new JsonArray(fences.Count);
            var i = 0;
            foreach (var fence in fences)
            {
                var eId = fence.FenceID;

                var houseSerialized = new JsonObject
                {
                    {"eId", eId},
                    {"houseID", fence.HouseId}
                };
                list.Add(houseSerialized);
                i++;
            }
            return new JsonObject
                    {
                        { "fence", list },
                    };
        }

        /// <summary>
        /// Destroys every tile object and empties the record list. SelectedFence is left as is.
        /// </summary>
        void Clear()
        {
            foreach (var fence in fences)
            {
                foreach (var tile in fence.FenceTiles)
                {
                    Destroy(tile.go);
                }
            }
            fences.Clear();
        }

        /// <summary>
        /// Replaces all fences with the saved records, where missing fields default to house 0 and
        /// id 0. Without a "fence" array, the InitFences records are added as they are. The new
        /// records have no tiles until InitReBuild runs.
        /// </summary>
        public void Deserialize(Player player, JsonObject _data)
        {
  
            Clear();
            if (DeleteButton != null)
            {
                DeleteButton.gameObject.SetActive(false);
            }

            var list = JSONHelper.Get<JsonArray>(_data, "fence", null);
            if (list != null)
            {
                foreach (JsonObject element in list)
                {
                    ushort houseID = JSONHelper.Get(element, "houseID", (ushort)0);
                    int fenceId = JSONHelper.Get(element, "eId", 0);

                    var newFence = new HouseFence
                    {
                        FenceID = fenceId,
                        HouseId = houseID
                    };

                    fences.Add(newFence);

                }
            }
            else
            { 
                fences.AddRange(InitFences);


            }

            // Unsubscribing first keeps repeated loads from attaching the handlers twice. Suscribe
            // then reattaches them only for the current player.
            UnSuscribe();
            Suscribe();
        }

        #endregion

    }
}
