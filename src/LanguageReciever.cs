/*
 * Tracks enabled LanguageReciever components in a static list so that OnChangedLanguage can pass a
 * new language code to each one's ChangedLanguage override.
 */
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using UnityEngine;

public interface __ILanguageReciever
{
    void ChangedLanguage(LanguageCode _code);
}

public abstract class LanguageReciever : MonoBehaviour, __ILanguageReciever
{
    /// <summary>
    /// Overrides of this method and of OnDisable must call the base method, or the list falls out
    /// of step with the enabled components.
    /// </summary>
    protected virtual void OnEnable()
    {
        Existing.Add( this );
    }

    protected virtual void OnDisable()
    {
        Existing.Remove( this );
    }

    private static List<LanguageReciever> Existing = new List<LanguageReciever>();

    public static void OnChangedLanguage(LanguageCode _code)
    {
        foreach (__ILanguageReciever _reciever in Existing)
        {
            _reciever.ChangedLanguage( _code );
        }
    }

    public abstract void ChangedLanguage(LanguageCode _code);
}
