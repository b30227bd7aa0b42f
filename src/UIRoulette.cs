/*
 * A roulette window that spins a wheel driven by physics. Awake caches the wheel's hinge joint and
 * lays out 24 lamp images around the wheel. Update recolours the lamps every 0.25 s in a
 * four-colour chase and watches the wheel's angular velocity to end a spin. The static rolling
 * flag is shared by all instances and makes TryClose refuse while it is true. roller sets that
 * flag and runs the hinge motor for one second.
 */
using Mimenia.SDK.GUI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIRoulette : WindowBase
{
    [SerializeField]
    private Color[] colors;
    [SerializeField]
    private RectTransform detector;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button rollButton;
    [SerializeField]
    private Button rollButton2;
	public Image pointImage;
	Image[] pointImages;
    public Transform roll;
	HingeJoint2D joy;
	public Rigidbody2D rollerCircle;
	public Text muxText;
    public UILocale extraBtnText;
	private float tickTimer;
	int strt = 0;
	public static bool rolling = true;
	bool _roll;
	/// <summary>
	/// Builds the lamps only once. The first pass reuses the template pointImage and later passes
	/// clone it. p runs from 32 down to 0, which is 33 values; skipping the 9 multiples of 4 leaves
	/// 24, which fills the array exactly. Each lamp keeps the template's distance from the centre
	/// at angle p × 2π/32. For example, p = 31 lands at 348.75°, with a gap at every fourth slot.
	/// </summary>
	private void ReGenPoints()
    {
		if (pointImages == null)
        {
			float dist = (pointImage.rectTransform.anchoredPosition).magnitude;
			pointImages = new Image[24];
			Image image = null;
			int i = 0;
			for (int p = 24 + 8; p >= 0; p--)
			{
				if (p % 4 == 0)
                {
					continue;
				}

                if (image == null)
                {
                    image = pointImage;
                }
                else
                {
                    image = Instantiate(pointImage.gameObject).GetComponent<Image>();
                }

                // Assigning transform.parent keeps the world transform, so the local scale is
                // reset to one afterwards. Parenting to roll makes the lamps turn with the wheel.
                image.transform.parent = roll;
				image.transform.localScale = Vector3.one;
				image.rectTransform.anchoredPosition = new Vector2(Mathf.Sin((Mathf.PI * 2 / 32) * p) * dist, Mathf.Cos((Mathf.PI * 2 / 32) * p) * dist);
				pointImages[i++] = image;
			}
		}
	}
	private void Update()
    {
		// Counts down, and on expiry resets to 0.25 s and does one step. Everything below,
		// including the stop check, therefore runs at most four times a second.
		tickTimer -= Time.deltaTime;
		if (tickTimer < 0)
        {
			tickTimer = 0.25f;
        } else
        {
			return;
        }
		// strt cycles 0 to 3, and lamp i takes colors[(strt + i) % 4], so the pattern shifts by
		// one lamp each tick. colors needs at least four entries.
		strt++;
		if (strt > 3)
        {
			strt = 0;
		}
		for (int i = 0; i < pointImages.Length; i++)
        {
			pointImages[i].color = colors[(strt + i) % 4];
		}
		if (rolling)
		{
			// Works in two phases. First it waits until the speed falls inside ±100 degrees per
			// second, then it stops once the speed reads exactly zero.
			if (_roll)
			{
				if (rollerCircle.angularVelocity == 0)
				{
					StopRolling();
				}
			} else
			{
				if (rollerCircle.angularVelocity < 100 && rollerCircle.angularVelocity > - 100)
				{
					_roll = true;
				}
			}
		}
	}

	protected override bool TryClose()
	{
		return !rolling;
	}

    private void StopRolling()
    {
        rolling = false;
        _roll = false;
		rollerCircle.angularVelocity = 0;
        ReFillPrizes(false);
    }

    protected override void Awake()
    {
        base.Awake();

		joy = roll.GetComponent<HingeJoint2D>();
        ReGenPoints();
    }

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(() => {
            Close();
        });
        rollButton.onClick.AddListener(new UnityEngine.Events.UnityAction(doRoll));
        rollButton2.onClick.AddListener(new UnityEngine.Events.UnityAction(doRoll));
		// Turns the motor off and clears the shared flag, so Update does not treat the wheel as
		// spinning and closing is allowed.
		joy.useMotor = false;
		rolling = false;
    }

    private void ReFillPrizes(bool change = true)
    {
    }

    /// <summary>
    /// Removes the listeners added in OnOpen, so reopening does not add them twice.
    /// </summary>
    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        rollButton.onClick.RemoveAllListeners();
        rollButton2.onClick.RemoveAllListeners();
    }

    public void LoadData()
    {
        Open();
    }

    void doRoll()
    {
    }
    IEnumerator roller()
	{
		rolling = true;
		joy.useMotor = true;
		// After one second the motor turns off and the wheel coasts until Update's check ends the
		// spin.
		yield return new WaitForSeconds(1);
		joy.useMotor = false;
	}

	public static void Show()
    {
        GUIManager.Instance.GetWindow<UIRoulette>().LoadData();
    }
}
