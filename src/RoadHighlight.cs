/*
 * Shows a fading highlight sprite over one road cell or a straight line of cells. Both public
 * highlight methods go through ShowHighlight. Its coroutine fades out a visible sprite with Hide
 * and waits until the tween's finish callback deactivates it, then sizes, places and fades the
 * sprite in. instance is set in Awake and cleared in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoadHighlight : MonoBehaviour
{

    private delegate void EventHandler();

    public static RoadHighlight instance;

    [SerializeField]
    private Transform highlight;
    [SerializeField]
    private Image sprite;
    [SerializeField]
    private TweenAlpha alphaTweener;

    Mimenia.SDK.Road.RoadPoint currentPoint;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    // Use this for initialization
    void Start()
    {
        alphaTweener.duration = 0.2f;
    }

    public void HighlightEnableRoad(Mimenia.SDK.Road.RoadPoint goalPoint)
    {
        // The same cell as last time is skipped. A cell is highlighted and remembered only when
        // its road is in edit mode and the cell is available.
        if (currentPoint == null || currentPoint.Point != goalPoint.Point)
        {
            if (goalPoint.Road.EditMode)
            {
                if (goalPoint.IsAvailible())
                {
                    ShowHighlight(new Vector3(goalPoint.PointToWorld.x, 0, goalPoint.PointToWorld.y), new Vector2(goalPoint.Road.CellWidth, goalPoint.Road.CellHeight));
                    currentPoint = goalPoint;
                }
            }
        }
    }

    /// <summary>
    /// The line counts as vertical when the first cell has no road neighbour left or right,
    /// otherwise horizontal. The box starts at the lowest cell and is shifted by half the extra
    /// length: three vertical cells of height 1 starting at y 2 give a centre at y 3.
    /// </summary>
    public void HighlightLine(Mimenia.SDK.Road.RoadPoint[] roadPoints)
    {
        if (roadPoints.Length!=0)
        {
            var firstPoint = roadPoints.First();
            var road = firstPoint.Road;
            var size = !road.HavePoint(firstPoint.Point + Vector2.left * road.CellWidth) && !road.HavePoint(firstPoint.Point + Vector2.right * road.CellWidth) 
                ? new Vector2(road.CellWidth, road.CellHeight * roadPoints.Length) 
                : new Vector2(road.CellWidth * roadPoints.Length, road.CellHeight);

            float minX = float.MaxValue;
            float minY = float.MaxValue;

            foreach (var roadPoint in roadPoints)
            {
                if (roadPoint.PointToWorld.x < minX)
                    minX = roadPoint.PointToWorld.x;
                if (roadPoint.PointToWorld.y < minY)
                    minY = roadPoint.PointToWorld.y;
            }
            var pos = new Vector3(minX + (size.x - road.CellWidth) / 2, 0, minY+ (size.y-road.CellHeight) / 2);
            ShowHighlight(pos, size);
        }       
    }

    public void HideDeleteButton()
    {
        if (Mimenia.SDK.Road.Path.Instance != null)        
            Mimenia.SDK.Road.Path.Instance.DeleteButton.gameObject.SetActive(false);        
    }

    private void ShowHighlight(Vector3 position, Vector2 size)
    {
        StartCoroutine(ShowRoutine(() =>
        {            
            sprite.gameObject.SetActive(true);
            // Clears any pending hide callback, so it cannot deactivate the sprite as it fades
            // back in.
            alphaTweener.onFinished = null;
            alphaTweener.PlayForward();
            // The sprite is sized at 200 times the highlighted area in each direction.
            sprite.rectTransform.sizeDelta = new Vector2(200 * size.x, 200 * size.y);
            highlight.position = new Vector3(position.x, position.y, position.z) + new Vector3(0.1f, 0.1f, 0.1f);
        })); 
    }

    IEnumerator ShowRoutine(EventHandler onShow)
    {        
        if (sprite.gameObject.activeSelf)
        {
            Hide();           
        }
        while (sprite.gameObject.activeSelf)
            yield return null;
        onShow();
    }

    /// <summary>
    /// The reverse tween's finish callback deactivates the sprite, and ShowRoutine waits for
    /// exactly that.
    /// </summary>
    public void Hide()
    {        
        alphaTweener.onFinished = new List<EventDelegate>() { new EventDelegate(() => {           
            sprite.gameObject.SetActive(false);
        }) };
        alphaTweener.PlayReverse();
    }
}
