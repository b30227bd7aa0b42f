/*
 * Fills one row of the quest window from a quest objective: icon, text, progress counter and
 * state. A completed objective shows the check image and hides the info button, while an open one
 * gets an info button that closes every window and then shows the objective.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;

public class QuestLine : GUIItem
{
    [SerializeField] private Image itemImage;
    [SerializeField] private Text itemProgress;
    [SerializeField] private Text itemDescription;
    public Button infoButton;
    [SerializeField] private Image okImage;
    public QuestActions.Objective Objective;

    internal void Init(QuestActions.Objective obj)
    {
        Objective = obj;
        itemImage.sprite = obj.Icon;
        // A missing icon is drawn fully transparent instead of as a plain white box.
        itemImage.color = itemImage.sprite != null ? Color.white : new Color(0, 0, 0, 0);
        itemDescription.text = obj.Text;
        // Clears listeners left from any earlier Init call on this row, so repeated calls never
        // stack handlers.
        infoButton.onClick.RemoveAllListeners();
        
        // The counter shows only for multi-step goals: MaxProgress 3 shows "1 / 3", while
        // MaxProgress 1 hides it even though the text is still set.
        itemProgress.enabled = (obj.MaxProgress > 1);
        itemProgress.text = obj.Progress + " / " + obj.MaxProgress;

        if (obj.IsComplete)
        {
            okImage.enabled = true;
            infoButton.gameObject.SetActive(false);
        }
        else
        {
            okImage.enabled = false;
            infoButton.gameObject.SetActive(true);
            infoButton.onClick.AddListener(() =>
              {
                  GUIManager.Instance.CloseAllWindows();
                  obj.Show();
              });
        }

    }
}
