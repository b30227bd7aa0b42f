/*
 * A tutorial action that adds nothing to the inherited behaviour.
 */
using UnityEngine;

public class TutorialActionPause : Mimenia.SDK.Tutorial.TutorialAction
{
}
