using System;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with a title and a row of buttons. Each button runs its action and closes the dialog.
/// </summary>
public class UIDialog : WindowBase
{
    public enum ButtonType
    {
        Blue,
        Red,
    }

    public class ButtonInfo
    {
        public string Text;
        public Action OnClick;
        public ButtonType Type;
        /// <summary>
        /// Whether Text is a locale key rather than the text itself.
        /// </summary>
        public bool Localize;

        public ButtonInfo(string _text, Action _onClick, ButtonType _type = ButtonType.Blue, bool _localize = false)
        {
            Text = _text;
            OnClick = _onClick;
            Type = _type;
            Localize = _localize;
        }
    }

    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;
    /// <summary>
    /// The button rows; each holds a Button, a Text and an Image.
    /// </summary>
    [SerializeField] private GroupLayoutPool buttons;
    /// <summary>
    /// The button picture per ButtonType, in the order of the enum.
    /// </summary>
    [SerializeField] private Sprite[] buttonSprites = new Sprite[0];

    /// <summary>
    /// Shows the dialog once no window is open, after the dialogs queued before it.
    /// </summary>
    public static void ShowQueued(string _title, string _text, params ButtonInfo[] _buttons)
    {
        GUIManager.Instance.CallInQueue(() => GUIManager.Instance.GetWindow<UIDialog>().Show(_title, _text, _buttons));
    }

    public void Show(string _title, string _text, ButtonInfo[] _buttons)
    {
        titleText.text = _title;
        messageText.text = _text;
        buttons.Clear();
        for (int i = 0; i < _buttons.Length; i++)
        {
            ButtonInfo info = _buttons[i];
            LayoutElement element = buttons.getElement(i);
            element.GetComponentInChildren<Text>(true).text = info.Localize ? Language.Get(info.Text) : info.Text;
            Image image = element.GetComponent<Image>();
            if (image != null && (int)info.Type < buttonSprites.Length)
                image.sprite = buttonSprites[(int)info.Type];
            Button button = element.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                Close();
                if (info.OnClick != null)
                    info.OnClick();
            });
        }
        Open();
    }
}
