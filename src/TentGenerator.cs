/*
 * Builds a tent of Size cells out of sprite parts and animates it in play mode. A drop-in runs on
 * confirmation, idle wobbles run while the ribbon is shown, and an opening burst scatters the
 * parts and destroys the tent. Regenerate runs from the Size setter, including from Awake. It
 * creates the holder, the insides box, sides, top, pegs, ribbons and balloons, then wraps the
 * holder in a "BBoard" billboard; afterwards Trans is that wrapper and Trans3D the inner holder.
 * OnEnable hooks the ITent entity's events. The waitAnimationFinished flag, shared by animateIdle
 * and animateOpen, makes opening wait until an idle move ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Candlelight;

public class TentGenerator : MonoBehaviour {
    /// <summary>
    /// Contract for the entity this view belongs to: OnConfirm(true) plays the drop-in,
    /// OnFinalClick opens the tent, and Build is called midway through opening.
    /// </summary>
    public interface ITent {
        event Action<bool> OnConfirm;
        event Action OnFinalClick;
        void Build();
    }

    [Tooltip("Размер тента в клетках")]
    [SerializeField]
    [PropertyBackingField("Size")]
    private Vector3 size;

    [Header("Tent")]
    public Sprite TentUp;
    public Sprite TentSideOverlay;
    public Sprite TentSide;
    public Sprite TentShadow;
    public GameObject ShadowBox;

    [Header("Pegs")]
    public Sprite MiddlePeg;
    public Sprite SidePeg;

    [Header("Ribbon")]
    public Sprite RibbonUp;
    public Sprite RibbonSide;
    public Sprite RibbonMain;
    public GameObject BalloonsPrfab;

    [Header("Misc")]
    public SpriteRenderer Shine;
    public SpriteRenderer ShinePart;
    public SpriteRenderer BoomEffect;
    public ParticleSystem DustEffect;

    public Vector3 Size {
        get {
            return size;
        }
        set {
            // x and z are rounded up to whole cells, with a minimum of 1, while y is kept as is:
            // (2.3, 1.5, 0) becomes (3, 1.5, 1).
            value = new Vector3(Mathf.Max(Mathf.Ceil(value.x), 1), value.y, Mathf.Max(1, Mathf.Ceil(value.z)));
            size = value;
            // Every write rebuilds the whole hierarchy, so setting Size at runtime replaces all
            // current parts.
            Regenerate();
        }
    }

    public bool RibbonVisible {
        set {
            // RibbonParts is null until the first Regenerate, so setting visibility earlier does
            // nothing.
            if (RibbonParts == null)
                return;

            foreach (var part in RibbonParts)
                part.gameObject.SetActive(value);

            // Coroutines are started and stopped by name so StopCoroutine(string) can end them;
            // they only run in play mode on an active object. Idle wobbling is tied to ribbon
            // visibility.
            if (gameObject.activeSelf && Application.isPlaying) {
                if (value) {
                    StartCoroutine("animateRibbon");
                    StartCoroutine("animateIdle");
                }
                else {
                    StopCoroutine("animateRibbon");
                    StopCoroutine("animateIdle");
                }
            }
        }
    }

    /// <summary>
    /// After Regenerate, Trans is the billboard wrapper and Trans3D the inner holder that carries
    /// every part; Parts lists every transform created through MakePart.
    /// </summary>
    private Transform Trans;
    private Transform Trans3D;
    private Transform Insides;
    private List<Transform> Parts;

    private SpriteRenderer[] RibbonParts;

    private ITent owner;
    private bool isOpening;

    /// <summary>
    /// The tent is built for the view in play as the Size setter builds it in the editor.
    /// </summary>
    void Awake() {
        // Assigning through the property applies the clamping and builds the tent at startup.
        Size = size;
    }

    void OnEnable() {
        var localEntityView = GetComponent<EntityView>();
        // If there is no EntityView, or its entity is not an ITent, owner stays null, no events
        // are hooked, and OnDisable does nothing.
        if (localEntityView == null)
            return;
        owner = localEntityView.Entity as ITent;
        if (owner == null)
            return;
        owner.OnConfirm += OnConfirm;
        owner.OnFinalClick += AnimateOpen;
    }

    void OnDisable() {
        if (owner == null)
            return;
        owner.OnConfirm -= OnConfirm;
        owner.OnFinalClick -= AnimateOpen;
    }

    private void OnConfirm(bool _b) {
        if (_b)
            StartCoroutine(animatePut());
    }

    /// <summary>
    /// Drops the tent from above over about a third of a second. The offset is (0.8 - ((i - 0.38) *
    /// 1.497)^3) * 0.5, about 0.49 at i = 0 and about 0 near i = 1.
    /// </summary>
    private IEnumerator animatePut() {
        Vector3 pos = Trans3D.localPosition;
        for (float i = 0f; i < 1f; i += Time.deltaTime * 3f) {
            Trans3D.localPosition = pos + Vector3.up * (0.8f - Mathf.Pow((-0.38f + i) * 1.497f, 3f)) * 0.5f;
            yield return null;
        }

        DustEffect.Play();
        GameCamera.SetCameraShake(1000f, true, 0.3f);
        // Snapping back removes whatever offset the last frame left before the squash-and-stretch
        // tween starts.
        Trans3D.localPosition = pos;
        Trans3D.localScale = Vector3.one;
        TweenScaleMulti.Begin(Trans3D.gameObject, .5f, Vector3.one,
            new Vector3 (1.3f, 0.6f, 1.3f),
            new Vector3 (0.9f, 1.2f, 0.9f),
            Vector3.one
        );
    }

    /// <summary>
    /// Multiplies only the x and z scale of the side panels; their placement offsets use the
    /// unscaled width.
    /// </summary>
    public float sideScale = 1f;

    private const float range = 100f;
    /// <summary>
    /// Used as the ray angle jitter in degrees and as the shine's spin speed in degrees per second.
    /// </summary>
    private const float random = 30f;

    /// <summary>
    /// False while an idle move is playing; animateOpen waits for it to become true.
    /// </summary>
    private bool waitAnimationFinished = true;

    private IEnumerator animateRibbon() {
        // Fades the alpha of every ribbon part from 0 to 1 over about one second, then sets the
        // parts fully opaque.
        for (float i = 0f; i < 1f; i += Time.deltaTime) {
            var col = Color.white;
            col.a = i;
            foreach (var part in RibbonParts)
                part.color = col;
            yield return null;
        }

        foreach (var part in RibbonParts)
            part.color = Color.white;
    }

    private IEnumerator animateIdle() {
        // The rest position is captured once, so drifts stay near the starting spot instead of
        // accumulating.
        var pos = Trans3D.localPosition;

        while (true) {
            waitAnimationFinished = false;

            // The int overload of Random.Range excludes its upper bound, so this yields 1 or 2.
            int i = UnityEngine.Random.Range(1, 3);

            switch (i) {
                case 0: {
                    Vector3 start = Trans3D.localPosition;
                    float f = 0f;

                    TweenScaleMulti.Begin(Trans3D.gameObject, 1f, Vector3.one,
                        Vector3.one,
                        new Vector3(1.03f, 0.99f, 1.03f),
                        Vector3.one
                    );

                    // Picks a target within 0.1 of the rest position on x and z, then lerps there
                    // over about one second.
                    Vector3 p = pos + Vector3.one.RandomXZ(-0.1f, 0.1f);

                    while (f <= 1) {
                        Trans3D.localPosition = Vector3.Lerp(start, p, f);
                        f += Time.deltaTime;
                        yield return null;
                    }
                    break;
                }

                case 1: {
                    // Starts a one-second wobble without waiting for it; the 2 to 4 second pause
                    // below covers it.
                    TweenScaleMulti.Begin(Trans3D.gameObject, 1f, Vector3.one,
                        Vector3.one,
                        new Vector3(0.98f, 1.1f, 0.98f),
                        new Vector3(0.97f, 1.12f, 0.97f),
                        new Vector3(1.02f, 0.93f, 1.02f),
                        Vector3.one
                    );
                    break;
                }

                case 2:
                    TweenScaleMulti tween = TweenScaleMulti.Begin(Trans3D.gameObject, 0.15f, Vector3.one,
                        Vector3.one,
                        new Vector3(1.05f, 0.95f, 1.05f)
                    );

                    // Waits while the tween component stays enabled, so the jump starts after the
                    // crouch.
                    while (tween.enabled)
                        yield return null;

                    TweenScaleMulti.Begin(Trans3D.gameObject, 0.3f, Vector3.one,
                        new Vector3(1.05f, 0.95f, 1.05f),
                        new Vector3(0.9f, 1.15f, 0.9f),
                        new Vector3(0.95f, 1.1f, 0.95f)
                    );

                    float num = 0f;
                    var cur = Trans3D.localPosition;
                    while (num <= 1) {
                        // Jumps along a sine arc with a peak of 0.8 units over about 0.67 seconds
                        // (1 / 1.5).
                        Trans3D.localPosition = cur + Vector3.up * Mathf.Sin(num * (Mathf.PI)) * 0.8f;
                        num += Time.deltaTime * 1.5f;
                        yield return null;
                    }

                    // Resets the exact start height, because the last frame leaves a small
                    // leftover of the arc.
                    Trans3D.localPosition = cur;

                    tween = TweenScaleMulti.Begin(Trans3D.gameObject, 0.6f, Vector3.one,
                        new Vector3(1.05f, 0.95f, 1.05f),
                        new Vector3(1.09f, 0.88f, 1.09f),
                        new Vector3(0.98f, 1.05f, 0.98f),
                        Vector3.one
                    );

                    while (tween.enabled)
                        yield return null;

                    break;
            }

            // The flag is set before the pause, so opening can begin during the 2 to 4 second
            // wait.
            waitAnimationFinished = true;
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
        }
    }

    private void AnimateOpen() {
        // isOpening is never reset; the object destroys itself at the end of animateOpen.
        if (isOpening)
            return;
        isOpening = true;
        StartCoroutine(animateOpen());
    }

    private IEnumerator animateOpen() {
        while (waitAnimationFinished == false)
            yield return null;

        // This stops the idle loop because animateIdle was started by name in RibbonVisible.
        StopCoroutine("animateIdle");

        Transform shine = Shine.transform;

        // Renderer.material gives a per-renderer material instance, so fading it leaves other
        // boxes unchanged.
        var mat = Insides.GetComponent<MeshRenderer>().material;

        var rays = new SpriteRenderer[3];
        List<float> angles = new List<float>(rays.Length);
        // With 3 rays the step is 540 / 2 = 270, giving roughly 270, 0 and -270 degrees, each
        // moved by up to ±30.
        for (int i = rays.Length - 1; i >= 0; --i)
            angles.Add(-270 + i * (270 * 2f / (rays.Length - 1)) + UnityEngine.Random.Range(-random, +random));
        for (int i = rays.Length - 1; i >= 0; --i) {
            var ray = Instantiate(ShinePart.gameObject).GetComponent<SpriteRenderer>();
            ray.transform.SetParent(transform, false);
            ray.transform.localPosition = Vector3.zero;
            Billboard.ApplyBillboardRotation(ray.transform, GameCamera.instance.camera, false, false, true);
            // Each ray takes a random remaining angle, which is then removed, so every angle is
            // used once.
            var i2 = UnityEngine.Random.Range(0, angles.Count);
            ray.transform.Rotate(0, 0, angles[i2]);
            angles.RemoveAt(i2);
            ray.color = Color.black;
            ray.gameObject.SetActive(true);
            rays[i] = ray;
        }

        var color = mat.color;
        for (float i = 0f; i <= 1; i += Time.deltaTime * 1f) {

            // Pow(i, 0.2) makes the swelling fast at first; the final scale is (1.2, 1.4, 1.2).
            Trans3D.localScale = Vector3.one + new Vector3(0.2f, 0.4f, 0.2f) * Mathf.Pow(i, 0.2f);
            mat.color = Color.Lerp(color, Color.white, i);
            for (int j = rays.Length - 1; j >= 0; --j) {
                // Ray j starts lighting at i = j / 4. Its a rises to 1, then grows 0.1 per unit
                // beyond that: for j = 0 at i = 1, a = 4 gives 1 + 3 * 0.1 = 1.3.
                var a = i * (rays.Length + 1) - j;
                a = Mathf.Min(1f, a) + (Mathf.Max(a, 1f) - 1) * 0.1f;
                rays[j].color = Color.Lerp(Color.black, Color.white, a);
                // Height goes from 3 / 0.2 = 15 at a = 0 down to 3 once a reaches 1, while width
                // keeps growing as 2a.
                rays[j].transform.localScale = new Vector3(2f * a, 3f / (Mathf.Min(1, a) * 0.8f + 0.2f), 1);
            }
            yield return null;
        }

        for (int j = rays.Length - 1; j >= 0; --j)
            Destroy(rays[j].gameObject);

        // Clears the wrapper's scale before the parts are unparented with their world pose kept.
        Trans.localScale = Vector3.one;
        foreach (Transform part in Parts) {
            part.SetParent(null, true);
            var tentpart = part.GetComponent<ITentPart>();
            // Parts without ITentPart get flung outward from the centre, upward at 9, with gravity
            // 10; ITentPart parts run their own destruction.
            if (tentpart == null) {
                var particle = part.gameObject.AddComponent<ObjectParticle>();
                particle.Life = UnityEngine.Random.Range(1.3f, 2f);
                particle.AngleSpeed = Vector3.one.RandomXYZ(-270f, 270f);
                particle.Speed = 4f * (part.position - Trans.position) + Vector3.up * 9f;
                particle.Gravity = Vector3.down * 10f;
            }
            else
                tentpart.PlayDestroy(this);
        }

        GameCamera.SetCameraShake(3000f, true, 0.1f);

        transform.SetParent(null, true);

        owner.Build();

        // The insides box is not in Parts, so it is destroyed here instead of being scattered.
        Destroy(Insides.gameObject);

        var localBoomEffect = BoomEffect.transform;

        BoomEffect.gameObject.SetActive(true);
        Shine.gameObject.SetActive(true);
        DustEffect.Play();

        // Runs from 1 to π, about 2.14 seconds. At num = 2 the boom scale is log2(1 + 1) * 10 = 10
        // and its alpha reaches 0; the shine scale peaks at 4 when num = π/2 and returns to 0 at
        // π.
        for (float num = 1f; num <= Mathf.PI; num += Time.deltaTime) {
            localBoomEffect.localScale = Vector3.one * Mathf.Log(Mathf.Sqrt(num - 1f) + 1f, 2f) * 10f;
            BoomEffect.color = new Color(1f, 1f, 1f, 2f - (num - 1f) * 2f);
            shine.localScale = Vector3.one * Mathf.Sin(num) * 4f;
            shine.Rotate(new Vector3(0f, 0f, Time.deltaTime * random), Space.Self);
            yield return null;
        }

        // Waits for the dust to finish, because destroying the object would cut it off.
        while (DustEffect.isPlaying)
            yield return null;

        Destroy(gameObject);
    }

    private void Regenerate() {
        // Shine is detached first so that DestroyImmediate of the old hierarchy does not take it
        // too.
        Shine.transform.SetParent(null, false);

        if (Trans != null)
            DestroyImmediate(Trans.gameObject);

        GameObject root = new GameObject("holder");
        Trans = root.transform;

        Parts = new List<Transform>();

        // The insides box is parented directly rather than through MakePart, so it stays out of
        // Parts.
        Insides = MakeInsides();

        // Panel count per side is min(floor(x / 2), round(x / y)), at least 1. For x = 5 and y =
        // 2: floor gives 2, RoundToInt(2.5) rounds to even and gives 2, so there are 2 panels of
        // width 2.5.
        var max = Mathf.Max(1, Mathf.Min(Mathf.FloorToInt(Size.x / 2), Mathf.RoundToInt(Size.x / Size.y)));
        var max2 = Mathf.Max(1, Mathf.Min(Mathf.FloorToInt(Size.z / 2), Mathf.RoundToInt(Size.z / Size.y)));

        var sideSprWidth = Size.x / max;
        var sideSprWidth2 = Size.z / max2;
        var maxSideWidth = Mathf.Max(sideSprWidth, sideSprWidth2);

        for (int i = 0; i < max; ++i) {
            MakeSideRight(i * sideSprWidth, 0, TentSide, sideSprWidth);
            var s = MakeSideRight(i * sideSprWidth, 0, TentSideOverlay, sideSprWidth);
            // Overlay height uses the wider of the two sides' panel widths, so both sides'
            // overlays get the same height.
            s.localScale = s.localScale.SetY(maxSideWidth);
        }

        for (int i = 0; i < max2; ++i) {
            MakeSideLeft(0, i * sideSprWidth2, TentSide, sideSprWidth2);
            var s = MakeSideLeft(0, i * sideSprWidth2, TentSideOverlay, sideSprWidth2);
            s.localScale = s.localScale.SetY(maxSideWidth);
        }

        MakeTop(TentUp);

        Trans.localRotation = Quaternion.Euler(0, 180f, 0);
        // The holder has no parent yet, so this local position is a world position shifted by half
        // the footprint.
        Trans.localPosition = transform.position + new Vector3(size.x * 0.5f, 0, size.z * 0.5f);

        // Pegs sit 0.1 outside three of the footprint's corners and are turned to face the main
        // camera.
        var peg = MakePart(MiddlePeg, -0.1f, -0.1f);
        Billboard.ApplyBillboardRotation(peg, Camera.main, false, false, true);
        peg = MakePart(SidePeg, Size.x + 0.1f, -0.1f);
        Billboard.ApplyBillboardRotation(peg, Camera.main, false, false, true);
        peg = MakePart(SidePeg, -0.1f, Size.z + 0.1f);
        Billboard.ApplyBillboardRotation(peg, Camera.main, true, true, true);

        // Ribbons are pushed toward the camera by multiples of half the largest dimension so they
        // draw in front of the panels.
        float ribbonRange = Mathf.Max(new float[] { Size.x, Size.y, Size.z }) * 0.5f;

        var ribbonParts = new List<SpriteRenderer>();

        Transform ribbonHolder;
        ribbonHolder = MakePart(RibbonSide, Size.x * 0.5f, 0);
        ribbonHolder.Rotate(0, 0, 0);
        ribbonHolder.localScale = new Vector3(1, size.y + 0.1f, 1);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange * 0.8f, Space.World);
        ribbonParts.Add(ribbonHolder.GetComponent<SpriteRenderer>());

        ribbonHolder = MakePart(RibbonSide, 0, Size.z * 0.5f);
        ribbonHolder.Rotate(0, -90, 0);
        ribbonHolder.localScale = new Vector3(1, size.y + 0.1f, 1);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange * 0.8f, Space.World);
        ribbonParts.Add(ribbonHolder.GetComponent<SpriteRenderer>());

        ribbonHolder = MakePart(RibbonUp, Size.x * 0.5f, Size.z);
        ribbonHolder.Translate(0, size.y + 0.1f, 0);
        ribbonHolder.Rotate(90, 180, 0);
        ribbonHolder.localScale = new Vector3(-1, size.z * 0.5f, 1);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange, Space.World);
        ribbonParts.Add(ribbonHolder.GetComponent<SpriteRenderer>());

        ribbonHolder = MakePart(RibbonUp, Size.x, Size.z * 0.5f);
        ribbonHolder.Translate(0, size.y + 0.1f, 0);
        ribbonHolder.Rotate(-90, 90, 0);
        ribbonHolder.localScale = new Vector3(-1, size.x * 0.5f, 1);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange, Space.World);
        ribbonParts.Add(ribbonHolder.GetComponent<SpriteRenderer>());

        ribbonHolder = MakePart(RibbonMain, Size.x * 0.5f, Size.z * 0.5f);
        ribbonHolder.Translate(0, size.y + 0.15f, 0);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange * 1.2f, Space.World);
        ribbonHolder.gameObject.AddComponent<Billboard>();
        ribbonParts.Add(ribbonHolder.GetComponent<SpriteRenderer>());

        var bal = UnityEngine.Object.Instantiate(BalloonsPrfab);
        ribbonHolder = MakePart(bal, Size.x * 0.5f, -0.45f);
        Billboard.ApplyBillboardRotation(ribbonHolder, Camera.main, false, false, true);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange * 1.2f, Space.World);
        ribbonHolder.localScale = new Vector3(1, 1, 1);
        // The true argument also collects inactive balloon renderers, so RibbonVisible toggles
        // them too.
        ribbonParts.AddRange(ribbonHolder.GetComponentsInChildren<SpriteRenderer>(true));

        var bal2 = UnityEngine.Object.Instantiate(BalloonsPrfab);
        ribbonHolder = MakePart(bal2, -0.45f, Size.z * 0.5f);
        Billboard.ApplyBillboardRotation(ribbonHolder, Camera.main, false, false, true);
        ribbonHolder.Translate(-UnityEngine.Camera.main.transform.forward * ribbonRange * 1.2f, Space.World);
        ribbonHolder.localScale = new Vector3(1, 1, 1);
        ribbonParts.AddRange(ribbonHolder.GetComponentsInChildren<SpriteRenderer>(true));

        RibbonParts = ribbonParts.ToArray();

        Shine.transform.SetParent(Trans, false);

        // The wrapper flattens depth to 0.35. Once Trans points to the wrapper, any later MakePart
        // parents to it rather than to the holder.
        var billboard = new GameObject("BBoard");
        billboard.AddComponent<Billboard>();
        billboard.transform.SetParent(transform, false);
        billboard.transform.localPosition = Vector3.zero;
        Trans.SetParent(billboard.transform, true);
        billboard.transform.localScale = new Vector3(1, 1, 0.35f);
        Trans3D = Trans;
        Trans = billboard.transform;
        Shine.transform.position = Trans.position;

        // Ribbons are shown in the editor and hidden when play starts, until RibbonVisible is set
        // to true.
        RibbonVisible = !Application.isPlaying;
    }

    /// <summary>
    /// Creates a sprite object that uses the shared sprite material and registers it like any other
    /// part.
    /// </summary>
    private Transform MakePart(Sprite _sprite, float _x, float _y) {
        GameObject part = new GameObject("part");
        SpriteRenderer renderer = part.AddComponent<SpriteRenderer>();
        renderer.sprite = _sprite;
        renderer.material = Materials.Get(MaterialType.Sprite);
        return MakePart(part, _x, _y);
    }

    /// <summary>
    /// _y is the z coordinate in holder space; every part is added to Parts so animateOpen can
    /// scatter it.
    /// </summary>
    private Transform MakePart(GameObject _object, float _x, float _y) {
        Transform partTrans = _object.transform;
        partTrans.SetParent(Trans, false);
        partTrans.localPosition = new Vector3(_x, 0, _y);
        Parts.Add(partTrans);
        return partTrans;
    }

    /// <summary>
    /// Lifts the panel by the tent height, centres it along z, turns it 90 degrees and gives it a
    /// height of size.y; Choose with one value returns that value.
    /// </summary>
    private Transform MakeSideLeft(float _x, float _y, Sprite _image, float _scale = 1) {
        Transform trans = MakePart(_image, _x, _y);
        trans.Translate(0, size.y, 0.5f * _scale);
        trans.Rotate(0, Choose(90f), 0);
        _scale *= sideScale;
        trans.localScale = new Vector3(_scale, size.y, _scale);
        return trans;
    }

    private Transform MakeSideRight(float _x, float _y, Sprite _image, float _scale = 1) {
        Transform trans = MakePart(_image, _x, _y);
        trans.Translate(0.5f * _scale, size.y, 0);
        trans.Rotate(0, Choose(180f), 0);
        _scale *= sideScale;
        trans.localScale = new Vector3(_scale, size.y, _scale);
        return trans;
    }

    /// <summary>
    /// A flat sprite lying across the whole footprint at roof height.
    /// </summary>
    private Transform MakeTop(Sprite _image) {
        Transform trans = MakePart(_image, size.x * 0.5f, Size.z * 0.5f);
        trans.Translate(0, size.y, 0);
        trans.Rotate(90, 0, 0);
        trans.localScale = new Vector3(Size.x, Size.z, 1);

        return trans;
    }

    private void MakeBottom() {
        Transform trans = MakePart(TentShadow, 0, 0);
        trans.Translate(0, 0.05f, 0);
        trans.Rotate(90, 0, 0);
        trans.localScale = Size;
    }

    /// <summary>
    /// The dark box sits at 0.52 of the size and is shrunk to 95% minus a small margin, so it stays
    /// inside the panels.
    /// </summary>
    private Transform MakeInsides() {
        var go = Instantiate(ShadowBox);
        var trans = go.transform;

        trans.SetParent(Trans, false);
        trans.localPosition = size * 0.52f;
        trans.localScale = size * 0.95f - new Vector3(0.1f, 0.25f, 0.1f);

        return trans;
    }

    /// <summary>
    /// Picks an element uniformly; an empty array makes the index out of range and throws.
    /// </summary>
    private T Choose<T>(params T[] _values) {
        var num = UnityEngine.Random.Range(0, _values.Length);
        return _values[num];
    }

    /// <summary>
    /// Parts that implement this play their own destruction when the tent opens, instead of being
    /// flung as particles.
    /// </summary>
    public interface ITentPart {
        void PlayDestroy(TentGenerator _owner);
    }
}
