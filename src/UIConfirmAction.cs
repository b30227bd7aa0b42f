/*
 * Confirmation dialog: Init sets the localized question and rewires both buttons so that each
 * closes the window and then runs the caller's action.
 */
using UnityEngine.Events;
using UnityEngine.UI;

public class UIConfirmAction : Mimenia.SDK.GUI.WindowBase
{    
    public Button CancelButton, ConfirmButton;   
   
    public Text Question;

    public void Init( UnityAction onConfirm,  UnityAction onCancel = null, string questionTag = "")
    {
        Question.text = Language.Get(questionTag);

        // Listeners are cleared first, so reusing the window does not stack callbacks from earlier
        // calls.
        ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(() => { Close(); });        
        ConfirmButton.onClick.AddListener(onConfirm);

        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(() => { Close(); });
        CancelButton.onClick.AddListener(onCancel);
    }

    public override void OnOpen()
    {
 	     base.OnOpen();
        Question.gameObject.SetActive(true);
    }

    public override void OnClose()
    {
        Question.gameObject.SetActive(false);
 	     base.OnClose();
    }
}
