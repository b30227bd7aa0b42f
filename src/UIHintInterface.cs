/*
 * Each time the window opens, it shows the city name and the player's current and maximum
 * population, and switches to an attention state when either count reaches the limit. Awake stores
 * the window in a static field, and OnOpen calls Init, which closes the window if there is no
 * current player.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;

public class UIHintInterface : WindowBase
{
    [SerializeField]
    protected Text titleText;
    [SerializeField]
    private RectTransform hintTransform;
    [SerializeField]
    private Transform hintBG;
    [SerializeField]
    private Text currentCountText;
    [SerializeField]
    private Text maxCountText;
    [SerializeField]
    private Text attentionText;
    [SerializeField]
    private SpriteToggle attentionImage;

    /// <summary>
    /// Set in Awake, so the last window to wake replaces any earlier one.
    /// </summary>
    public static UIHintInterface Instance;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public void Init()
    {
        if (Player.Current == null)
        {
            Debug.LogError("Player.Current");
            // Closing before any text is written leaves the fields as they were.
            Close();
            return;
        }

        if (CityBillboard.Instance != null)
        {
            titleText.text = CityBillboard.Instance.CityName;
            titleText.enabled = true;
        }
        else
        {
            titleText.enabled = false;
        }
       
        int currentPopulationValue = Player.Current.Population.Value;
        int maxPopulationValue = Player.Current.Population.Limit;

        currentCountText.text = currentPopulationValue.ToString();
        maxCountText.text = maxPopulationValue.ToString();

        // With a value of 50 and a limit of 50 this is true, and it is also true when the static
        // incomplete count reaches the limit while the value is lower.
        bool popUpInteface = (currentPopulationValue >= maxPopulationValue) || (Population.IncompletePopulationInfo.Value >= maxPopulationValue);

        attentionImage.Active = popUpInteface;
        attentionText.text = popUpInteface ? Language.Get("attention_text_people") : Language.Get("default_text_people");        
    }

    public override void OnOpen()
    {
        Init();
    }
}
