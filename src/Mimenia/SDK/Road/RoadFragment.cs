/*
 * A one-cell road. On Awake, which also runs in the editor, it places a single cell at the local
 * origin and builds its mesh with the settings of TheRoad.Instance, so that instance must exist by
 * then. Its editing hooks do nothing, Delete ends at once and its price is 0.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    [RequireComponent(typeof (MeshFilter))]
    [RequireComponent(typeof (MeshRenderer))]
    [ExecuteInEditMode]
    public class RoadFragment : RoadBase
    {
        private void Awake()
        {
            Init(new[] {Vector2.zero});
            RoadPointSettings[] settings = TheRoad.Instance.Settings;
            ReBuild(true, settings);
        }

        protected override void CheckCross(RoadPoint roadPoint)
        {
        }

        protected override void RefreshFlags()
        {
        }

        protected override void EditModeOn()
        {
        }

        protected override void EditModeOff()
        {
        }

        public override void SetTags(RoadPoint roadPoint)
        {
            
        }

        public override IEnumerator Delete()
        {
            yield break;
        }

        protected override int GetPrice()
        {
            return 0;
        }
    }
}
