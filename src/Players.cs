/*
 * Switches which Player is active between the local player and a friend's data, one load at a
 * time. Loading a friend or returning home saves the current player, queues the previously active
 * player for unloading, and starts a load watched by WaitForLoad. The queued players are disabled
 * or destroyed when Player.OnBeforeLoad next fires. A failed load falls back to ReturnHome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class Players : MonoBehaviour
{
    //Instancing
    private static Players Instance;

    //Variables
    private static Player player;
    public static Player ActiveOrLoading
    {
        get
        {
            return player;
        }
    }

    /// <summary>
    /// Blocks overlapping calls to LoadFriend and ReturnHome until WaitForLoad finishes.
    /// </summary>
    private static bool isLoading;

    private static List<Player> playersToUnload = new List<Player>();

    private void Awake()
    {
        Instance = this;
        player = Player.Current;
    }

    /// <summary>
    /// Загрузить друга
    /// </summary>
    /// <param name="_id">FaceBook ID друга</param>
    public static void LoadFriend(string _id, string name = null)
    {
        if (isLoading)
        {
            return;
        }

        Player.Current.Save(false, false);
        playersToUnload.Add(player);
        Player.OnBeforeLoad -= OnBeforeLoad;
        // Removing before adding keeps a single subscription even after repeated switches.
        Player.OnBeforeLoad += OnBeforeLoad;
        player = Player.Create();
        player.name = name ?? _id;
        isLoading = true;
        Instance.StartCoroutine(WaitForLoad(player.Load(_id, false)));
    }

    public static void LoadFriend(SocialManager.SocialData pFriend)
    {
        LoadFriend(pFriend.FaceBookID, pFriend.name);
    }

    private static void OnBeforeLoad(Player _player, bool _b)
    {
        // Unsubscribes itself so the unload runs once per switch.
        Player.OnBeforeLoad -= OnBeforeLoad;
        Unload();
    }

    public static void ReturnHome()
    {
        // A null player, left after a failed load, passes this check so the home player is
        // reloaded.
        if (isLoading || (player != null && player.IsCurrent()))
        {
            return;
        }

        Player.Current.Save(false, false);
        playersToUnload.Add(player);
        Player.OnBeforeLoad -= OnBeforeLoad;
        Player.OnBeforeLoad += OnBeforeLoad;
        player = Player.Current;
        player.SetEnabled(true);
        isLoading = true;
        Instance.StartCoroutine(WaitForLoad(player.Load()));
    }

    private static IEnumerator WaitForLoad(Coroutine _loadingRoutine)
    {
        yield return _loadingRoutine;

        // Cleared before the failure branch so the ReturnHome call below is not blocked.
        isLoading = false;

        if (!player.Loaded)
        {
            UIDialog.ShowQueued("Error".Localize(), "friendError".Localize(), new UIDialog.ButtonInfo("Home".Localize(), null));
            playersToUnload.Add(player);
            player = null;
            ReturnHome();
        }
    }


    private static void Unload()
    {
        if (playersToUnload.Count == 0)
        {
            return;
        }

        foreach (Player p in playersToUnload)
        {
            if (p == null)
            {
                continue;
            }

            p.SetEnabled(false);
            // The current player is only disabled, never destroyed, because it is queued here when
            // leaving home.
            if (!p.IsCurrent())
            {
                Destroy(p.gameObject);
            }
        }

        playersToUnload.Clear();
        Player.Current.CallTimeout(GC.Collect);
    }
}
