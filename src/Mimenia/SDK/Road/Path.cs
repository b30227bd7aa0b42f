/*
 * Keeps a grid of footpath cells beside the road held by TheRoad.Instance. Outside edit mode, a
 * click on empty map selects a segment and offers a delete bubble. In edit mode, clicks and flag
 * drags add cells, and a Seeker routes each new cell toward the nearest path cell or a cell around
 * a road point. New cells stay unconfirmed until ConfirmChanges takes payment or CancelChanges
 * rolls them back. Path cells carry node tag 3, which SetTags writes and DeleteTags clears, and
 * the confirmed cells are saved under "pathPoints".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.GUI;
using Pathfinding;

namespace Mimenia.SDK.Road
{
    [ExecuteInEditMode]
    public class Path : RoadBase
    {
        /// <summary>
        /// Set in Awake, so if more than one Path wakes, the last one wins; PathFlag and
        /// PathFragment reach the path only through this field.
        /// </summary>
        public static Path Instance;
        /// <summary>
        /// The flags are shown only in edit mode; RefreshFlags moves only Flags[0], so the array
        /// needs at least one element once editing starts.
        /// </summary>
        public RoadFlagBase[] Flags;
        /// <summary>
        /// Its first bubble is the one PreClick hit-tests and MapClick wires to
        /// OnDeleteBubbleClick.
        /// </summary>
        public BubbleGroup DeleteButton;

        /// <summary>
        /// Road points that CheckCross made into crossings during the current edit; CancelChanges
        /// sets their IsCross back to false, and ConfirmChanges keeps it and empties the list.
        /// </summary>
        List<RoadPoint> RoadCrossPoints = new List<RoadPoint>();
        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            GameCamera.instance.preClick += PreClick;
            GameCamera.OnClick += MapClick;
            PlayerData.SerializationSubscribe("pathPoints", Serialize, Deserialize);
        }

        /// <summary>
        /// Builds each point's Type as a sum of neighbour flags: 1 for a path cell one CellWidth to
        /// the right, 2 for the left, 4 for one CellHeight toward -y and 8 toward +y. For example,
        /// a cell with neighbours on the right and below sums to 1 + 4 = 5. Without a road
        /// instance, the base calculation is used.
        /// </summary>
        protected override void ReCalPointTypes()
        {
            if (TheRoad.Instance != null)
            for (var i = 0; i < Points.Values.Count; i++)
            {
                var item = Points.Values.ToArray()[i];
                // Reset first, because the flags below are added with += and would otherwise pile
                // onto the previous pass.
                item.Type = RoadPointType.None;

                if (HavePoint(item.Point + new Vector2(CellWidth, 0)))
                    item.Type += 1;
                if (HavePoint(item.Point + new Vector2(-CellWidth, 0)))
                    item.Type += 2;
                if (HavePoint(item.Point + new Vector2(0, -CellHeight)))
                    item.Type += 4;
                if (HavePoint(item.Point + new Vector2(0, CellHeight)))
                    item.Type += 8;
            }
            else
            {
                base.ReCalPointTypes();
            }

        }
        /// <summary>
        /// Subscribed in EditModeOn. The click becomes a nav cell, and only a free, available cell
        /// becomes CurrentPoint and the start of a routed build.
        /// </summary>
        public void MapClickEdit(Vector2 worldPoint)
        {
            var newPoint = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint), this);
            if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
            {
                CurrentPoint = newPoint;
                StartCoroutine(AutomaticBuild());
            }
        }
        /// <summary>
        /// Hides the delete bubble on any click that does not hit that bubble's first button on the
        /// clickable layer within 500 units.
        /// </summary>
        void PreClick()
        {
            Ray r = Extensions.MouseRay(GameCamera.instance.camera);
            RaycastHit hit;
            if (!Physics.Raycast(r, out hit, 500f, (int)LayersManager.clickable) || hit.transform != DeleteButton.bubbles[0].transform)
                DeleteButton.gameObject.SetActive(false);
        }
        /// <summary>
        /// Runs only for the current player, and only when the click hit neither a passed object
        /// nor anything clickable. If the selected point is not marked NotDeleted, the bubble is
        /// placed 2 units up, with the point's x and y mapped to world x and z.
        /// </summary>
        void MapClick(Transform obj)
        {
            if (!Player.Active.IsCurrent()) return;
            Ray r = Extensions.MouseRay(GameCamera.instance.camera);
            RaycastHit hit;
            if (obj == null && !Physics.Raycast(r, out hit, 500f, (int)LayersManager.clickable))
            {
                SelectRoadPart();
                if (CurrentPoint != null && !CurrentPoint.NotDeleted)
                {
                    DeleteButton.gameObject.SetActive(true);
                    DeleteButton.transform.position = new Vector3(CurrentPoint.PointToWorld.x, 2, CurrentPoint.PointToWorld.y);
                    // The handler is removed before it is added, so only one runs when the button
                    // is pressed.
                    var deleteBubble = DeleteButton.bubbles[0].GetComponent<BubbleButton>();
                    deleteBubble.onClick -= OnDeleteBubbleClick;
                    deleteBubble.onClick += OnDeleteBubbleClick;
                }

            }
        }

        /// <summary>
        /// Asks for confirmation; both answers hide the bubble, and only a confirm starts the
        /// Delete coroutine.
        /// </summary>
        private void OnDeleteBubbleClick()
        {
            var confirm = GUIManager.Instance.OpenWindow<UIConfirmAction>();
            confirm.Init(delegate
            {
                StartCoroutine(Delete());
                DeleteButton.gameObject.SetActive(false);
            }, delegate
            {
                DeleteButton.gameObject.SetActive(false);
            }, DeleteRoadTag);
        }

        /// <summary>
        /// The route is asked from CurrentPoint to the closest candidate from
        /// GetSortedByDistancePoints. Passed nodes are made unwalkable so the route avoids them,
        /// and a Seeker is added the first time one is missing. The coroutine yields once; the
        /// cells are added in OnAfterPathFind when the Seeker callback fires.
        /// </summary>
        protected override IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
        {
            // First needs at least one candidate, so there must be a path point or a road point
            // with a valid area.
            var destinationPoint = GetSortedByDistancePoints(CurrentPoint).First();

            if (disabledNodes != null)
                foreach (var node in disabledNodes)
                {
                    node.Walkable = false;
                }
            var pathfind = gameObject.GetComponent<Seeker>();
            if (pathfind == null)
                pathfind = gameObject.AddComponent<Seeker>();
            pathfind.StartPath(CurrentPoint.PointToWorld3D, destinationPoint.PointToWorld3D, delegate (Pathfinding.Path p)
            {
                // Walkability is restored inside the callback, so the nodes stay blocked until the
                // search has returned its result.
                if (disabledNodes != null)
                    foreach (var node in disabledNodes)
                    {
                        node.Walkable = true;
                    }
                StartCoroutine(OnAfterPathFind(p));
            });
            yield return null;
        }

        /// <summary>
        /// Each waypoint becomes a cell, skipping cells that already exist or are unavailable. In
        /// edit mode, an empty route still adds the clicked cell alone, and added cells are kept
        /// unconfirmed while price and flags refresh. Outside edit mode, they are committed at
        /// once.
        /// </summary>
        IEnumerator OnAfterPathFind(Pathfinding.Path p)
        {
            if (p.vectorPath.Count == 0 && EditMode)
                p.vectorPath.Add(CurrentPoint.PointToWorld3D);

            foreach (var point in p.vectorPath)
            {
                var pathPoint = new RoadPoint(point, this);

                if (HavePoint(pathPoint.Point) || !pathPoint.IsAvailible()) continue;

                var node = pathPoint.GetPointNodes().First();
                // Only the first node decides: any nonzero tag, from the road or the path, marks
                // the new cell as a crossing.
                if (node.Tag != 0)
                {
                    pathPoint.IsCross = true;
                }
                base.AddPoint(pathPoint);

                if (EditMode)
                    UnconfirmedPoints.Add(pathPoint);
            }

            if (!EditMode)
                base.ConfirmChanges();
            else
            {
                GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
                RefreshFlags();
            }
            ReBuild(true);
            yield return null;
        }

        /// <summary>
        /// Counts unconfirmed cells that lie on no road point's nodes and multiplies by the pack
        /// price. For example, with 5 unconfirmed cells, 2 of them on road nodes and a price of 10,
        /// the result is 3 × 10 = 30.
        /// </summary>
        protected override int GetPrice()
        {
            int pointToConnect = 0;
            foreach (var point in UnconfirmedPoints)
            {
                bool need = false;
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    if (road.NodesContainPoint(point))
                    {
                        need = true;
                        break;
                    }
                }
                if (!need) pointToConnect++;
            }
            return pointToConnect * RoadBuilder.Pack.price;
        }

        public void AddPoint(Vector3 worldPoint)
        {
            AddPoint(new RoadPoint(worldPoint, this));
        }

        /// <summary>
        /// With _automaticBuild false, used by flag dragging, a single cell is added without
        /// routing. CurrentPoint is set before the checks, so a rejected cell still becomes
        /// current.
        /// </summary>
        public void AddPoint(RoadPoint newPoint, bool _automaticBuild = true)
        {

            if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
            {
                CurrentPoint = newPoint;
                if (_automaticBuild)
                    StartCoroutine(AutomaticBuild());
                else
                {
                    var nodes = newPoint.GetPointNodes();
                    // A cell with no nodes, or whose first node is already tagged, is refused and
                    // edit mode is not entered.
                    if (nodes.Count == 0) return;

                    var node = nodes.First();

                    if (node.Tag != 0) return;

                    base.AddPoint(newPoint);
                    if (EditMode)
                    {
                        CheckCross(newPoint);
                        UnconfirmedPoints.Add(newPoint);
                    }
                    ReBuild(true);
                    RefreshFlags();
                    GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
                }
                // EditModeOn acts only when CurrentPoint is set, which the line above guarantees.
                if (!EditMode)
                    EditModeOn();
            }
        }

        /// <summary>
        /// Removes cells without clearing their tags; rebuild false lets a caller such as
        /// BuildPathForHouse skip the redraw and route right after.
        /// </summary>
        public void Delete(IEnumerable<RoadPoint> points, bool rebuild = true)
        {
            foreach (var point in points)
            {
                RemovePoint(point);
            }
            if (rebuild)
                ReBuild(true);
        }

        /// <summary>
        /// Removes the line through CurrentPoint. For each removed cell, its tag 3 is cleared and
        /// the road's own tags are written again on every road point, so cells shared with the road
        /// get the road's tags back.
        /// </summary>
        public override IEnumerator Delete()
        {
            foreach (var point in GetLine(CurrentPoint))
            {
                RemovePoint(point);
                DeleteTags(point);

                foreach (var i in TheRoad.Instance.Points.Values)
                {
                    TheRoad.Instance.SetTags(i);
                }
            }

            if (TheRoad.Instance != null)
                TheRoad.Instance.RefreshCrosses();

            ReBuild(true);
            yield return null;
        }
        /// <summary>
        /// Clears path tags on every cell, then Init resets the points to InitPoints and redraws.
        /// </summary>
        public void DeleteAll()
        {
            CurrentPoint = null;
            foreach (var p in Points.Values)
            {
                DeleteTags(p);
            }

            if (TheRoad.Instance != null)
                TheRoad.Instance.RefreshCrosses();

            Init(InitPoints);
            ReBuild(true);
        }
        /// <summary>
        /// Does nothing without a CurrentPoint. Otherwise it subscribes MapClickEdit, opens the
        /// edit window with confirm and cancel handlers and shows the flags; EditModeOff undoes
        /// these three steps.
        /// </summary>
        protected override void EditModeOn()
        {
            if (CurrentPoint != null)
            {
                WindowBackground.Instance.MapClick += MapClickEdit;
                var confirmInterface = GUIManager.Instance.OpenWindow<UIRoadEditInterface>();
                confirmInterface.Init(
                delegate
                {
                    ConfirmChanges();
                }, CancelChanges);

                foreach (var i in Flags) i.gameObject.SetActive(true);
            }
        }

        protected override void EditModeOff()
        {
            WindowBase.Close<UIRoadEditInterface>();
            WindowBackground.Instance.MapClick -= MapClickEdit;
            foreach (var i in Flags) i.gameObject.SetActive(false);
        }

        /// <summary>
        /// For each road point whose nodes hold the target cell, the point is checked against all
        /// road points. If that finds a match and the point is a straight LineLR or LineUD piece
        /// not yet a crossing, it becomes a crossing, is recorded for undo and the road is redrawn.
        /// </summary>
        protected override void CheckCross(RoadPoint targetPoint)
        {
            if (TheRoad.Instance != null)
            {
                foreach (var point in TheRoad.Instance.Points.Values)
                {
                    if (point.NodesContainPoint(targetPoint))
                    {
                        bool isCross = false;
                        foreach (var point2 in TheRoad.Instance.Points.Values)
                        {
                            if (point.NodesContainPoint(point2))
                            {
                                isCross = true;
                                break;
                            }
                        }

                        if (isCross && !point.IsCross)
                        {
                            if (point.Type == RoadPointType.LineLR || point.Type == RoadPointType.LineUD)
                            {
                                point.IsCross = true;
                                RoadCrossPoints.Add(point);
                                TheRoad.Instance.ReBuild(true);
                            }
                        }
                    }
                }
            }
        }

        protected override void RefreshFlags()
        {
            Flags[0].MoveToDefault();
        }


        /// <summary>
        /// Counts unconfirmed cells off road nodes, as GetPrice does, and passes that count to
        /// RoadBuilder.TakeMoney. If it returns false, its callbacks may later re-enter with forced
        /// true, which skips payment, or cancel. On success, crossings are kept, road crosses
        /// refresh, edit mode closes and the base commits.
        /// </summary>
        public override void ConfirmChanges(bool forced = false)
        {
            ReBuild(true);
            int needMoney = 0;
            foreach (var point in UnconfirmedPoints)
            {
                needMoney += 1;
                foreach (var road in TheRoad.Instance.Points.Values)
                {
                    if (road.NodesContainPoint(point))
                    {
                        needMoney -= 1;
                        break;
                    }
                }
            }
            if (forced || RoadBuilder.TakeMoney(needMoney, delegate
             {
                 ConfirmChanges(true);
             }, CancelChanges))
            {
                foreach (var point in RoadCrossPoints)
                {
                    point.IsCross = true;
                }
                RoadCrossPoints.Clear();

                if (TheRoad.Instance != null)
                    TheRoad.Instance.RefreshCrosses();

                EditModeOff();
                base.ConfirmChanges();
            }
        }
        /// <summary>
        /// Reverts only the crossings this edit created and redraws the road before the base
        /// discards unconfirmed cells; edit mode is then closed and the path redrawn.
        /// </summary>
        public override void CancelChanges()
        {
            foreach (var point in RoadCrossPoints)
            {
                point.IsCross = false;
            }
            RoadCrossPoints.Clear();

            if (TheRoad.Instance != null)
                TheRoad.Instance.ReBuild(true);

            base.CancelChanges();
            EditModeOff();
            ReBuild(true);
        }

        /// <summary>
        /// Returns true as soon as any of the four grid neighbours is a path cell outside the
        /// current road point's nodes. The same four lookups repeat for each road point, so with no
        /// road points the result is false.
        /// </summary>
        public override bool HaveNeiberhoods(RoadPoint pathPoint)
        {
            foreach (var roadPoint in TheRoad.Instance.Points.Values)
            {
                var neiberPointAddress = PointAddress(pathPoint.Point + new Vector2(CellWidth, 0));
                if (Points.ContainsKey(neiberPointAddress) && !roadPoint.NodesContainPoint(Points[neiberPointAddress])) return true;

                neiberPointAddress = PointAddress(pathPoint.Point + new Vector2(-CellWidth, 0));
                if (Points.ContainsKey(neiberPointAddress) && !roadPoint.NodesContainPoint(Points[neiberPointAddress])) return true;

                neiberPointAddress = PointAddress(pathPoint.Point + new Vector2(0, -CellHeight));
                if (Points.ContainsKey(neiberPointAddress) && !roadPoint.NodesContainPoint(Points[neiberPointAddress])) return true;

                neiberPointAddress = PointAddress(pathPoint.Point + new Vector2(0, CellHeight));
                if (Points.ContainsKey(neiberPointAddress) && !roadPoint.NodesContainPoint(Points[neiberPointAddress])) return true;
            }
            return false;
        }
        /// <summary>
        /// Candidates are every path cell plus, for each road point in a valid area, the 3×3 block
        /// of cells centred on it. For example, a road point at world (10, 20) with cells 2 wide
        /// adds x in {8, 10, 12} and z in {18, 20, 22}.
        /// </summary>
        protected override RoadPoint[] GetSortedByDistancePoints(RoadPoint currentPoint)
        {
            var sortedPoints = Points.Values.ToList();
            var sortedRoadPoints =
                TheRoad.Instance.Points.Values.ToList().FindAll(x => x.GetPointNodes().Count != 0 && x.GetPointNodes().First().area != -1);


            if (TheRoad.Instance != null)
                foreach (var roadPoint in sortedRoadPoints)
                {
                    {
                        for (var x = -CellWidth; x <= CellWidth; x += CellWidth)
                        {
                            for (var z = -CellHeight; z <= CellHeight; z += CellHeight)
                            {
                                var newPosition = new Vector3(roadPoint.PointToWorld.x + x, 0, roadPoint.PointToWorld.y + z);
                                sortedPoints.Add(new RoadPoint(newPosition, this));
                            }
                        }
                    }
                }

            // This is a bubble sort by grid distance to currentPoint, nearest first. Only strict >
            // swaps, so ties keep their order and existing path cells come before road-side cells.
            for (int write = 0; write < sortedPoints.Count - 1; write++)
            {
                for (int sort = 0; sort < sortedPoints.Count - write - 1; sort++)
                {
                    if (Vector2.Distance(sortedPoints[sort].Point, currentPoint.Point) >
                              Vector2.Distance(sortedPoints[sort + 1].Point, currentPoint.Point))
                    {

                        RoadPoint tmp = sortedPoints[sort];
                        sortedPoints[sort] = sortedPoints[sort + 1];
                        sortedPoints[sort + 1] = tmp;

                    }
                }
            }
            return sortedPoints.ToArray();
        }

        /// <summary>
        /// Tags a cell 3 only when it has exactly one node and that node's tag is not 2; cells with
        /// several nodes are left alone.
        /// </summary>
        public override void SetTags(RoadPoint pPoint)
        {
            var nodes = pPoint.GetPointNodes();
            if (nodes.Count == 1 && nodes[0].Tag != 2)
            {
                nodes[0].Tag = 3;
            }
        }
        /// <summary>
        /// Clears only tag 3, so road tags on the same nodes survive.
        /// </summary>
        protected override void DeleteTags(RoadPoint roadPoint)
        {
            var nodes = roadPoint.GetPointNodes();
            foreach (var point in nodes)
            {
                if (point.Tag == 3)
                    point.Tag = 0;
            }
        }

        /// <summary>
        /// Removes path cells inside the blocked nodes, then starts from the entrance cell. If the
        /// entrance is unavailable, it uses the first still-walkable blocked node; if none is
        /// found, the unavailable entrance is kept. It then routes with those nodes blocked.
        /// </summary>
        public IEnumerator BuildPathForHouse(List<GraphNode> disabledNodes, Vector3 entrace)
        {

            Delete(FindRoadInNodes(disabledNodes), false);

            var destinationPoint = new RoadPoint(entrace, this);
            if (!destinationPoint.IsAvailible())
                foreach (var node in disabledNodes)
                {
                    if (node.Walkable)
                    {
                        destinationPoint = new RoadPoint(node.position, this);
                        break;
                    }
                }

            if (!HavePoint(destinationPoint.Point))
            {
                CurrentPoint = destinationPoint;
                StartCoroutine(AutomaticBuild(disabledNodes));
            }
            yield return null;
        }

        /// <summary>
        /// Only confirmed cells are saved: unconfirmed ones are removed from the copy first.
        /// </summary>
        public JsonObject Serialize(Player player)
        {
            var pathPoints = Points.Values.ToList();
            foreach (var point in UnconfirmedPoints)
            {
                pathPoints.Remove(point);
            }
            return Serialize(pathPoints.ToArray(), "pathPoints");
        }

        /// <summary>
        /// After loading, every cell gets its tag again and the delete bubble is hidden before the
        /// redraw.
        /// </summary>
        public void Deserialize(Player player, JsonObject _data)
        {
            base.Deserialize(_data, "pathPoints");

            foreach (var point in Points.Values)
            {
                SetTags(point);
            }
            DeleteButton.gameObject.SetActive(false);
            ReBuild(true);
        }

    }
}
