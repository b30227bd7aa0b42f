/*
 * Waits WaitTime seconds after start, then loads SceneName additively in the background and lets
 * it activate as soon as loading finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneAddLoader : MonoBehaviour
{

    public string SceneName = "main_additive";
    public float WaitTime = 1.0f;

    private IEnumerator Start()
    {

        // time to render Splash before loading
        yield return new WaitForSeconds(WaitTime);

        AsyncOperation loading = SceneManager.LoadSceneAsync(SceneName, LoadSceneMode.Additive);
        // Priority 0 orders this load after async operations given a higher priority.
        loading.priority = 0;
        loading.allowSceneActivation = true;
    }
}
