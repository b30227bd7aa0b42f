/*
 * Draws one tile of the mine grid and routes pointer input for it. Init binds an EntityMine.Tile
 * and resets the highlight, shadow and block visuals. The Refresh methods all read the bound tile,
 * so they need Init first and must not run after Deinit. A static table built once maps an 8-bit
 * shadow mask to four packed corner sprite indices, and the static CurrentTile tracks the tile
 * under the pointer for dragged tools.
 */
using Mimenia.SDK;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMineTile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public EntityMine.Tile Target { get; private set; }

    public UIMine Owner;

    [Tooltip("Центр и стороны. Стороны по часовой стрелке, начиная с верха")]
    [Header("Images")]
    public Image[] Images;
    [Tooltip("Изображение теней на тайле: Начиная с левого верхнего, и далее по часовой стрелке")]
    public Image[] ShadowParts = new Image[4];
    [Tooltip("Изображение повреждение на тайле")]
    public Image Damage;
    [Tooltip("Изображение руды на тайле")]
    public Image Ore;

    [Tooltip("Изображение подсветки тайла")]
    [Header("Highlight")]
    public Image Highlight;
    [Tooltip("Цвет подсветки: выделенный блок")]
    public Color HighlightCenter;
    [Tooltip("Цвет подсветки: возможно применить инструмент на данный тайл")]
    public Color HighlightAvailable;
    [Tooltip("Цвет подсветки: невозможно применить инструмент на данный тайл")]
    public Color HighlightUnavailable;
    private Color[] highlightColors;
    private Coroutine highlightRoutine;

    public static UIMineTile CurrentTile;

    private static int[] Patterns;
    private static int[] BasePattern;
    private static int[,] PatternsByPart;

    static UIMineTile()
    {
        // Each part rotates BasePattern. Values below 4 shift by part modulo 4, and values 4 and
        // up shift by 4 per part within 4..19, so every result fits in 5 bits.
        BasePattern = new int[] { 7, 4, 0, 4, 6, 5, 6, 5 };
        PatternsByPart = new int[4, 8];
        for (int part = 0; part < 4; part++)
        {
            for (int index = 0; index < 8; index++)
            {
                int pattern = BasePattern[index];
                if (pattern < 4)
                {
                    pattern = (pattern + part) % 4;
                }
                else
                {
                    pattern = (pattern - 4 + 4 * part) % 16 + 4;
                }
                PatternsByPart[part, index] = pattern;
            }
        }

        // Each entry packs one 5-bit index per part, with part p at bits p*5. Mask bits are
        // inverted into neighbours, and part p reads three neighbours starting at bit 2p, wrapping
        // past 8. For mask 255 every neighbour is 0, so index 0 picks 7, and the parts become 7,
        // 11, 15 and 19.
        Patterns = new int[256];
        byte[] neighbours = new byte[8];
        for (int mask = 0; mask < 256; mask++)
        {
            int result = 0;
            for (int bit = 0; bit < 8; bit++)
            {
                neighbours[bit] = (byte)(1 - ((mask >> bit) & 1));
            }
            for (int part = 0; part < 4; part++)
            {
                int index = 0;
                int offset = part * 2;
                for (int k = 0; k < 3; k++)
                {
                    index |= neighbours[(offset + k) % 8] << k;
                }
                result |= PatternsByPart[part, index] << (part * 5);
            }
            Patterns[mask] = result;
        }
    }

    private void Awake()
    {
        // The array is indexed by the HighlightType byte value, so this order must follow that
        // enum.
        highlightColors = new Color[] { HighlightAvailable, HighlightUnavailable, HighlightCenter };
    }
    public void Init(EntityMine.Tile _target)
    {
        Target = _target;
        HideHightlight(true);
        RefreshShadowMask();
        RefreshBlock();
    }
    public void Deinit()
    {
        Target = null;
    }

    public void RefreshBlock()
    {
        RefreshOre();
        if (Target.Transparent)
        {
            for (int i = Images.Length - 1; i >= 0; i--)
            {
                Images[i].enabled = false;
            }
            Ore.enabled = false;
            Damage.enabled = false;
            return;
        }

        RefreshMask();

        Damage.enabled = Target.HP < Target.Block.HP;
        if (Damage.enabled)
        {
            // The frame index is Block.HP - HP - 1. With Block.HP 5 and HP 3 this shows frame 1,
            // and the first point of damage shows frame 0.
            Damage.sprite = Target.Owner.Settings.DamageFrames.GetClamped(Target.Block.HP - Target.HP - 1);
        }
    }
    public void RefreshMask()
    {
        if (Target.Block.Images.Length > 0)
        {
            Sprite[] images = Target.Block.Images;
            // Images must hold at least as many entries as the block's sprites or the indexing
            // throws; any extra entries keep their state.
            for (int i = images.Length - 1; i >= 0; i--)
            {
                Images[i].sprite = images[i];
                // The centre image is always shown; side i shows only while bit i-1 of Target.Mask
                // is clear.
                Images[i].enabled = i == 0 || (Target.Mask & (1 << (i - 1))) == 0;
            }
        }
        else
        {
            foreach (Image img in Images)
            {
                img.enabled = false;
            }
        }
    }
    public void RefreshShadowMask()
    {
        if (Target.IsVisible)
        {
            foreach (Image shadowPart in ShadowParts)
            {
                shadowPart.enabled = false;
            }
        }
        else
        {
            // ShadowMask indexes a 256-entry table, so it must lie in 0..255. Each part's 5-bit
            // field is then an index into Owner.ShadowParts.
            int mask = Patterns[Target.ShadowMask];
            for (int i = ShadowParts.Length - 1; i >= 0; i--)
            {
                int pattern = (mask >> (i * 5)) & 0b11111;
                var shadowPart = ShadowParts[i];
                shadowPart.enabled = true;
                shadowPart.sprite = Owner.ShadowParts[pattern];
            }
        }
    }
    public void RefreshOre()
    {
        Ore.enabled = Target.Ore != null & !Target.Transparent && Target.IsVisible;
        if (Ore.enabled)
        {
            Ore.sprite = Target.Ore.Image;
        }
    }
    
    public void ShowHighlight(HighlightType _type = HighlightType.Available)
    {
        this.StartCoroutine(ShowHighlightRoutine(_type), ref highlightRoutine);
    }
    private IEnumerator ShowHighlightRoutine(HighlightType _type)
    {
        float normalTime = 0f;
        Color colorFull = highlightColors[(byte)_type];
        Color colorHightlight = colorFull;
        colorHightlight.a *= 0.5f;
        Color colorZero = colorFull;
        colorZero.a *= 0f;

        // A hidden highlight starts from the target color at zero alpha, so it fades in rather
        // than flashing.
        if (!Highlight.enabled)
        {
            Highlight.color = colorZero;
            Highlight.enabled = true;
        }

        Color colorCurrent = Highlight.color;

        // The fade-in takes about 1/8 second from the current color. The loop below then pulses
        // alpha between full and half until replaced, with a period of about 1.57 seconds, since
        // |sin| repeats every π and time advances by 2 per second.
        while (normalTime < 1f)
        {
            yield return null;
            Highlight.color = Color.Lerp(colorCurrent, colorFull, normalTime += Time.deltaTime * 8f);
        }
        yield return null;

        Highlight.color = colorFull;
        normalTime = 0f;

        while (true)
        {
            yield return null;
            Highlight.color = Color.Lerp(colorFull, colorHightlight, Mathf.Abs(Mathf.Sin(normalTime += Time.deltaTime * 2f)));
        }
    }

    public void HideHightlight(bool _instant = false)
    {
        if (_instant)
        {
            // An instant hide stops the running fade or pulse first, so it cannot recolor the
            // image afterwards.
            this.StopCoroutine(ref highlightRoutine);
            var col = Highlight.color;
            col.a *= 0f;
            Highlight.color = col;
            Highlight.enabled = false;
        }
        else
        {
            this.StartCoroutine(HideHightlightRoutine(), ref highlightRoutine);
        }
    }
    private IEnumerator HideHightlightRoutine()
    {
        // The fade from the current color to zero alpha takes about 1/8 second, after which the
        // image is disabled and the handle cleared.
        float normalTime = 0f;
        Color colorFull = Highlight.color;
        Color colorZero = colorFull;
        colorZero.a = 0f;

        while (normalTime < 1f)
        {
            yield return null;
            Highlight.color = Color.Lerp(colorFull, colorZero, normalTime += Time.deltaTime * 8f);
        }
        yield return null;

        Highlight.color = colorZero;
        Highlight.enabled = false;
        highlightRoutine = null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        CurrentTile = this;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // The tile is cleared only while it is still current, so an exit arriving after another
        // tile's enter does not erase the newer tile.
        if (CurrentTile == this)
        {
            CurrentTile = null;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Owner.IsInteractable)
        {
            // Ore at this tile's coordinates is gathered only while the owner accepts input, and
            // nothing happens when none is found.
            var ore = Owner.OreFind(Target.X, Target.Y);
            if (ore != null) Owner.Target.GatherOre(ore);
        }
    }

    public enum HighlightType : byte
    {
        Available,
        Unavailble,
        Center,
    }
}
