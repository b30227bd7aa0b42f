/*
 * Shows a countdown for one quest: the time left until the quest's end time, a slider filling
 * toward full as that time nears, and a speed-up price. Init stores the quest, wires the button,
 * and starts a coroutine that refreshes the display once per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Quests;


public class UIQuestProgressBar : MonoBehaviour
{

    [SerializeField]
    private Text timeText, priceText;
    [SerializeField]
    private MainSlider slider;
    [SerializeField]
    private Button speedUpButton;
    
    int myIndex = -1;

    EntityBoard questManager { get { return UIOrdersInterface.questManager; } }

    private Mimenia.SDK.Quests.QuestInfo questInfo;
    private float max;

    public void Init (Mimenia.SDK.Quests.QuestInfo questInfo, int index)
    {
        this.questInfo = questInfo;
        myIndex = index;

        max =  questManager.RejectTime;
       

        SetProgress (questInfo.time);
        speedUpButton.onClick.RemoveAllListeners ();
        speedUpButton.onClick.AddListener (SpeedUp);

        StopCoroutine (UpdateProgress ());
        StartCoroutine (UpdateProgress ());
    }


    private void SpeedUp()
    {
        questManager.SpeedUp(questInfo);
    }

    long delta;

    void SetProgress (long _seconds)
    {
        delta = _seconds - Mimenia.SDK.Tools.Clocks.time;
        timeText.text = Mimenia.SDK.Tools.Clocks.SecToTime (delta);
        // Filled share of the reject window. With max 600 and delta 150, the value is
        // (600-150)/600 = 0.75.
        slider.value = (float)(max -delta) / max;
        if(questInfo != null)
        {
            // The price is based on the seconds remaining and always uses the Bonus quest type.
            priceText.text = GamePricing.SpeedUpPrice((int)(questInfo.time - Mimenia.SDK.Tools.Clocks.time), Mimenia.SDK.Quests.QuestType.Bonus).ToString();
        }
    }

    IEnumerator UpdateProgress ()
    {
        // Relies on SetProgress having set delta first. If the quest has already ended when Init
        // runs, the loop body never executes.
        while(delta > 0)
        {
            yield return new WaitForSeconds(1);
            SetProgress(questInfo.time);
        }
    }

    public void SetActive(bool v)
    {
        gameObject.SetActive(v);
    }
}
