/*
 * Begin hides any pointer Root already shows. Then, by ArrowMode, it places a static arrow on one
 * target, or builds a hand path from a HandBegin start and HandAppend segments across the owner's
 * entity and UI targets, skipping null entries. Complete runs in the same frame on every path, so
 * the pointer outlives the step. Set fills the three fields and returns the action for chaining.
 */
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionArrow : TutorialAction
{
	public const string Name = "Misc/Arrow";

	/// <summary>
	/// Ease delegates shared by all instances, fetched from Easing on first use of their mode.
	/// </summary>
	static Easing.EaseFunction handEase1, handEase2;
	static Easing.EaseFunction handEase3, handEase4, handEase5, handEase6, handEase7;
	public TutorialActionArrow.Mode ArrowMode;
	/// <summary>
	/// Arrow offset for ArrowShow; SwapClear uses it as a per-axis scale instead.
	/// </summary>
	public Vector3 Side = Vector3.zero;
	public float ArrowRotation;

	public TutorialActionArrow()
	{
	}

	public enum Mode : byte
	{
		FirstEntity,
		FirstUI,
		UI2Entity,
		Entity2UI,
		/// <summary>
		/// Has no case in Begin, so it only hides the current pointer.
		/// </summary>
		Hide,
		UIs,
		Entities,
		SwapClear
	}

	protected override void Begin()
	{
		FloatingGUI.Hide(Root);
		switch (ArrowMode)
		{
		// The inner break stops after the first non-null target, so at most one arrow is shown.
		case TutorialActionArrow.Mode.FirstEntity:
		{
			foreach (EntityBase item in Owner.Targets)
			{
				if (item == null)
				{
					continue;
				}
				FloatingGUI.ArrowShow(Root, item, Side, ArrowRotation);
				break;
			}
			break;
		}
		case TutorialActionArrow.Mode.FirstUI:
		{
			foreach (GameObject uITarget in Owner.UITargets)
			{
				if (uITarget == null)
				{
					continue;
				}
				FloatingGUI.ArrowShow(Root, uITarget.transform, Side, ArrowRotation);
				break;
			}
			break;
		}
		// The hand starts at the first non-null UI target and then gets one segment to every
		// non-null entity target, in list order.
		case TutorialActionArrow.Mode.UI2Entity:
		{
			foreach (GameObject uITarget1 in Owner.UITargets)
			{
				if (uITarget1 == null)
				{
					continue;
				}
				FloatingGUI.HandBegin(Root, uITarget1.transform, handEase1 ?? (handEase1 = Easing.easeInOutBack), new Vector3());
				break;
			}
			foreach (EntityBase targetEntity in Owner.Targets)
			{
				if (targetEntity == null)
				{
					continue;
				}
				FloatingGUI.HandAppend(Root, targetEntity.ViewObjectTransform, handEase2 ?? (handEase2 = Easing.easeInOutCirc), new Vector3());
			}
			break;
		}
		// Starts at the first entity and appends every UI target, passing a null ease for those
		// segments.
		case TutorialActionArrow.Mode.Entity2UI:
		{
			foreach (EntityBase entity in Owner.Targets)
			{
				if (entity == null)
				{
					continue;
				}
				FloatingGUI.HandBegin(Root, entity.ViewObjectTransform, handEase3 ?? (handEase3 = Easing.easeInOutBack), new Vector3());
				break;
			}
			foreach (GameObject u in Owner.UITargets)
			{
				if (u == null)
				{
					continue;
				}
				FloatingGUI.HandAppend(Root, u.transform, null, new Vector3());
			}
			break;
		}
		case TutorialActionArrow.Mode.Entities:
		{
			foreach (EntityBase targetE2 in Owner.Targets)
			{
				if (targetE2 == null)
				{
					continue;
				}
				FloatingGUI.HandAppend(Root, targetE2.ViewObjectTransform, handEase4 ?? (handEase4 = Easing.easeInOutCirc), new Vector3());
			}
			break;
		}
		case TutorialActionArrow.Mode.UIs:
		{
			foreach (GameObject gameObject in Owner.UITargets)
			{
				if (gameObject == null)
				{
					continue;
				}
				FloatingGUI.HandAppend(Root, gameObject.transform, handEase5 ?? (handEase5 = Easing.easeInOutBack), new Vector3());
			}
			break;
		}
		case TutorialActionArrow.Mode.SwapClear:
		{
			foreach (GameObject uITarget2 in Owner.UITargets)
			{
				if (uITarget2 == null)
				{
					continue;
				}
				FloatingGUI.HandBegin(Root, uITarget2.transform, handEase6 ?? (handEase6 = Easing.easeInOutBack), new Vector3());
				break;
			}
			// If this yields null, only the hand start placed above is shown.
			EntityBase entityBase = Owner.Targets.First<EntityBase>(null);
			if (entityBase != null)
			{
				Transform viewObjectTransform = entityBase.ViewObjectTransform;
				for (float i = 0f; i < 15.7079637f; i = i + Mathf.PI)
				{
					// i steps by π while below 5π. Before scaling by Side, i = 0 gives offset
					// (0.707, 1, -0.707) and i = π gives (-0.707, 0.809, 0.707), so the hand
					// swings between opposite diagonals while the y factor cos(i/5) falls.
					FloatingGUI.HandAppend(Root, viewObjectTransform, handEase7 ?? (handEase7 = Easing.easeInOutCirc), Vector3.Scale(new Vector3(Mathf.Cos(-0.7853982f + i), Mathf.Cos(i / 5f), Mathf.Sin(-0.7853982f + i)), Side));
				}
			}
			break;
		}
		}
		Complete();
	}

	/// <summary>
	/// Установка аргументов для действия.
	/// </summary>
	/// <returns>Само действие.</returns>
	/// <param name="_arrowMode">Режим отображения стрелочки.</param>
	/// <param name="_side">Сторона, с которой отображается стрелочка.</param>
	/// <param name="_rotation">Дополнительный поворот.</param>
	public TutorialActionArrow Set(TutorialActionArrow.Mode _arrowMode = TutorialActionArrow.Mode.FirstEntity,
		Vector3 _side = new Vector3(), float _rotation = 0f)
	{
		this.ArrowMode = _arrowMode;
		this.Side = _side;
		this.ArrowRotation = _rotation;

		return this;
	}
}
