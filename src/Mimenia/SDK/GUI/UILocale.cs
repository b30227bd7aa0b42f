/*
 * Writes localized text into a UI Text when enabled, when the language changes, or when a new tag
 * or new arguments are set. It looks up the tag through Language.Get and formats it with the
 * stored arguments when there are any. The target is the Text on this object, else the first Text
 * among its children, and it is cached once found.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Use this command to localize string. It will search UIText in same object as recieve or it childs
    /// </summary>
    public class UILocale : LanguageReciever
    {
        [SerializeField]
        private string _tag;
        [SerializeField]
        private object[] data;
        private Text _text;

        public string LocaleTag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
                reWrite();
            }
        }

        public override void ChangedLanguage(LanguageCode language)
        {
            reWrite();
        }

        private void reWrite()
        {
            // An empty tag leaves the current text untouched.
            if (string.IsNullOrEmpty(_tag))
                return;

            if (_text == null)
                _text = GetComponent<Text>();

            if (_text == null)
            {
                Text[] texts = GetComponentsInChildren<Text>();
                if (texts != null && texts.Length > 0)
                    _text = texts[0];
            }

            if (_text != null)
            {
                if (data != null)
                    _text.text = string.Format(Language.Get(_tag), data);
                else
                    _text.text = Language.Get(_tag);
            }
        }

        /// <summary>
        /// A call with no extra arguments stores an empty array, not null, so the string.Format
        /// branch runs.
        /// </summary>
        public void Localize(string pTag, params object[] data)
        {
            _tag = pTag;
            this.data = data;
            reWrite();
        }

        public void UpdateData(params object[] data)
        {
            this.data = data;
            reWrite();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            reWrite();
        }
    }
}
