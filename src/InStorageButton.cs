/*
 * Handles a UI target onto which an object dragged in the scene can be dropped. On pointer enter
 * it takes the dragged object from the main interface, sets hover and starts polling for the left
 * mouse button's release; on release an object carrying an EntityView is handed to PointerUp, and
 * anything else hides the house button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK.Entities;

public class InStorageButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    private EnhancedButton button;
    private Transform draggedObj;
    /// <summary>
    /// Static, so all instances share it: true from pointer enter until exit or release.
    /// </summary>
    public static bool imWork;
    private Canvas myCanvas;

    void Awake()
    {
        button = GetComponent<EnhancedButton>();
        myCanvas = UIMainInterface.MainInterface.myCanvas;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        draggedObj = UIMainInterface.MainInterface.draggedObject;
        if (button)
        {
            button.OnHover(true, eventData);
        }
        imWork = true;
        // If the pointer leaves before release, draggedObj is already null, so the drop only hides
        // the house button.
        StartCoroutine(WaitMouseUP());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (button)
        {
            button.OnHover(false, eventData);
        }
        draggedObj = null;
        imWork = false;
    }

    private IEnumerator WaitMouseUP()
    {
        while (Input.GetMouseButton(0))
            yield return null;
        OnPointerUp();
    }

    public void OnPointerUp(PointerEventData eventData = null)
    {
        imWork = false;
        if (draggedObj == null)
        {
            UIMainInterface.MainInterface.ShowHouseButton(false);
            return;
        }
        var entityView = draggedObj.GetComponent<EntityView>();
        if(entityView == null)
        {
            UIMainInterface.MainInterface.ShowHouseButton(false);
            return;
        }
        var entity = entityView.Entity;
        PointerUp(entity);
    }

    /// <summary>
    /// Virtual so subclasses can handle the dropped entity another way.
    /// </summary>
    public virtual void PointerUp(EntityBase entity)
    {
        UIMoveBuildingsInStorage.Show(entity);
    }
}
