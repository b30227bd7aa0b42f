/*
 * Shows a loading screen that persists across scene loads while the RoomName scene loads
 * asynchronously and the player loads. UpdateAnim loops until finalizeLoad is set; each pass it
 * rotates a loading message every deltaTime seconds, pulses the icon and shows the load progress.
 * It then fades the canvas, hides the background and destroys the object. CheckErrors waits on the
 * UpdateAnim coroutine. The player load events reset the progress and restart both coroutines
 * after the first load.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class Preloader : MonoBehaviour {

    public string RoomName;

    public Text LoadingText;
    public UIOrderRewardProgress Progressbar;
    public RectTransform LoadingIcon;
    public RectTransform Background;
    public CanvasGroup AlphaCanvas;
    public StringLocale[] LoadingMessages;
    public StringLocale DefaultLoadMessage;
    [Tooltip("Время обновления текста, сек.")]
    public float deltaTime = 8;
    /// <summary>
    /// These assets are unloaded through Resources.UnloadAsset when the preloader is destroyed.
    /// </summary>
    public Object[] AssetsToUnLoad;

    AsyncOperation loader;
    float time;
    Coroutine LoadCoroutine;
    Coroutine SubLoadCoroutine;
    bool isFirstLoad = true;

    /// <summary>
    /// Set by the after-load handler; it ends the message and progress loop in UpdateAnim.
    /// </summary>
    bool finalizeLoad;

    // Use this for initialization
    void Awake() {
        Statistics.PreloaderPhase(10);
        Player.OnBeforeLoad += PlayerOnOnBeforeLoad;
        Player.OnAfterLoaded += PlayerOnOnAfterLoaded;
        // Keeps the loading screen alive while the scene it started replaces the current one.
        DontDestroyOnLoad(gameObject);
        LoadCoroutine = StartCoroutine(UpdateAnim());
        SubLoadCoroutine = StartCoroutine(CheckErrors());
    }

    private void PlayerOnOnAfterLoaded(Player _player, bool _b) {
        isFirstLoad = false;
        finalizeLoad = true;
        // Resetting time restarts the icon pulse phase.
        time = 0;
    }

    void PlayerOnOnBeforeLoad(Player _player, bool _b) {
        finalizeLoad = false;
        gameObject.SetActive(true);
        Progressbar.SetProgress(0);
        // On the first load the coroutines started in Awake are already running, so they are left
        // alone.
        if(isFirstLoad)
            return;

        if(LoadCoroutine != null)
            StopCoroutine(LoadCoroutine);
        if(SubLoadCoroutine != null)
            StopCoroutine(SubLoadCoroutine);

        LoadCoroutine = StartCoroutine(UpdateAnim());
        SubLoadCoroutine = StartCoroutine(CheckErrors());
    }

    void OnDestroy() {
        Player.OnBeforeLoad -= PlayerOnOnBeforeLoad;
        Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;

        if(AssetsToUnLoad != null) {
            foreach (var o in AssetsToUnLoad) {
                Resources.UnloadAsset(o);
            }
        }
        Statistics.PreloaderPhase(40);
    }

    void Start() {
        loader = SceneManager.LoadSceneAsync(RoomName);
        loader.priority = 10;
        Statistics.PreloaderPhase(20);
    }

    IEnumerator CheckErrors() {
        // Yielding a Coroutine waits until UpdateAnim has finished.
        yield return LoadCoroutine;
        PlayerOnOnAfterLoaded(null, true);
        SubLoadCoroutine = null;
    }

    IEnumerator UpdateAnim() {

        // nextTime starts one second in the past so that the first message appears on the first
        // pass.
        var nextTime = Time.realtimeSinceStartup - 1;
        AlphaCanvas.alpha = 1;
        var txt = new List<StringLocale>(LoadingMessages);
        while (!finalizeLoad) {
            if(Time.realtimeSinceStartup >= nextTime) {
                var newText = (string) txt.GetRandom(DefaultLoadMessage);
                // The chosen text is removed only from the local copy, and LoadingMessages stays
                // unchanged.
                txt.Remove(newText);
                LoadingText.text = newText;
                nextTime = Time.realtimeSinceStartup + deltaTime;
            }

            time += Time.deltaTime;
            if(LoadingIcon != null)
                LoadingIcon.localScale = Vector3.one * (1 + Mathf.Sin(time) * 0.04f);
            if(loader != null) {
                Progressbar.SetProgress(loader.progress);
                // Progress in the range 0 to 1 is reported in tenths, so 0.45 becomes 4.
                Statistics.PreloaderPhase(30, (int)(loader.progress * 10f));
                if(loader.isDone)
                    loader = null;
            } else {
                Progressbar.SetProgress(1f);
            }

            yield return null;
        }

        while (AlphaCanvas.alpha > 0) {
            // Alpha falls by deltaTime each frame, so a fade from 1 takes about one second.
            AlphaCanvas.alpha = Mathf.Max(0,AlphaCanvas.alpha - Time.deltaTime);
            yield return null;
        }

        Background.gameObject.SetActive(false);
        LoadCoroutine = null;
        SubLoadCoroutine = null;

        Destroy(gameObject);
    }



}
