/*
 * Keeps a road as a set of grid cells in a dictionary keyed by a string address, and turns that
 * set into one flat mesh with a textured quad per cell. Each cell's look comes from a type derived
 * from which of its four neighbours exist, matched against the Settings array to pick a sprite, a
 * rotation and flips. Editing runs through CurrentPoint: AutomaticBuild asks GetRoadForPoint for a
 * path from an existing cell to CurrentPoint, adds the new cells as unconfirmed and rebuilds.
 * CancelChanges drops those cells again, while ConfirmChanges calls SetTags on every cell and
 * clears the list. Serialize and Deserialize store cells as JSON arrays of coordinates and flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using Mimenia.SDK.Fences;
using Mimenia.SDK.GUI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mimenia.SDK.Road
{
    [RequireComponent(typeof (MeshFilter))]
    [RequireComponent(typeof (MeshRenderer))]
    public abstract class RoadBase : MonoBehaviour
    {
        protected const string DeleteRoadTag = "delete_road";
        /// <summary>
        /// Cells keyed by PointAddress of their local position; adding a cell with an address
        /// already in use replaces the earlier cell.
        /// </summary>
        public Dictionary<string, RoadPoint> Points = new Dictionary<string, RoadPoint>();
        [HideInInspector]
        public List<RoadPoint> UnconfirmedPoints = new List<RoadPoint>();

        private Mesh _mesh;

        /// <summary>
        /// Size of one cell along local x; also the snapping step in RoadPoint and the neighbour
        /// offset used throughout this class.
        /// </summary>
        public float CellWidth;
        /// <summary>
        /// Size of one cell along local z, which is the y of RoadPoint.Point.
        /// </summary>
        public float CellHeight;

        /// <summary>
        /// Target cell for editing. SelectRoadPart sets it, and sets it to null when the cursor is
        /// off the road; GetRoadForPoint builds a path towards it.
        /// </summary>
        public RoadPoint CurrentPoint { get; set; }

        public bool EditMode
        {
            // True while the road edit window is open.
            get { return GUIManager.Instance.GetWindow<UIRoadEditInterface>().IsOpened; }
        }

        /// <summary>
        /// Cells used when saved data has none. Their Type and NotDeleted are also copied onto
        /// saved cells at the same address in Deserialize.
        /// </summary>
        public RoadPoint[] InitPoints;

        public EntityRoadBuilder RoadBuilder { get; set; }

        [SerializeField]
        public RoadPointSettings[] Settings;
        
        /// <summary>
        /// Replaces all cells with the given ones and points each of them back at this road. A null
        /// or empty array leaves the road empty.
        /// </summary>
        public virtual void Init(RoadPoint[] pPoints)
        {
            Points.Clear();
            if (pPoints != null && pPoints.Length > 0)
            {
                foreach (RoadPoint item in pPoints)
                {
                    item.Road = this;
                    AddPoint(item);
                }
            }
        }

        /// <summary>
        /// Works like the other overload but creates the cells from raw local positions, which the
        /// Vector2 constructor stores without snapping to the grid.
        /// </summary>
        public virtual void Init(Vector2[] pPoints)
        {
            Points.Clear();
            if (pPoints != null && pPoints.Length > 0)
            {
                foreach (var item in pPoints)
                {
                    var point = new RoadPoint(item, this);
                    AddPoint(point);
                }
            }
        }

        public void AddPoint(RoadPoint pPoint)
        {
            if (pPoint != null)
            {
                string _index = PointAddress(pPoint.Point);
                Points[_index] = pPoint;
            }
        }

        /// <summary>
        /// Removes whatever cell has the same address, which need not be the same object.
        /// </summary>
        protected void RemovePoint(RoadPoint pPoint)
        {
            if (pPoint != null)
            {
                string _index = PointAddress(pPoint.Point);
                Points.Remove(_index);
            }
        }

        /// <summary>
        /// Collects the straight run of deletable cells through roadPoint. The run is horizontal if
        /// the cell has a left or right neighbour, otherwise vertical. Each walk goes outward one
        /// cell at a time and stops at a missing cell, a cell marked NotDeleted, or a cell with a
        /// perpendicular neighbour, so junctions end the run. Only the first entry is the stored
        /// object; the others are new RoadPoint instances at the same positions. A null or
        /// NotDeleted start gives an empty list.
        /// </summary>
        public List<RoadPoint> GetLine(RoadPoint roadPoint)
        {
            var result = new List<RoadPoint>();
            if (roadPoint == null || roadPoint.NotDeleted)
            {
                return result;
            }
            result.Add(roadPoint);
            RoadPoint nextPoint;
            // Example: cells at x = -2, 0, 2, 4 with CellWidth 2, and an extra cell above x = 4.
            // Starting at 0 the result is 0, -2, 2, and the walk stops before 4 because 4 has a
            // vertical neighbour.
            if (HavePoint(roadPoint.Point + Vector2.left * CellWidth) ||
                HavePoint(roadPoint.Point + Vector2.right * CellWidth))
            {
                
                // Probe points are fresh objects without the flag, so the stored point's NotDeleted
                // is tested.
                nextPoint = new RoadPoint(roadPoint.Point + Vector2.left * CellWidth, this);
                while (HavePoint(nextPoint.Point) && !Points[PointAddress(nextPoint.Point)].NotDeleted && !HavePoint(nextPoint.Point + Vector2.up * CellHeight) && !HavePoint(nextPoint.Point + Vector2.down * CellHeight))
                {
                    result.Add(nextPoint);
                    nextPoint = new RoadPoint(nextPoint.Point + Vector2.left * CellWidth, this);
                }
                nextPoint = new RoadPoint(roadPoint.Point + Vector2.right * CellWidth, this);
                while (HavePoint(nextPoint.Point) && !Points[PointAddress(nextPoint.Point)].NotDeleted && !HavePoint(nextPoint.Point + Vector2.up * CellHeight) && !HavePoint(nextPoint.Point + Vector2.down * CellHeight))
                {
                    result.Add(nextPoint);
                    nextPoint = new RoadPoint(nextPoint.Point + Vector2.right * CellWidth, this);
                }
            }
            else
            {
                nextPoint = new RoadPoint(roadPoint.Point + Vector2.up * CellWidth, this);
                while (HavePoint(nextPoint.Point) && !Points[PointAddress(nextPoint.Point)].NotDeleted && !HavePoint(nextPoint.Point + Vector2.right * CellHeight) && !HavePoint(nextPoint.Point + Vector2.left * CellHeight))
                {
                    result.Add(nextPoint);
                    nextPoint = new RoadPoint(nextPoint.Point + Vector2.up * CellHeight, this);
                }
                nextPoint = new RoadPoint(roadPoint.Point + Vector2.down * CellHeight, this);
                while (HavePoint(nextPoint.Point) && !Points[PointAddress(nextPoint.Point)].NotDeleted && !HavePoint(nextPoint.Point + Vector2.right * CellHeight) && !HavePoint(nextPoint.Point + Vector2.left * CellHeight))
                {
                    result.Add(nextPoint);
                    nextPoint = new RoadPoint(nextPoint.Point + Vector2.down * CellHeight, this);
                }
            }

            return result;
        }

        /// <summary>
        /// Selects the stored cell under the cursor and makes it CurrentPoint, then highlights its
        /// deletable run. Nothing is highlighted if the run is empty.
        /// </summary>
        protected void SelectRoadPart()
        {
            Vector3 worldpoint = GameCamera.instance.ScreenPointToNavCoord();
            RoadPoint rn = GetRoadPoint(worldpoint);
            CurrentPoint = rn;
            if (rn != null)
            {
                List<RoadPoint> line = GetLine(rn);
                var linearr = line.ToArray();
                if (linearr.Length > 0)
                {
                    RoadHighlight.instance.HighlightLine(linearr);
                }
            }
        }

        /// <summary>
        /// Resets the tag of every pathfinding node under the cell to 0, which FindRoadInNodes and
        /// RoadPoint.IsAvailible treat as untagged.
        /// </summary>
        protected virtual void DeleteTags(RoadPoint roadPoint)
        {
            List<GraphNode> nodes = roadPoint.GetPointNodes();          
            foreach (GraphNode n in nodes)
            {
                n.Tag = (uint)0;
            }
        }

        /// <summary>
        /// Coroutine; the first yield delays the work by one frame. Each cell from GetRoadForPoint
        /// whose address is still free is added, passed to CheckCross and recorded as unconfirmed.
        /// Then the mesh is rebuilt, the edit window's price text is refreshed and the flags are
        /// updated, in that order, so that price and flags see the new cells.
        /// </summary>
        protected virtual IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
        {
            yield return null;
            List<RoadPoint> buildingPoints = GetRoadForPoint();

            // A null list skips the loop, but the rebuild, price update and flag refresh still
            // run.
            if (buildingPoints != null)
            foreach (RoadPoint item in buildingPoints)
            {
                if (!HavePoint(item.Point))
                {
                    AddPoint(item);
                    CheckCross(item);
                    UnconfirmedPoints.Add(item);
                }
            }
            ReBuild();
            GUIManager.Instance.GetWindow<UIRoadEditInterface>().UpdateText(GetPrice());
            RefreshFlags();
        }         

        /// <summary>
        /// Truncates both coordinates toward zero with an int cast, so positions within the same
        /// whole unit share an address: (3.7, -2.2) gives "3_-2", and x values of 0.4 and -0.4 both
        /// give "0".
        /// </summary>
        protected string PointAddress(Vector2 pPoint)
        {
            return ((int) pPoint.x).ToString() + "_" + ((int) pPoint.y).ToString();
        }

        public bool HavePoint(Vector2 pPoint)
        {
            return Points.ContainsKey(PointAddress(pPoint));
        }

        /// <summary>
        /// Snaps worldPoint to the grid through the Vector3 RoadPoint constructor, then scans the
        /// cells for one at that position. Returns null when none matches. Unlike HavePoint, it
        /// compares positions rather than addresses.
        /// </summary>
        protected RoadPoint GetRoadPoint(Vector3 worldPoint)
        {
            RoadPoint rp = new RoadPoint(worldPoint, this);
            foreach (RoadPoint p in Points.Values)
            {
                if (p.Point == rp.Point)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Recomputes each cell's Type as a neighbour bitmask: right +1, left +2, down (-y) +4, up
        /// (+y) +8. A cell with neighbours on the right and above ends as 9, and a straight
        /// horizontal cell as 3. CrossRailway cells keep their type but still count as neighbours
        /// for other cells.
        /// </summary>
        protected virtual void ReCalPointTypes()
        {
            foreach (var p in Points.Values)
            {
                if (p.Type == RoadPointType.CrossRailway)
                    continue;
                p.Type = RoadPointType.None;
                if (HavePoint(p.Point + new Vector2(CellWidth, 0)))
                {
                    p.Type = p.Type + 1;
                }
                if (HavePoint(p.Point + new Vector2(-CellWidth, 0)))
                {
                    p.Type = p.Type + 2;
                }

                if (HavePoint(p.Point + new Vector2(0, -CellHeight)))
                {
                    p.Type = p.Type + 4;
                }

                if (HavePoint(p.Point + new Vector2(0, CellHeight)))
                {
                    p.Type = p.Type + 8;
                }
            }
        }

        public abstract System.Collections.IEnumerator Delete();

        public abstract void SetTags(RoadPoint roadPoint);

        /// <summary>
        /// Returns the first setting whose Type equals the cell's Type. Any type without an entry
        /// falls back to Settings[0].
        /// </summary>
        private RoadPointSettings GetPointSetting(RoadPointSettings[] Settings, RoadPoint pPoint)
        {
            foreach (RoadPointSettings setting in Settings)
            {
                if (setting.Type == pPoint.Type)
                {
                    return setting;
                }
            }

            return Settings[0];
        }

        protected abstract int GetPrice();

        protected abstract void CheckCross(RoadPoint roadPoint);

        /// <summary>
        /// Keeps only cells whose first pathfinding node, taken through First(null), is not in area
        /// -1. It then bubble-sorts them by distance to currentPoint, nearest first. The comparison
        /// is strict, so cells at equal distance keep their dictionary order.
        /// </summary>
        protected virtual RoadPoint[] GetSortedByDistancePoints(RoadPoint currentPoint)
        {
            RoadPoint[] result = Points.Values.ToList().FindAll((x) => !(x.GetPointNodes().First(null).area == -1)).ToArray();
            
            for (int i = 0; i < result.Length - 1; i++)
                for (int j = 0; j < result.Length - i - 1; j++)
                    if (Vector2.Distance(result[j].Point,currentPoint.Point) > Vector2.Distance(result[j+1].Point, currentPoint.Point))
                    {
                        RoadPoint tmp = result[j];
                        result[j] = result[j + 1];
                        result[j + 1] = tmp;
                    }
                        
            return result;
        }

        /// <summary>
        /// True if any of the four orthogonal neighbour cells exists; diagonal cells do not count.
        /// </summary>
        public virtual bool HaveNeiberhoods(RoadPoint roadPoint)
        {
            if (HavePoint(roadPoint.Point + new Vector2(CellWidth, 0)) || // chech right for point
                HavePoint(roadPoint.Point + new Vector2(-CellWidth, 0)) || // chech left for point
                HavePoint(roadPoint.Point + new Vector2(0, -CellHeight)) || // chech bottom for point
                HavePoint(roadPoint.Point + new Vector2(0, CellHeight)) // chech up for point
                )
            {
                return true;
            }
            return false;
        }

        protected abstract void RefreshFlags();

        /// <summary>
        /// Returns every cell that covers a node with a nonzero tag. A cell that covers several
        /// tagged nodes is added once per node, so the list can hold duplicates.
        /// </summary>
        public virtual List<RoadPoint> FindRoadInNodes(List<GraphNode> nodes)
        {
            List<RoadPoint> result = new List<RoadPoint>();
            foreach (GraphNode node in nodes)
            {
                if (node.Tag == 0u)
                {
                    continue;
                }
                foreach(RoadPoint rp in Points.Values)
                {
                    if (rp.GetPointNodes().Contains(node))
                    {
                        result.Add(rp);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the cells to add for CurrentPoint. RoadSearcher runs from the first cell of the
        /// distance-sorted list towards CurrentPoint, and that start cell is removed because it is
        /// already on the road. When an empty list remains, the result is just CurrentPoint, so a
        /// lone cell can still be placed. Returns an empty list when CurrentPoint is null.
        /// </summary>
        protected List<RoadPoint> GetRoadForPoint()
        {
            List<RoadPoint> result = new List<RoadPoint>();
            RoadPoint neiberhoodRoadPoint = null;
            if (CurrentPoint == null)
            {
                return result;
            }
            RoadPoint[] sortedPoints = GetSortedByDistancePoints(CurrentPoint);

            if (sortedPoints == null)
            {
                return result;
            }

            neiberhoodRoadPoint = sortedPoints.First(null);
            
            RoadSearcher se = new RoadSearcher(this, neiberhoodRoadPoint);
            if (neiberhoodRoadPoint != null)
                result = se.FindPath(CurrentPoint);

            if (neiberhoodRoadPoint != null && result.Contains(neiberhoodRoadPoint))
            {
                result.Remove(neiberhoodRoadPoint);
            }


            if (result != null && result.Count == 0)
            {
                result.Add(CurrentPoint);
            }
            return result;
        }

        protected abstract void EditModeOn();

        protected abstract void EditModeOff();

        /// <summary>
        /// Removes each unconfirmed cell by address and clears the list; the mesh is not rebuilt
        /// here.
        /// </summary>
        public virtual void CancelChanges()
        {
            RoadPoint[] tempPoints = new RoadPoint[Points.Count];
            Points.Values.CopyTo(tempPoints, 0);
            foreach (var point in UnconfirmedPoints)
            {
                Points.Remove(PointAddress(point.Point));
            }
            UnconfirmedPoints.Clear();
        }

        /// <summary>
        /// Calls SetTags on every cell, not only the unconfirmed ones. It then clears the
        /// unconfirmed list and rebuilds the house fences once the tags are set.
        /// </summary>
        public virtual void ConfirmChanges(bool forced=false)
        {
            foreach (RoadPoint rp in Points.Values)
            {
                SetTags(rp);
            }
            UnconfirmedPoints.Clear();
            HouseFenceBuilder.Instance.ReBuild();
        }

        /// <summary>
        /// Regenerates the whole mesh from Points with four vertices and six triangle indices per
        /// cell, so 10 cells give 40 vertices and 60 indices. Passing settings replaces Settings
        /// for this build and later ones. Passing false for _autoUpdateTypes keeps the current Type
        /// values instead of recomputing them from neighbours.
        /// </summary>
        public void ReBuild(bool _autoUpdateTypes = true, RoadPointSettings[] settings = null)
        {
            if (settings != null)
            {
                Settings = settings;
            }

            // The mesh is created once and assigned to the MeshFilter's sharedMesh; later calls
            // reuse it and clear it.
            if (_mesh == null)
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                mf.sharedMesh = new Mesh();
                _mesh = mf.sharedMesh;
            }


            _mesh.Clear();
            int _length = Points.Count;
            if (_autoUpdateTypes)
            {
                ReCalPointTypes();
            }
            Vector3[] _vertices = new Vector3[_length*4];
            int[] _triangles = new int[_length*6];
            Vector2[] _uv = new Vector2[_vertices.Length];

            int verticeIndex = 0;
            int uvIndex = 0;
            int trIndex = 0;
            foreach (var item in Points.Values)
            {
                var pointType = GetPointSetting(Settings, item);

                Rect r = item.GetPointRect();

                // Two triangles, 2-1-0 and 0-3-2, share the diagonal from corner 0 to corner 2 of
                // the quad written below.
                _triangles[trIndex++] = verticeIndex + 2;
                _triangles[trIndex++] = verticeIndex + 1;
                _triangles[trIndex++] = verticeIndex + 0;
                _triangles[trIndex++] = verticeIndex + 0;
                _triangles[trIndex++] = verticeIndex + 3;
                _triangles[trIndex++] = verticeIndex + 2;

                // Corners lie at height 0 with the rect's y on z: 0 = (xMin, yMin), 1 = (xMax,
                // yMin), 2 = (xMax, yMax), 3 = (xMin, yMax). The positions are local to the road's
                // transform, because Point is local.
                _vertices[verticeIndex++] = new Vector3(r.xMin, 0, r.yMin);
                _vertices[verticeIndex++] = new Vector3(r.xMax, 0, r.yMin);

                _vertices[verticeIndex++] = new Vector3(r.xMax, 0, r.yMax);
                _vertices[verticeIndex++] = new Vector3(r.xMin, 0, r.yMax);

                Rect spritePosition = SpriteTools.UVs(pointType.sprite, Vector2.one * 0.5f);

                // UV corners start in the same order as the vertices, so with no rotation or flip
                // the sprite maps straight onto the cell.
                Vector2 p0 = new Vector2(spritePosition.xMin, spritePosition.yMin);
                Vector2 p1 = new Vector2(spritePosition.xMax, spritePosition.yMin);
                Vector2 p2 = new Vector2(spritePosition.xMax, spritePosition.yMax);
                Vector2 p3 = new Vector2(spritePosition.xMin, spritePosition.yMax);

                Vector2 temp;

                // A rotation shifts the four UVs one place around the quad. With rotateRight,
                // vertex 0 gets the UV of corner 3 and vertex 3 gets that of corner 2, and so on;
                // rotateLeft shifts the other way. Only one rotation applies, and flips are
                // applied after it.
                if (pointType.rotateRight)
                {
                    temp = p0;
                    p0 = p3;
                    p3 = p2;
                    p2 = p1;
                    p1 = temp;
                }
                else if (pointType.rotateLeft)
                {
                    temp = p0;
                    p0 = p1;
                    p1 = p2;
                    p2 = p3;
                    p3 = temp;
                }

                // flipX swaps the UVs of the left and right corners in each row, 0 with 1 and 3
                // with 2.
                if (pointType.flipX)
                {
                    temp = p3;
                    p3 = p2;
                    p2 = temp;
                    temp = p0;
                    p0 = p1;
                    p1 = temp;
                }

                // flipY swaps the UVs of the bottom and top corners in each column, 0 with 3 and 1
                // with 2.
                if (pointType.flipY)
                {
                    temp = p3;
                    p3 = p0;
                    p0 = temp;
                    temp = p2;
                    p2 = p1;
                    p1 = temp;
                }

                _uv[uvIndex++] = p0;
                _uv[uvIndex++] = p1;
                _uv[uvIndex++] = p2;
                _uv[uvIndex++] = p3;
            }
            _mesh.vertices = _vertices;
            _mesh.triangles = _triangles;
            _mesh.uv = _uv;
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
        }

        /// <summary>
        /// Writes each cell as [x, y, IsCross, NotDeleted] into an array under key. Type is not
        /// stored; ReCalPointTypes rebuilds it from the neighbours.
        /// </summary>
        protected JsonObject Serialize(RoadPoint[] points, string key)
        {
            JsonArray ps = new JsonArray(points.Length);

            var i = 0;

            foreach (var item in points)
            {
                var rawPoint = new[] { item.Point.x, item.Point.y };
                var a = new JsonArray {rawPoint[0], rawPoint[1], item.IsCross, item.NotDeleted};
                ps.Add(a);
                i++;
            }

            var obj = new JsonObject {{key, ps}};
            return obj;
        }

        /// <summary>
        /// Replaces all cells with those stored under key. Entries with fewer than three values are
        /// logged and skipped, and a missing fourth value leaves NotDeleted false. On this path
        /// InitPoints must be non-null, because their Type and NotDeleted are copied onto saved
        /// cells at the same address. A copied Type survives the next ReBuild only for CrossRailway
        /// cells or when types are not recalculated. When key is absent, the road is built from
        /// InitPoints instead.
        /// </summary>
        protected virtual void Deserialize(JsonObject _data, string key)
        {
            Points.Clear();
            var roadPoints = JSONHelper.Get(_data, key, (JsonArray)null);
            if (roadPoints != null)
            {
                foreach (JsonArray item in roadPoints)
                {
                    if (item.Count < 3)
                    {
                        Debug.LogError("Error when deserializting the road. Point doesn't have 3 values: " + item);
                        continue;
                    }
                    float x = item[0].Cast(0f);
                    float y = item[1].Cast(0f);
                    // The Vector2 constructor keeps the saved coordinates as they are, without
                    // snapping.
                    RoadPoint addedItem = new RoadPoint(new Vector2(x, y), this);
                    addedItem.IsCross = item[2].Cast(false);
                    if (item.Count > 3)
                    {
                        addedItem.NotDeleted = item[3].Cast(false);
                    }

                    AddPoint(addedItem);
                }

                foreach (RoadPoint item in InitPoints)
                {
                    if (Points.ContainsKey(PointAddress(item.Point)))
                    {
                        Points[PointAddress(item.Point)].Type = item.Type;
                        Points[PointAddress(item.Point)].NotDeleted = item.NotDeleted;
                    }
                }
            }
            else
            {
                Init(InitPoints);
            }
        }
    }
}
