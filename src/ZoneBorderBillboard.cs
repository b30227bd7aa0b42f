/*
 * Places a billboard sprite as a zone border element, choosing one of its variants at random.
 * Weights decay after each pick, so billboards placed together repeat a variant less often. The
 * weights are static and shared by all instances. The first Init in a frame creates a temporary
 * GameObject running a coroutine that resets the weights, waits one frame, then clears them and
 * destroys that object.
 */
using System.Collections;
using UnityEngine;

public class ZoneBorderBillboard : ZoneBorderElement
{
    [System.Serializable]
    private class Variant
    {
        public Sprite Sprite;
        public float Scale = 1f;
        public bool RandomizeSide = true;
        public float SizeMin = 0.8f;
        public float SizeMax = 2f;
        public float PositionRandomOffset = 0.2f;
    }

    [SerializeField] private Variant[] Variants;

    private static double[]   variantChances;
    private static double     variantChancesSum;
    private static Coroutine  chanceRoutine;

    /// <summary>
    /// Every variant starts with weight 1.
    /// </summary>
    private static void ResetChances(int _count)
    {
        variantChances      = new double[_count];
        for (int i = variantChances.Length-1; i >= 0; i--)
            variantChances[i] = 1.0;
        variantChancesSum   = _count;
    }

    private static IEnumerator RChanceRoutine(GameObject _tempOwner, int _count)
    {
        // Weights stay shared by billboards placed in the same frame, restart when the variant
        // count changes, and reset on the next frame.
        ResetChances(_count);

        yield return null;

        chanceRoutine       = null;
        variantChances      = null;
        variantChancesSum   = 0;
        GameObject.DestroyImmediate(_tempOwner);
    }

    public override float Init(ZoneBorderElement.Side _side)
    {
        if (chanceRoutine == null)
        {
            var _tempOwner  = new GameObject();
            chanceRoutine   = _tempOwner.AddComponent<MonoBase>().StartCoroutine(RChanceRoutine(_tempOwner, Variants.Length));
        }
        else if (variantChances.Length != Variants.Length)
        {
            ResetChances(Variants.Length);
        }

        int index   = 0;
        // Weighted pick: walks from the last weight down, subtracting each from the total until
        // the random point is at or above what remains. With weights 1, 1, 0.7 (sum 2.7) and rand
        // 1.5, the sum drops to 2.0 after index 2 and to 1.0 after index 1, so index 1 is chosen.
        var rand    = UnityEngine.Random.value * variantChancesSum;
        var sum     = variantChancesSum;
        for (int i = variantChances.Length-1; i >= 0; i--)
        {
            sum -= variantChances[i];

            if (rand >= sum)
            {
                index = i;
                break;
            }
        }

        // The chosen weight shrinks to 70% and the sum is adjusted to match, so a weight of 1
        // becomes 0.7.
        var newChance       = variantChances[index] * 0.7;
        variantChancesSum   = variantChancesSum - variantChances[index] + newChance;
        variantChances[index] = newChance;

        var variant = Variants[index];
        // Without side randomization, odd sides (BackRight, FrontLeft) flip the sprite.
        var changeSide = variant.RandomizeSide ?
            Choose(true, false) :
            ((byte)_side % 2 != 0);

        Trans.localScale = Vector3.one * variant.Scale;
        Trans.Translate(Extensions.RandomXZ(Vector3.one, -variant.PositionRandomOffset, variant.PositionRandomOffset), Space.World);
        Renderer.sprite = variant.Sprite;

        Billboard.ApplyBillboardRotation(base.transform, Camera.main);
        Renderer.flipX = changeSide;

        // The returned size is drawn from the variant's SizeMin to SizeMax.
        var randomSize = UnityEngine.Random.Range(variant.SizeMin, variant.SizeMax);
        return randomSize;
    }
}
