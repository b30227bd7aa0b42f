/*
 * Blocks opening of the listed window types during a tutorial stage. The static blockers map ties
 * each window to the actions blocking it; the first blocker of a window attaches CanOpen, which
 * refuses every open and shows the first blocker's BlockText. Blocks are released by Root: Begin
 * first drops earlier ones for its Root, and when that stage stops OnTutorialEnd unlocks them,
 * detaching CanOpen and removing a window's entry once its list is empty.
 */
using Mimenia.SDK.GUI;
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;

public class TutorialActionBlockWindow : TutorialAction
{
	public const string Name = "Windows/Block";

	[TypeSerialisedFilter(typeof(WindowBase), false)]
	public TypeSerialized[] Types;

	public StringLocale BlockText;

	private static Dictionary<WindowBase, List<TutorialActionBlockWindow>> blockers = new Dictionary<WindowBase, List<TutorialActionBlockWindow>>();

	public TutorialActionBlockWindow()
	{
	}

	protected override void Begin()
	{
		// Since matching is by Root, this also drops windows blocked by other actions of the same
		// stage.
		this.UnlockWindows();
		if (this.Types.Length > 0)
		{
			// Subscribed only when there are types; UnlockWindows removes this instance's handler
			// again.
			this.Root.OnStopEvent += new Action<ITutorialStageController>(this.OnTutorialEnd);
			for (int i = this.Types.Length - 1; i >= 0; i--)
			{
				WindowBase window = GUIManager.Instance.GetWindow((Type)this.Types[i]);
				if (!TutorialActionBlockWindow.blockers.TryGetValue(window, out var tutorialActionBlockWindows))
				{
					tutorialActionBlockWindows = new List<TutorialActionBlockWindow>();
					WindowBase windowBase = window;
					windowBase.CanOpen += TutorialActionBlockWindow.CanOpen;
					TutorialActionBlockWindow.blockers.Add(window, tutorialActionBlockWindows);
				}
				tutorialActionBlockWindows.Add(this);
			}
		}
		this.Complete();
	}

	private static bool CanOpen(WindowBase _wnd)
	{
		TutorialActionBlockWindow tutorialActionBlockWindow = TutorialActionBlockWindow.blockers[_wnd].First<TutorialActionBlockWindow>(null);
		SoaringText.instance.Init((string)tutorialActionBlockWindow.BlockText);
		return false;
	}

	private void OnTutorialEnd(ITutorialStageController _tutorialStageController)
	{
		// Matches are gathered first because UnlockWindows edits blockers, which would break the
		// running foreach.
		List<TutorialActionBlockWindow> tutorialActionBlockWindows = null;
		foreach (KeyValuePair<WindowBase, List<TutorialActionBlockWindow>> blocker in TutorialActionBlockWindow.blockers)
		{
			using (List<TutorialActionBlockWindow>.Enumerator enumerator = blocker.Value.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TutorialActionBlockWindow current = enumerator.Current;
					if (!object.ReferenceEquals(current.Root, _tutorialStageController))
					{
						continue;
					}
					if (tutorialActionBlockWindows == null)
					{
						tutorialActionBlockWindows = new List<TutorialActionBlockWindow>();
					}
					tutorialActionBlockWindows.Add(current);
				}
			}
		}
		if (tutorialActionBlockWindows != null)
		{
			foreach (TutorialActionBlockWindow tutorialActionBlockWindow in tutorialActionBlockWindows)
			{
				// The first call already removes every entry of that Root; later calls only
				// unsubscribe their own handlers.
				tutorialActionBlockWindow.UnlockWindows();
			}
		}
	}

	private void UnlockWindows()
	{
		this.Root.OnStopEvent -= new Action<ITutorialStageController>(this.OnTutorialEnd);
		List<WindowBase> windowBases = null;
		foreach (KeyValuePair<WindowBase, List<TutorialActionBlockWindow>> blocker in TutorialActionBlockWindow.blockers)
		{
			// Walking backwards keeps RemoveAt from skipping the next element.
			for (int i = blocker.Value.Count - 1; i >= 0; i--)
			{
				TutorialActionBlockWindow item = blocker.Value[i];
				if (item.Root != this.Root)
				{
					continue;
				}
				blocker.Value.RemoveAt(i);
			}
			if (blocker.Value.Count != 0)
			{
				continue;
			}
			// Emptied windows are removed after the loop, since blockers cannot change while it is
			// enumerated.
			if (windowBases == null)
			{
				windowBases = new List<WindowBase>(TutorialActionBlockWindow.blockers.Count);
			}
			windowBases.Add(blocker.Key);
		}
		if (windowBases != null)
		{
			foreach (WindowBase windowBase in windowBases)
			{
				WindowBase windowBase1 = windowBase;
				windowBase1.CanOpen -= TutorialActionBlockWindow.CanOpen;
				TutorialActionBlockWindow.blockers.Remove(windowBase);
			}
		}
	}
}
