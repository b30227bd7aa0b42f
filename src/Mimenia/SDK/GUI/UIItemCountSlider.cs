/*
 * Drives the experience bar. The Value setter ignores the value passed in, reads the player's
 * experience count and picks the animation target. It rolls over to the next level's range when
 * the count reaches or passes the bar's maximum. Overval switches to the new maximum, updates the
 * level label, raises the level-up event and pulses the indicator. If an animation ends while the
 * level is still out of date, AnimationFinish fills the bar and re-enters the setter to start the
 * rollover.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.GUI
{
    public class UIItemCountSlider : UIValueSlider
    {
        public static event Action<Item> OnAnimationEnd;

        [SerializeField] Text levelText;
        [SerializeField] Text maxText;

        int overval = -1;
        int level;

        void Overval()
        {
            maxValue = PlayerExperience.maxExp;
            // A negative maxExp falls back to the count itself as the maximum; otherwise the bar
            // restarts from zero.
            if (maxValue < 0) maxValue = (int)Player.Current.Items.Experience.Count;
            else cCount = 0;
            newval = overval;

            if (level != Player.Current.level)
            {
                level = Player.Current.level;
                levelText.text = level.ToString();
                SetWithoutAnimation(newval, maxValue);
                if (PlayerExperience.LevelUpEvent != null) PlayerExperience.LevelUpEvent();
            }

            if (level >= PlayerExperience.instance.levels.Length)
            {
                maxText.gameObject.SetActive(true);
                countText.gameObject.SetActive(false);
            }

            GetComponent<ResourceIndicator>().FinalPulseAnimation(1);
        }

        public override int Value
        {
            get
            {
                return cCount;
            }
            set
            {
                overval = (int)Player.Current.Items.Experience.Count;

                // This branch covers a count at or below both the shown value and the maximum: a
                // full bar rolls over, and a pending level-up first animates to the top. Example:
                // cCount 80, maxValue 100 and a count of 90 take the last branch and animate from
                // 80 to 90.
                if (overval <= cCount && overval <= maxValue)
                {
                    if (cCount >= maxValue)
                        Overval();
                    else if (level != Player.Current.level)
                        newval = maxValue;
                }
                else if (overval > maxValue)
                {
                    Overval();
                }
                else
                {
                    newval = overval;
                }
                base.Value = newval;
            }
        }

        public void Init()
        {
            newval = (int)Player.Current.Items.Experience.Count; // value

            // SetWithoutAnimation stores max into maxValue, so both branches end with maxValue
            // set.
            int max = PlayerExperience.maxExp > 0 ? PlayerExperience.maxExp : maxValue = (int)Player.Current.Items.Experience.Count;

            level = Player.Current.level;
            levelText.text = level.ToString();

            SetWithoutAnimation(newval, max); // slider
        }

        protected override void AnimationFinish()
        {
            if (level != Player.Current.level)
            {
                // With cCount equal to maxValue, the setter calls Overval whatever the count is,
                // because the count is then at or below cCount or above maxValue.
                cCount = maxValue;
                Value = overval;
            }
            Item experience = Player.Current.Items.Experience;
            if (OnAnimationEnd != null)
                OnAnimationEnd(experience);

            base.AnimationFinish();
        }
    }
}
