/*
 * Receives string messages on an object kept across scene loads. Full screen or an "unpause"
 * message restores the time scale to 1. A "pause" message saves the player when the quit window
 * and bank are closed and the player's level is above 4.
 */
using UnityEngine;
using Mimenia.SDK;

public class WebGLGateway : MonoBehaviour
{
	private void Awake()
	{
        DontDestroyOnLoad (this);
	}

	public static void SendMsg(string pMessage, string pReciever = "MimeniaEvt")
	{
	}

	private void ExtMessage(string pMsg)
	{
        Debug.Log("message recieved " + pMsg);
        // The full-screen check comes first, so in full screen a pause never saves.
        if (Screen.fullScreen)
        {
            Time.timeScale = 1;
            return;
        }
        if(pMsg == "pause")
        {
            if(!QuitWindow.opened && !UIBank.instance.gameObject.activeSelf && Player.Current.level > 4)
            {
                Player.Current.Save(false, false);
            }
        }
        else if(pMsg == "unpause")
        {
            Time.timeScale = 1;
        }
	}
}
