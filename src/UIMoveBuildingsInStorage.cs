/*
 * A confirmation window for moving an entity into storage. Show fetches the window and calls Init,
 * which opens it, sets the localized question and binds OK to the given entity. OnOpen wires the
 * No button, and OnClose removes the listeners from both buttons, so each opening starts with
 * fresh handlers.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIMoveBuildingsInStorage : WindowBase
{
    [SerializeField]
    protected Button okButton;

    [SerializeField]
    protected Button noButton;

    [SerializeField]
    protected Text question;

    const string tag = "instorage_text";

    public static void Show(EntityBase entity)
    {
        GUIManager.Instance.GetWindow<UIMoveBuildingsInStorage>().Init(entity);
    }

    public virtual void Init(EntityBase entity)
    {
        Open();

        question.text = tag.Localize();

        // The lambda captures this entity. OnClose clears the listeners, so a later Init does not
        // also fire for an older entity.
        okButton.onClick.AddListener(() => { OkButtonClick(entity); });
    }

    public virtual void OkButtonClick(EntityBase entity)
    {
        Close();

        // The OK path passes false to ResetObject, while the No path passes true. The coroutine
        // runs on the main interface, not on this window.
        UIMainInterface.MainInterface.StartCoroutine(UIMainInterface.MainInterface.ResetObject(false));

        Player.Current.Entities.AddEntityInStorage(entity, false);
    }

    public override void OnClose()
    {
        noButton.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();
        question.gameObject.SetActive(false);
        base.OnClose();
    }

    public override void OnOpen()
    {
        question.gameObject.SetActive(true);

        noButton.onClick.AddListener(() => {

            // Cancel path: resets with true and closes without touching storage.
            StartCoroutine(UIMainInterface.MainInterface.ResetObject(true));
            Close();

        });
        base.OnOpen();
    }

}
