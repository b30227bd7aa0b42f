/*
 * Gives every tutorial condition a fixed cost of one.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
  public abstract class TutorialCondition : TutorialStage
  {
    public override int GetCost()
    {
      return 1;
    }
  }
}
