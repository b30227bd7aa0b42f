/*
 * Settings window with sound and music toggles, a row of language toggles, and Facebook, forum,
 * help and settings buttons. Awake lays out and hides parts of the UI and attaches the click
 * handlers that stay for the window's lifetime. OnOpen rebuilds the build info text, attaches the
 * forum, help and settings handlers and calls Init to sync toggle states; OnClose removes those
 * three handlers again. Language clicks go through SwitchLanguage, which keeps exactly one toggle
 * marked, and then through Language.SwitchLanguage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;

public class UISettingsInterface : WindowBase
	{
		[SerializeField]
		Button closeButton;

		[SerializeField]
		SpriteToggle soundButton;

		[SerializeField]
		SpriteToggle musicButton;

		[SerializeField]
		Button facebookButton;

		[SerializeField]
		Button forumButton;

		[SerializeField]
		Button helpButton;

		[SerializeField]
		Button settingsButton;


		[SerializeField]
		private LanguageToggleButton rusButton;
		[SerializeField]
		private LanguageToggleButton engButton;
		[SerializeField]
		private LanguageToggleButton esButton;
		[SerializeField]
		private LanguageToggleButton deButton;
		[SerializeField]
		private LanguageToggleButton korButton;

		[SerializeField]
		private LanguageToggleButton frButton;
		[SerializeField]
		private LanguageToggleButton jaButton;
		[SerializeField]
		private LanguageToggleButton chButton;
		[SerializeField]
		private LanguageToggleButton itButton;
		[SerializeField]
		private LanguageToggleButton ptButton;
		[SerializeField]
		private LanguageToggleButton thButton;
		[SerializeField]
		private LanguageToggleButton nlButton;


		[SerializeField]
		Text infoText;


		protected override void Awake()
		{
			base.Awake();

			// Sound and music toggles are moved to where the es and de language toggles sit; those
			// toggles are hidden a few lines later, so the two spots are reused.
			soundButton.transform.position = esButton.transform.position;
			musicButton.transform.position = deButton.transform.position;

			facebookButton.gameObject.SetActive(false);
			forumButton.gameObject.SetActive(false);
			helpButton.gameObject.SetActive(false);
			settingsButton.gameObject.SetActive(false);
			// Setting matchWidthOrHeight to 1 makes the parent canvas scale by screen height only;
			// the parent must carry a CanvasScaler, or GetComponent returns null and this line
			// throws.
			transform.parent.transform.GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;

			rusButton.gameObject.SetActive(false);
			engButton.gameObject.SetActive(false);
			esButton.gameObject.SetActive(false);
			deButton.gameObject.SetActive(false);
			korButton.gameObject.SetActive(false);
			frButton.gameObject.SetActive(false);
			jaButton.gameObject.SetActive(false);
			chButton.gameObject.SetActive(false);
			itButton.gameObject.SetActive(false);
			ptButton.gameObject.SetActive(false);
			thButton.gameObject.SetActive(false);
			nlButton.gameObject.SetActive(false);

			infoText.gameObject.SetActive(false);

			closeButton.onClick.AddListener(Close);

			// Logging out clears the toggle at once, while logging in marks it active only inside
			// the callback passed to FacebookLogin; the window closes right after either call.
			facebookButton.onClick.AddListener(() =>
				{
					SpriteToggle st = facebookButton.GetComponent<SpriteToggle>();
					if(Mimenia.SDK.SocialPlatforms.SocialManager.facebookLoggedIn)
					{
						Mimenia.SDK.SocialPlatforms.SocialManager.FacebookLogout();
						st.Active = false;
					}
					else
					{
						Mimenia.SDK.SocialPlatforms.SocialManager.FacebookLogin(() =>
							{
								st.Active = true;
							});
					}
					Close();
				});

			// Each language click first updates the toggles through the local SwitchLanguage, then
			// switches the game's language with Language.SwitchLanguage.
			engButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.EN);
					Language.SwitchLanguage(LanguageCode.EN);
				});

			rusButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.RU);
					Language.SwitchLanguage(LanguageCode.RU);
				});

			esButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.ES);
					Language.SwitchLanguage(LanguageCode.ES);
				});

			deButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.DE);
					Language.SwitchLanguage(LanguageCode.DE);
				});

			korButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.KO);
					Language.SwitchLanguage(LanguageCode.KO);
				});

			frButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.FR);
					Language.SwitchLanguage(LanguageCode.FR);
				});

			jaButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.JA);
					Language.SwitchLanguage(LanguageCode.JA);
				});

			ptButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.PT);
					Language.SwitchLanguage(LanguageCode.PT);
				});

			chButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.ZH);
					Language.SwitchLanguage(LanguageCode.ZH);
				});

			itButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.IT);
					Language.SwitchLanguage(LanguageCode.IT);
				});

			thButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.TH);
					Language.SwitchLanguage(LanguageCode.TH);
				});

			nlButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SwitchLanguage(LanguageCode.NL);
					Language.SwitchLanguage(LanguageCode.NL);
				});

			// Each toggle gets its code as the enum name, so LanguageCode.EN passes "EN".
			engButton.Init(LanguageCode.EN.ToString());
			rusButton.Init(LanguageCode.RU.ToString());
			esButton.Init(LanguageCode.ES.ToString());
			deButton.Init(LanguageCode.DE.ToString());
			korButton.Init(LanguageCode.KO.ToString());
			frButton.Init(LanguageCode.FR.ToString());
			jaButton.Init(LanguageCode.JA.ToString());
			ptButton.Init(LanguageCode.PT.ToString());
			chButton.Init(LanguageCode.ZH.ToString());
			itButton.Init(LanguageCode.IT.ToString());
			thButton.Init(LanguageCode.TH.ToString());
			nlButton.Init(LanguageCode.NL.ToString());

			// The sound toggle asks SoundManager to flip sfx, then reads sfx back, so the toggle
			// shows the stored state rather than an assumed one; music below works the same way.
			soundButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SoundManager.ToggleSound(!SoundManager.sfx);
					soundButton.Active = SoundManager.sfx;
				});

			musicButton.GetComponent<Button>().onClick.AddListener(() =>
				{
					SoundManager.ToggleMusic(!SoundManager.music);
					musicButton.Active = SoundManager.music;
				});
		}

		void Forums()
		{
			IAPUnityWrapper.instance.JumpLeisureSubject();
		}

		void Help()
		{
			// Subject and body are escaped with StringUtils.EscapeURL so spaces and line breaks
			// survive inside the mailto link; the subject carries the player's user id.
			String subject = StringUtils.EscapeURL("help to " + Mimenia.SDK.Player.Current.UserId);
			string data = PlayerPrefs.GetString("data_0");
			// The body joins two localized report strings, the info text built in OnOpen and the
			// PlayerPrefs string under "data_0", separated by blank lines.
			string body = StringUtils.EscapeURL(string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}", Language.Get("report_write"), Language.Get("report_not_erase"), infoText.text, data));
			Application.OpenURL("mailto:" + Mimenia.SDK.Config.BundleManager.eMail + "?subject=" + subject + "&body=" + body);
		}

		void OpenSettings()
		{
			NativeTools.OpenURL("http://studio.example/privacy.html");
		}

		/// <summary>
		/// Only the toggle for code stays marked: all twelve are cleared first, then the switch
		/// marks one, so no mark from the previous language remains.
		/// </summary>
		void SwitchLanguage(LanguageCode code)
		{
			rusButton.SetActive(false);
			engButton.SetActive(false);
			esButton.SetActive(false);
			korButton.SetActive(false);
			deButton.SetActive(false);
			frButton.SetActive(false);
			jaButton.SetActive(false);
			ptButton.SetActive(false);
			chButton.SetActive(false);
			itButton.SetActive(false);
			thButton.SetActive(false);
			nlButton.SetActive(false);

			switch(code)
			{
				case LanguageCode.ZH:
					chButton.SetActive(true);
					break;

				case LanguageCode.TH:
					thButton.SetActive(true);
					break;

				case LanguageCode.RU:
					rusButton.SetActive(true);
					break;

				case LanguageCode.PT:
					ptButton.SetActive(true);
					break;

				case LanguageCode.NL:
					nlButton.SetActive(true);
					break;	

				case LanguageCode.KO:
					korButton.SetActive(true);
					break;

				case LanguageCode.JA:
					jaButton.SetActive(true);
					break;

				case LanguageCode.IT:
					itButton.SetActive(true);
					break;

				case LanguageCode.FR:
					frButton.SetActive(true);
					break;	

				case LanguageCode.ES:
					esButton.SetActive(true);
					break;

				case LanguageCode.EN:
					engButton.SetActive(true);
					break;

				case LanguageCode.DE:
					deButton.SetActive(true);
					break;

				// Codes without a toggle of their own fall back to marking the English toggle.
				default:
					engButton.GetComponent<LanguageToggleButton>().SetActive(true);
					break;
			}
		}

		void Init()
		{
			// Init runs on every open, so the toggles reflect sound, music and language changes
			// made while the window was closed.
			soundButton.Active = SoundManager.sfx;
			musicButton.Active = SoundManager.music;

			SwitchLanguage(Language.CurrentLanguage);

			// When FBAvailible is false, every image under the Facebook button turns grayscale and
			// stops receiving raycasts; otherwise the normal UI material and raycasts are
			// restored, so a later open can re-enable it.
			if(!Mimenia.SDK.Player.FBAvailible)
			{
				foreach(Image icon in facebookButton.GetComponentsInChildren<Image>())
				{
					icon.raycastTarget = false;
					icon.material = Materials.Get(MaterialType.Grayscale);
				}
			}
			else
			{
				foreach(Image icon in facebookButton.GetComponentsInChildren<Image>())
				{
					icon.raycastTarget = true;
					icon.material = Materials.Get(MaterialType.UINormal);
				}
			}
		}

		public static void Show()
		{
			GUIManager.Instance.GetWindow<UISettingsInterface>().Open();
		}

		public override void OnOpen()
		{
			IAPUnityWrapper.instance.ShowInterstitialAd("5");

			// The info text is rebuilt on each open from the bundle identifier, version, revision,
			// platform and the player's IMEI; Help later copies it into the email body.
			infoText.text =	CurrentBundle.identifier + " v." + CurrentBundle.version + " (" + CurrentBundle.revision + ") - " + Mimenia.SDK.Config.BundleManager.platform.ToString() + "\n" +	Mimenia.SDK.Player.Current.IMEI;

			// These handlers are attached on each open and cleared in OnClose; without that
			// pairing, each reopen would stack one more handler and a single click would run it
			// repeatedly.
			forumButton.onClick.AddListener(Forums);
			helpButton.onClick.AddListener(Help);
			settingsButton.onClick.AddListener(OpenSettings);

			Init();
		}

		public override void OnClose()
		{
			forumButton.onClick.RemoveAllListeners();
			helpButton.onClick.RemoveAllListeners();
			settingsButton.onClick.RemoveAllListeners();
		}
	}
