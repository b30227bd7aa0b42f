/*
 * Maintains a road layer on the cell grid on top of RoadBase: it adds and deletes road cells, tags
 * the pathfinding graph nodes under them and resolves crossings with the Path singleton. Adding a
 * point switches on edit mode, which routes map clicks to MapClickEdit and opens
 * UIRoadEditInterface. That window's confirm and cancel lead to ConfirmChanges, which charges
 * through RoadBuilder, or to CancelChanges, which restores the Path cells collected in PathInside.
 * Graph node tags are set to 1 under road cells, 0 after deletion, 2 for sidewalk and 3 on Path
 * cells under a deleted road. Confirmed points are saved and loaded through PlayerData.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine.Events;
using System.Collections;
using Pathfinding;

namespace Mimenia.SDK.Road
{
    [ExecuteInEditMode]
    public class TheRoad : RoadBase
    {
      /// <summary>
      /// Set in Awake; the static GetNearestRoad lookups read points from it, so they require a
      /// TheRoad to have woken.
      /// </summary>
      public static TheRoad Instance;

        /// <summary>
        /// RefreshFlags indexes Flags[0] and Flags[1], so at least two entries are needed.
        /// </summary>
        public RoadFlag[] Flags;       
        
        public BubbleGroup DeleteButton;

        /// <summary>
        /// Path cells removed because a new road cell crosses them. CancelChanges re-adds them, and
        /// EditModeOff empties the list.
        /// </summary>
        [HideInInspector]
        public List<RoadPoint> PathInside = new List<RoadPoint>();

        private List<GraphNode> _sidewalkNodes;
    
        /// <summary>
        /// Dead-end cells: those with exactly one road neighbour on a side. Isolated cells,
        /// straight cells and junctions are left out. The list is rebuilt on each read.
        /// </summary>
        public List<RoadPoint> EndPoints
        {
            get
            {
                var endPoints = new List<RoadPoint>();
                foreach (RoadPoint point in Points.Values)
                {
                    int lines = 0;

                    if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
                        lines++;
                    if (HavePoint(point.Point + new Vector2(-CellWidth, 0)))
                        lines++;
                    if (HavePoint(point.Point + new Vector2(0, -CellHeight)))
                        lines++;
                    if (HavePoint(point.Point + new Vector2(0, CellHeight)))
                        lines++;

                    if (lines == 1)
                    {
                        endPoints.Add(point);
                    }
                }
                return endPoints;
            }
        }

        /// <summary>
        /// Created lazily, so readers never get null, even after null is assigned through the
        /// setter.
        /// </summary>
        public List<GraphNode> SidewalkNodes
        {
            get
            {
                if (_sidewalkNodes == null)
                {
                    _sidewalkNodes = new List<GraphNode>();
                }
                return _sidewalkNodes;
            }
            set
            {
                _sidewalkNodes = value;
            }
        }

        private void Awake()
        {
            Instance = this;            
        }

        // Use this for initialization
        void Start()
        {
            PlayerData.SerializationSubscribe<JsonObject>("roadPoints", Serialize, Deserialize);
        }

        /// <summary>
        /// Hides the delete button unless a raycast on the clickable layer, within 500 units, hits
        /// its first bubble.
        /// </summary>
        private void PreClick()
        {            
            var ray = Extensions.MouseRay(GameCamera.instance.camera);
           
            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit, 500f, (int)LayersManager.clickable)
                || hit.transform != DeleteButton.bubbles[0].transform)                
                DeleteButton.gameObject.SetActive(false);

           
        }

        private void MapClick(Transform obj)
        {
            
        }

        /// <summary>
        /// Converts the clicked position to grid coordinates and starts the AutomaticBuild
        /// coroutine from it, but only if that cell is available and not already road.
        /// </summary>
        public void MapClickEdit(Vector2 worldPoint)
        {
            var point = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint), this);
            if (point.IsAvailible() && !HavePoint(point.Point))
            {
                CurrentPoint = point;
                StartCoroutine(AutomaticBuild());
            }
        }


        /// <summary>
        /// Each unconfirmed cell costs RoadBuilder.Pack.price; for example, 3 cells at 10 give 30.
        /// </summary>
        protected override int GetPrice()
        {
            return UnconfirmedPoints.Count * RoadBuilder.Pack.price;
        }

        public static Vector3 GetNearestRoadPoint(GraphNode _node)
        {
            return GetNearestRoadPoint((Vector3)_node.position);
        }

        /// <summary>
        /// Returns _point unchanged when there are no road cells.
        /// </summary>
        public static Vector3 GetNearestRoadPoint(Vector3 _point)
        {
            RoadPoint nearest = GetNearestRoad(_point);
            return nearest != null ? nearest.PointToWorld3D : _point;
            
        }

        public static RoadPoint GetNearestRoad(GraphNode _node)
        {
            return GetNearestRoad((Vector3)_node.position);
        }

        /// <summary>
        /// Linear scan of all road cells by squared distance in the x–z plane; returns null when
        /// the road is empty.
        /// </summary>
        public static RoadPoint GetNearestRoad(Vector3 _point)
        {
            Vector2 point = _point.xz();

            RoadPoint nearestRoad = null;
            var minDistance = float.MaxValue;

            foreach (var item in TheRoad.Instance.Points.Values)
            {
                var distance = (item.PointToWorld - point).sqrMagnitude;
                if (distance < minDistance)
                {
                    nearestRoad = item;
                    minDistance = distance;
                }
            }

            return nearestRoad;
        }

        public void AddPoint(Vector3 worldPoint)
        {
            AddPoint(new RoadPoint(worldPoint, this));
        }

        /// <summary>
        /// Unavailable or existing cells are ignored. With _automaticBuild the coroutine does the
        /// work; otherwise the steps run in order: add the point, resolve crossings with Path, mark
        /// it unconfirmed, rebuild, then refresh the flags and the price text. Either way, edit
        /// mode is switched on if it is off.
        /// </summary>
        public void AddPoint(RoadPoint roadPoint, bool _automaticBuild = true)
        {            
            if (roadPoint.IsAvailible() && !HavePoint(roadPoint.Point))
            {
                CurrentPoint = roadPoint;
                if (_automaticBuild)
                {
                    StartCoroutine(AutomaticBuild());
                }
                else
                {
                    base.AddPoint(roadPoint);
                    CheckCross(roadPoint);
                    UnconfirmedPoints.Add(roadPoint);
                    ReBuild();
                    RefreshFlags();
                    GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
                }

                if (!EditMode)
                    EditModeOn();
            }
        }

        /// <summary>
        /// Waits one frame, then deletes the line that GetLine returns for CurrentPoint.
        /// </summary>
        public override IEnumerator Delete()
        {         
            yield return null;
            Delete(GetLine(CurrentPoint));
            
        }

        /// <summary>
        /// Removes and untags every point first, then rebuilds this road and Path once for the
        /// whole batch.
        /// </summary>
        public void Delete(IEnumerable<RoadPoint> roadPoints)
        {
            foreach (RoadPoint roadPoint in roadPoints)
            {
                RemovePoint(roadPoint);
                DeleteTags(roadPoint);
            }

            ReBuild();

            if (Path.Instance != null)
                Path.Instance.ReBuild();
        }

        /// <summary>
        /// With a single init point, every other cell has its tags cleared; the road is then reset
        /// to InitPoints and rebuilt.
        /// </summary>
        public void DeleteAll()
        {
            CurrentPoint = null;
            foreach (RoadPoint roadPoint in Points.Values)
            {
                foreach (RoadPoint initPoint in InitPoints)
                {
                    if (initPoint.Point != roadPoint.Point)
                        DeleteTags(roadPoint);
                }
            }
            Init(InitPoints);

            ReBuild();

            
        }

        /// <summary>
        /// Does nothing without a current point. Confirm on the window routes to ConfirmChanges and
        /// cancel routes to CancelChanges.
        /// </summary>
        protected override void EditModeOn()
        {
            if (CurrentPoint != null)
            {
                WindowBackground.Instance.MapClick += new WindowBackground.MapClickHandler(MapClickEdit);
                UIRoadEditInterface window = GUIManager.Instance.OpenWindow<UIRoadEditInterface>();
                

                window.Init(() => {
                    ConfirmChanges();
                }, CancelChanges);
            }
        }

        /// <summary>
        /// Removing a newly built delegate works because delegates compare by target and method.
        /// Clearing PathInside here means that a later CancelChanges has nothing left to restore.
        /// </summary>
        protected override void EditModeOff()
        {
            WindowBase.Close<UIRoadEditInterface>();
            WindowBackground.Instance.MapClick -= new WindowBackground.MapClickHandler(MapClickEdit);
            foreach (var flag in Flags)
                flag.gameObject.SetActive(false);

            PathInside.Clear();
        }

        /// <summary>
        /// If CurrentPoint has neighbours, only the first flag is shown, centred; otherwise every
        /// flag is shown at its default place.
        /// </summary>
        protected override void RefreshFlags()
        {
            if (HaveNeiberhoods(CurrentPoint))
            {
                Flags[0].MoveToCenter();
                Flags[0].gameObject.SetActive(true);
                Flags[1].gameObject.SetActive(false);
                return;
            }

            foreach (var flag in Flags)
            {
                flag.gameObject.SetActive(true);
                flag.MoveToDefault();
            }
        }

        /// <summary>
        /// For each Path cell whose node lies under roadPoint, both cells are marked as crossing.
        /// The Path cell joins PathInside if its first node's index matches roadPoint's node 4, or
        /// nodes 1, 7, 3 or 5 when the road continues left, right, down or up. The whole PathInside
        /// list, including entries from earlier calls, is then deleted from Path.
        /// </summary>
        protected override void CheckCross(RoadPoint roadPoint)
        {
            if (Path.Instance != null)
            {
                foreach (var item in Path.Instance.Points.Values)
                {
                    if (roadPoint.NodesContainPoint(item))
                    {
                        var itemIndex = item.GetPointNodes().First().NodeIndex;

                        if (itemIndex == roadPoint.GetPointNodes()[4].NodeIndex)
                            PathInside.Add(item);

                        if (HavePoint(roadPoint.Point + new Vector2(-CellWidth, 0)) && itemIndex == roadPoint.GetPointNodes()[1].NodeIndex)
                            PathInside.Add(item);

                        if (HavePoint(roadPoint.Point + new Vector2(CellWidth, 0)) && itemIndex == roadPoint.GetPointNodes()[7].NodeIndex)
                            PathInside.Add(item);

                        if (HavePoint(roadPoint.Point + new Vector2(0, -CellHeight)) && itemIndex == roadPoint.GetPointNodes()[3].NodeIndex)
                            PathInside.Add(item);

                        if (HavePoint(roadPoint.Point + new Vector2(0, CellHeight)) && itemIndex == roadPoint.GetPointNodes()[5].NodeIndex)
                            PathInside.Add(item);

                        item.IsCross = true;
                        roadPoint.IsCross = true;
                    }
                }

                Path.Instance.Delete(PathInside.ToArray(), true);
            }
        }

        /// <summary>
        /// Type is rebuilt as a sum of road neighbours: 1 right, 2 left, 4 down and 8 up, so right
        /// plus up gives 9. CrossRailway cells keep their type. On IsCross cells, LineLR, Left,
        /// Right or None become CrossLR, and LineUD, Bottom or Top become CrossTB.
        /// </summary>
        protected override void ReCalPointTypes()
        {
            foreach (RoadPoint point in Points.Values)
            {
                if (point.Type == RoadPointType.CrossRailway)
                    continue;

                point.Type = RoadPointType.None;

                if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
                    point.Type += 1;
                if (HavePoint(point.Point + new Vector2(-CellWidth, 0)))
                    point.Type += 2;
                if (HavePoint(point.Point + new Vector2(0, -CellHeight)))
                    point.Type += 4;
                if (HavePoint(point.Point + new Vector2(0, CellHeight)))
                    point.Type += 8;

                if (point.IsCross)
                {
                    if (point.Type == RoadPointType.LineLR || point.Type == RoadPointType.Left
                        || point.Type == RoadPointType.Right || point.Type == RoadPointType.None)
                        point.Type = RoadPointType.CrossLR;

                    if (point.Type == RoadPointType.LineUD || point.Type == RoadPointType.Bottom
                        || point.Type == RoadPointType.Top)
                        point.Type = RoadPointType.CrossTB;
                }
            }
        }

        /// <summary>
        /// A node already tagged 3 keeps that tag; each node is listed only once in SidewalkNodes.
        /// </summary>
        private void AddToSidewalk(GraphNode node)
        {
            if (node.Tag != 3)
                node.Tag = 2;

            if (!SidewalkNodes.Contains(node))
                SidewalkNodes.Add(node);
        }

  

        /// <summary>
        /// Overwrites the tag of every graph node under the cell with 1.
        /// </summary>
        public override void SetTags(RoadPoint pPoint)
        {
            var newPointNodes = pPoint.GetPointNodes();
            foreach (var node in newPointNodes)
            {
                node.Tag = 1;
            }
                        
        }
       
        /// <summary>
        /// Resets the cell's nodes to 0 and drops them from SidewalkNodes, then tags with 3 the
        /// first node of each Path cell lying under this cell.
        /// </summary>
        protected override void DeleteTags(RoadPoint roadPoint)
        {
            var pointNodes = roadPoint.GetPointNodes();
            foreach (var node in pointNodes)
            {
                if (SidewalkNodes.Contains(node))
                    SidewalkNodes.Remove(node);                
                node.Tag = 0;
            }

            // Uses Path.Instance only when it exists, like the other methods here.
            if (Path.Instance != null)
            foreach (var point in Path.Instance.Points.Values)
            {
                if (roadPoint.NodesContainPoint(point))
                    point.GetPointNodes().First().Tag = 3;
            }
        }

        /// <summary>
        /// Clears IsCross on cells no longer over any Path cell, then rebuilds and re-tags every
        /// cell with 1.
        /// </summary>
        public void RefreshCrosses()
        {
            if (Path.Instance != null)
            {
                foreach (var roadPoint in Points.Values)
                {
                    if (roadPoint.IsCross)
                    {
                        var haveCross = false;
                        foreach (var path in Path.Instance.Points.Values)
                        {
                            if (roadPoint.NodesContainPoint(path))
                            {
                                haveCross = true;
                                break;
                            }
                        }
                        roadPoint.IsCross = haveCross;
                    }
                }
            }            

            ReBuild();
            foreach (var roadPoint in Points.Values)
                SetTags(roadPoint);
        }

        /// <summary>
        /// Unless forced, RoadBuilder.TakeMoney is asked for the unconfirmed count. It is given one
        /// callback that confirms again with forced true and another that cancels. Confirmation and
        /// closing edit mode happen here only when it returns true.
        /// </summary>
        public override void ConfirmChanges(bool forced = false)
        {
            if (forced || RoadBuilder.TakeMoney(UnconfirmedPoints.Count,
                () => ConfirmChanges( true),
                CancelChanges))
            {
                base.ConfirmChanges();
                EditModeOff();
            }
        }

        /// <summary>
        /// After the base undo, each Path cell collected by CheckCross is re-added to Path and
        /// marked crossing again if it lies under a remaining road cell.
        /// </summary>
        public override void CancelChanges()
        {
            base.CancelChanges();
            if (Path.Instance != null)
            foreach (var roadPoint in PathInside)
            {
                ((RoadBase)Path.Instance).AddPoint(roadPoint);
                foreach (var item in Points.Values)
                {
                    if (item.NodesContainPoint(roadPoint))
                    {
                        roadPoint.IsCross = true;
                        break;
                    }
                }
            }
            if (Path.Instance != null)
                Path.Instance.ReBuild();
            EditModeOff();
            ReBuild();
        }

        #region Serializeble       

        /// <summary>
        /// Only confirmed cells are saved: unconfirmed ones are removed from a copy of the point
        /// list.
        /// </summary>
        public JsonObject Serialize(Player player)
        {
            var roadPoints = Points.Values.ToList();

            foreach (var roadPoint in UnconfirmedPoints)
                roadPoints.Remove(roadPoint);

            return Serialize(roadPoints.ToArray(), "roadPoints");
        }

        /// <summary>
        /// After loading, the road is rebuilt and every cell is re-tagged. Path cells under road
        /// cells are marked crossing before Path is rebuilt.
        /// </summary>
        public void Deserialize(Player player, JsonObject _data)
        {
            Deserialize(_data, "roadPoints") ;           
            ReBuild();           
            foreach (var point in Points.Values)
            {
                SetTags(point);
                if (Path.Instance != null)
                {
                    foreach (var item in Path.Instance.Points.Values)
                    {
                        if (point.NodesContainPoint(item))
                        {
                            item.IsCross = true;
                        }
                    }
                }
            }
            if (Path.Instance != null)
                Path.Instance.ReBuild();
            
        }

        #endregion
    }
}
