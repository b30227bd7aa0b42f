/*
 * Shows tutorial text, either as a speech bubble over a speaker or in the UITutorialInterface
 * window, then completes the step at once or after the player continues. Begin picks the path.
 * OverHead tries the bubble, but if another window is already open it falls back to the interface
 * window at TopLeft. When the step waits, OnNext is called by the Next button or by the window's
 * close event, and GameCamera.Allow registers the bubble or the Next button for this step. End
 * revokes the camera permission and the close handler.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mimenia.SDK.Tutorial
{
	[Serializable]
	public class TutorialStageDialog : TutorialAction
	{
		public const string Name = "Windows/Dialog";
		public const string Description = "Отображает диалоговое окно.";
		
		[Tooltip("Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым")]
		public bool HideNextButton;

		[Tooltip("Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.")]
		public bool DoNotWait;
		
		[Tooltip("Закрывает окно на клик в любое место, а не только кнопку далее")]
		public bool CloseOnAnyClick;
		
		[HideInInspector]
		public GameObject SpeakerObject;
		
		public StringLocale Text = new StringLocale(string.Empty);
		
		[Tooltip("Позиция окна диалога на экране")]
		public UITutorialInterface.TutorialPosition Position = UITutorialInterface.TutorialPosition.OverHead;

		protected override string Autoname()
		{
			return !_StringLocale.IsAssigned(this.Text) ? base.Autoname() : "Dialog: " + this.Text.Tag;
		}
		
		/// <summary>
		/// A step that moves on without waiting for the player costs 0, and any other step costs 1.
		/// </summary>
		public override int GetCost()
		{
			return this.HideNextButton || this.DoNotWait ? 0 : 1;
		}

		protected override void Begin()
		{
			// Resolves the speaker from the owner's first target and the optional SpeakerObject;
			// the result may be null.
			var target = BubbleDialog.GetTarget(this.Owner.Targets.First(), this.SpeakerObject);
			var pos = this.Position;
			if (pos == UITutorialInterface.TutorialPosition.OverHead)
			{
				UITutorialInterface.Hide(true);
				if (GUIManager.Instance.AnyWindowsOpened(true, true))
				{
					// An open window rules out the bubble, so the text goes to the interface
					// window at TopLeft instead.
					pos = UITutorialInterface.TutorialPosition.TopLeft;
				}
				else
				{
					if (target != null)
					{
						// With DoNotWait no callback is passed, so only the Complete call below
						// ends the step.
						var dialog = BubbleDialog.Show(target,
						                               this.Root,
						                               this.Text,
						                               this.CloseOnAnyClick,
						                               !this.HideNextButton,
						                               this.DoNotWait ? null : (Action) this.OnNext);
						// Registers the bubble's object with GameCamera for this step; End calls
						// Disallow for the same step.
						GameCamera.Allow(this, GameCamera.Restrictions.None, extraGameObjects: new[] { dialog.gameObject });
						
						if (this.DoNotWait || this.HideNextButton)
							this.Complete();
					}
					else
					{
						// With no speaker to anchor the bubble, the step completes without showing
						// any text.
						this.Complete();
					}
					return;
				}
			}
			
			// Removes any bubble under this root before the text moves to the interface window.
			BubbleDialog.Hide(this.Root);

			if (!this.HideNextButton)
			{
				UITutorialInterface.Show(this.Text,
				                         this.DoNotWait ? null : (Action) this.OnNext,
				                         pos,
				                         this.DoNotWait,
				                         target ?? (UnityEngine.Object) this.SpeakerObject,
				                         this.CloseOnAnyClick);
				
				if (this.DoNotWait)
				{
					this.Complete();
				}
				else
				{
					// Closing the window also advances the step. End removes the handler, so it
					// does not fire for a later step.
					GUIManager.Instance.GetWindow<UITutorialInterface>().OnThisClosed += this.OnNext;
					GameCamera.Allow(this, GameCamera.Restrictions.None, extraGameObjects: new[] { UITutorialInterface.NextButton.gameObject });
				}
			}
			else
			{
				// The window is shown with no callback and stays open while the tutorial goes on.
				UITutorialInterface.Show(this.Text, position: pos, speaker: target ?? (UnityEngine.Object) this.SpeakerObject);
				this.Complete();
			}
		}

		private void OnNext()
		{
			this.Complete();
		}

		/// <summary>
		/// Runs on every path. Removing a handler that was never added does nothing, so no path
		/// check is needed.
		/// </summary>
		protected override void End()
		{
			GameCamera.Disallow(this);
			GUIManager.Instance.GetWindow<UITutorialInterface>().OnThisClosed -= this.OnNext;
		}
	}
}
