using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound and music switches, kept in PlayerPrefs, and the sounds of the tools used on the
/// map.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [Serializable]
    private class ToolSound
    {
        public ItemData Tool;
        public string Sound;
    }

    private const string SoundKey = "sound";
    private const string MusicKey = "music";

    public static SoundManager instance;

    public static bool sfx
    {
        get { return PlayerPrefs.GetInt(SoundKey, 1) != 0; }
    }

    public static bool music
    {
        get { return PlayerPrefs.GetInt(MusicKey, 1) != 0; }
    }

    [SerializeField] private List<ToolSound> toolSounds = new List<ToolSound>();
    [SerializeField] private string defaultToolSound = "tool";

    private void Awake()
    {
        instance = this;
    }

    public static void ToggleSound(bool _on)
    {
        PlayerPrefs.SetInt(SoundKey, _on ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static void ToggleMusic(bool _on)
    {
        PlayerPrefs.SetInt(MusicKey, _on ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The tool's own sound, else the default one; nothing while sound is off.
    /// </summary>
    public void PlayToolSound(ItemData _tool)
    {
        if (!sfx)
            return;
        ToolSound entry = toolSounds.Find(_s => _s.Tool == _tool);
        string sound = entry != null ? entry.Sound : defaultToolSound;
        if (!string.IsNullOrEmpty(sound))
            AudioController.Play(sound);
    }
}
