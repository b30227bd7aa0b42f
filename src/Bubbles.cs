/*
 * Creates bubble widgets above scene objects and keeps a stack of bubble groups for each object.
 * The static factory methods instantiate prefabs held by one scene instance, configure them, and
 * pass them to ShowCustom. On first use ShowCustom creates a "bubble node" child under the target
 * root. It then disables the group currently on top, inserts a new group as the first child, and
 * fans the bubbles along an arc. Hide, HideGroup and HideAll remove groups and re-enable the group
 * that was covered, so normally only the first child of the node is active. The file also holds a
 * coin bubble with a lazily created shine, a confirm bubble with two callbacks, and a house hint
 * that refreshes while the camera is dragged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
/// <summary>
/// Класс-фабрика, исполняющий роль контроллера для воздушных пузырей.
/// </summary>
public class Bubbles : MonoBehaviour {
    /// <summary>
    /// Default arc radius for the ShowCustom overloads that take no radius. A larger radius gives a
    /// flatter arc.
    /// </summary>
    private const float bubbleRadius = 3f;
    /// <summary>
    /// Angular step between neighbouring bubbles. It is in radians because ShowCustom passes it to
    /// Mathf.Sin and Mathf.Cos.
    /// </summary>
    private const float bubbleSpacing = 0.34906587f;
    private static Bubbles instance;

    [Header("Prefabs")]
    [Tooltip("Префаб типа IconBubble, содержащий иконку внутри кнопки")]
    public Transform BubbleIconPrefab;

    [Tooltip("Префаб типа ProgressBubble, содержащий прогрессбар")]
    public Transform BubbleProgressPrefab;

    [Tooltip("Префаб типа IconBubble, содержащий иконку в качестве кнопки")]
    public Transform BubbleCustomButtonPrefab;

    [Tooltip("Префаб типа IconBubble, содержащий иконку на кнопке")]
    public Transform BubbleButtonIconPrefab;

    [Tooltip("Префаб типа CoinsBubble, содержащий анимацию вращающейся монетки")]
    public Transform CoinBubblePrefab;

    [Tooltip("Префаб типа CoinsBubble, содержащий анимацию вращающейся коробки")]
    public Transform GoodsBubblePrefab;
    [Tooltip("Префаб типа CoinsBubble, содержащий анимацию Zzz")]
    public Transform ZzzBubblePrefab;

    [Tooltip("Префаб со смайлом моба")]
    public Transform BubbleSmile;

    [Tooltip("Префаб со свечением")]
    public Transform BubbleShinePrefab;

    [Tooltip("Префаб с текстом")]
    public Transform BubbleText;

    [Tooltip("Префаб с дропом производства")]
    public Transform BubbleDropPrefab;

    [Tooltip("Префаб часов")]
    public Transform BubbleClock;

    /// <summary>
    /// Indexed by the integer value of the Icons enum in GetSprite. Its order must therefore match
    /// the enum, and it needs an entry for every value that is used. It starts empty.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// Массив всех иконок.
    /// </summary>
    public Sprite[] Icons = new Sprite[0];

    public Bubbles() {
        // Each construction overwrites the static field. Every static member reads prefabs, icons
        // and the coroutine host from it, so the last Bubbles constructed is the one all calls
        // use.
        Bubbles.instance = this;
    }

    /// <summary>
    /// Returns the clock prefab's Bubble component with no further setup.
    /// </summary>
    public static Bubble BClock() {
        return Bubbles.MakeBubble<Bubble>(Bubbles.instance.BubbleClock);
    }

    /// <summary>
    /// The bonus value goes straight to TextBubble.Set, which does any formatting.
    /// </summary>
    public static TextBubble BText(float bonus) {
        TextBubble tb = Bubbles.MakeBubble<TextBubble>(Bubbles.instance.BubbleText);
        tb.Set(bonus);
        return tb;
    }

    /// <summary>
    /// Создать уникальный CoinBubble.
    /// </summary>
    public static CoinsBubble BCoin() {
        CoinsBubble cb = Bubbles.MakeBubble<CoinsBubble>(Bubbles.instance.CoinBubblePrefab);
        return cb;
    }

    public static CoinsBubble BGood() {
        CoinsBubble cb = Bubbles.MakeBubble<CoinsBubble>(Bubbles.instance.GoodsBubblePrefab);
        return cb;
    }

    public static BubbleButton BZzz() {
        BubbleButton bb = Bubbles.MakeBubble<BubbleButton>(Bubbles.instance.ZzzBubblePrefab);
        return bb;
    }

    /// <summary>
    /// Создать уникальный IconBubble с передаваемой иконкой и коллбэком.
    /// </summary>
    public static IconBubble BIcon(Sprite _icon = null, Action _onClick = null) {
        // Set receives the sprite and callback exactly as given, including nulls from the
        // defaults.
        IconBubble ib = Bubbles.MakeBubble<IconBubble>(Bubbles.instance.BubbleIconPrefab);
        ib.Set(_icon, _onClick);
        return ib;
    }

    /// <summary>
    /// Создать уникальный IconBubble с передаваемой иконкой и коллбэком.
    /// </summary>
    public static IconBubble BIcon(Icons _icon = global::Icons.noone, Action _onClick = null) {
        // Resolves the sprite through GetSprite, so even Icons.noone needs a slot in the Icons
        // array.
        return Bubbles.BIcon(Bubbles.GetSprite(_icon), _onClick);
    }

    /// <summary>
    /// Создать анимацию вытаскивания дропа из производства.
    /// </summary>
    public static IconBubble BDrop(Sprite _icon = null, Action _onClick = null) {
        IconBubble ib = Bubbles.MakeBubble<IconBubble>(Bubbles.instance.BubbleDropPrefab);
        ib.Set(_icon, _onClick);
        // Only prefabs that carry an Animator are animated. Without one, the bubble is returned
        // static.
        Animator anim = ib.GetComponent<Animator>();
        if (anim != null) {
            // Snaps to "start" at once so the bubble does not sit in its default state during the
            // random wait.
            anim.CrossFade("start", 0f);
            // The coroutine runs on the bubble itself, so destroying the bubble before the delay
            // ends also cancels the switch to "on".
            ib.StartCoroutine(Bubbles.StartAnimation(anim, "on"));
        }
        return ib;
    }

    private static IEnumerator StartAnimation(Animator animator, string animationName) {
        // A random delay of 0 to 1 second staggers several drops created in the same frame so they
        // do not all appear at once.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
        animator.CrossFade(animationName, 0f);
    }

    /// <summary>
    /// Создать уникальный ProgressBubble с передаваемой иконкой и начальным прогрессом.
    /// </summary>
    public static ProgressBubble BProgress(Sprite _icon, float _progress = 0f) {
        ProgressBubble pb = Bubbles.MakeBubble<ProgressBubble>(Bubbles.instance.BubbleProgressPrefab);
        pb.Set(_progress, _icon);
        return pb;
    }

    /// <summary>
    /// Создать уникальный ProgressBubble с передаваемой иконкой и начальным прогрессом.
    /// </summary>
    public static ProgressBubble BProgress(Icons _icon = global::Icons.noone, float _progress = 0f) {
        return Bubbles.BProgress(Bubbles.GetSprite(_icon), _progress);
    }

    /// <summary>
    /// Создать уникальный ProgressBubble с передаваемой иконкой, начальным прогрессом и коллбэком для обновления.
    /// </summary>
    public static ProgressBubble BProgress(Sprite _icon, ref Action<float> _onProgressUpdate) {
        ProgressBubble pb = Bubbles.BProgress(_icon, 0f);
        // Delegates are immutable, so Combine builds a new delegate, and the ref parameter is what
        // hands it back to the caller's variable. From then on, invoking the caller's delegate
        // with 0.5f writes 0.5 into this bubble's curPorgress. The closure keeps pb referenced for
        // as long as the caller holds the delegate.
        _onProgressUpdate = (Action<float>)Delegate.Combine(_onProgressUpdate, new Action<float>(delegate(float _f) {
                    pb.curPorgress = _f;
                }));
        return pb;
    }

    /// <summary>
    /// Создать уникальный ProgressBubble с передаваемой иконкой, начальным прогрессом и коллбэком для обновления.
    /// </summary>
    public static ProgressBubble BProgress(Icons _icon, ref Action<float> _onProgressUpdate) {
        return Bubbles.BProgress(Bubbles.GetSprite(_icon), ref _onProgressUpdate);
    }

    /// <summary>
    /// Создать IconBubble, содержащий иконку на кнопке.
    /// </summary>
    public static IconBubble BButton(Sprite _icon, Action _onClick = null) {
        IconBubble ib = Bubbles.MakeBubble<IconBubble>(Bubbles.instance.BubbleButtonIconPrefab);
        ib.Set(_icon, _onClick);
        return ib;
    }

    /// <summary>
    /// Создать IconBubble, содержащий иконку в качестве кнопки.
    /// </summary>
    public static IconBubble BCustom(Sprite _icon, Action _onClick = null) {
        IconBubble ib = Bubbles.MakeBubble<IconBubble>(Bubbles.instance.BubbleCustomButtonPrefab);
        ib.Set(_icon, _onClick);
        return ib;
    }

    /// <summary>
    /// Создать IconBubble, содержащий иконку в качестве кнопки.
    /// </summary>
    public static IconBubble BCustom(Icons _icon, Action _onClick = null) {
        return Bubbles.BCustom(Bubbles.GetSprite(_icon), _onClick);
    }

    public static Bubble BSmile() {
        // Goes through BPrefab, so the smile gets a Bubble component even if its prefab has none.
        return Bubbles.BPrefab(Bubbles.instance.BubbleSmile.gameObject);
    }

    /// <summary>
    /// Создать Bubble с передаваемым префабом.
    /// </summary>
    public static Bubble BPrefab(GameObject _prefab) {
        GameObject gameObject = UnityEngine.Object.Instantiate(_prefab);
        // Returns the prefab's own Bubble if it has one, otherwise adds a bare Bubble so that any
        // prefab can join a group.
        return gameObject.GetComponent<Bubble>() ?? gameObject.AddComponent<Bubble>();
    }

    /// <summary>
    /// Показать подтверждение действия с возможностью отката.
    /// </summary>
    public static BubbleGroup ShowConfirm([NotNull]Transform _root, Action _onConfirm, Action _onCancel, Action _doFlip) {
        // If a group named "Confirm" already exists under this root, it is returned as is.
        // Repeated calls therefore never stack a second confirm group, and the existing group's
        // callbacks are not replaced.
        BubbleGroup group = Bubbles.Get(_root, "Confirm");
        if (group != null) {
            return group;
        }
        // Radius 5 instead of the default 3 gives a flatter arc. The array has two slots:
        // ShowCustom skips the null slot when placing bubbles but still counts it when spreading
        // angles. The flip button therefore lands at -0.175 radians, left of centre.
        group = Bubbles.ShowCustom(_root, "Confirm", 5f, new Bubble[]
                {
                    Bubbles.BButton(global::Icons.flip.GetSprite(), _doFlip),
                    null
                });
        // Moves the finished group 1.15 units up along its own y axis, after layout.
        group.transform.Translate(0, 1.15f, 0, Space.Self);
        return group;
    }

    /// <summary>
    /// Скрыть подтверждения действия.
    /// </summary>
    public static void HideConfirm([NotNull]Transform _root) {
        // A zero delay makes HideGroup destroy the group immediately.
        Bubbles.Hide(_root, "Confirm", 0f);
    }

    /// <summary>
    /// Показать IconBubble с передаваемой иконкой и коллбэком.
    /// </summary>
    public static BubbleGroup ShowIcon([NotNull]Transform _root, Sprite _icon, Action _onConfirm = null) {
        // Every ShowIcon group is named "_icon", and that name is how HideIcon and Get find it
        // again.
        return Bubbles.ShowCustom(_root, "_icon", new Bubble[]
                {
                    Bubbles.BIcon(_icon, _onConfirm)
                });
    }

    /// <summary>
    /// Показать IconBubble с передаваемой иконкой и коллбэком.
    /// </summary>
    public static BubbleGroup ShowIcon([NotNull]Transform _root, Icons _icon, Action _onConfirm = null) {
        return Bubbles.ShowCustom(_root, "_icon", new Bubble[]
                {
                    Bubbles.BIcon(_icon, _onConfirm)
                });
    }

    /// <summary>
    /// Показать IconBubble с передаваемой иконкой, задержкой перед самоуничтожением и коллбэком.
    /// </summary>
    public static BubbleGroup ShowIcon([NotNull]Transform _root, Sprite _icon, float _destroyIn = 2f, Action _onConfirm = null) {
        BubbleGroup result = Bubbles.ShowIcon(_root, _icon, _onConfirm);
        // The group is returned already scheduled to hide after _destroyIn seconds, 2 by default.
        result.Hide(_destroyIn);
        return result;
    }

    /// <summary>
    /// Показать IconBubble с передаваемой иконкой, задержкой перед самоуничтожением и коллбэком.
    /// </summary>
    public static BubbleGroup ShowIcon([NotNull]Transform _root, Icons _icon, float _destroyIn = 2f, Action _onConfirm = null) {
        BubbleGroup result = Bubbles.ShowIcon(_root, _icon, _onConfirm);
        result.Hide(_destroyIn);
        return result;
    }

    /// <summary>
    /// Скрыть IconBubble.
    /// </summary>
    public static void HideIcon([NotNull]Transform _root) {
        Bubbles.Hide(_root, "_icon", 0f);
    }

    /// <summary>
    /// Показать свечение на месте таймера.
    /// </summary>
    public static void ShowShine([NotNull]Transform _root) {
        // The shine is placed at the root's origin, pushed 0.1 along local z, with its world
        // rotation reset. No reference to it is kept; it lives on only as a child of _root.
        Transform shine = UnityEngine.Object.Instantiate(Bubbles.GetShine());
        shine.SetParent(_root);
        shine.localPosition = Vector3.zero + Vector3.forward * 0.1f;
        shine.localScale = Vector3.one;
        shine.rotation = Quaternion.identity;

    }

    /// <summary>
    /// Показать кастомный набор икон с передаваемыми именами. 
    /// </summary>
    public static BubbleGroup ShowCustom(Transform _root, string _name, float _radius, params Bubble[] _bubbles) {
        // A null root returns null before any group is built.
        if (_root == null) {
            return null;
        }
        BubbleGroup customGroup = Bubbles.ShowCustom(_root, _radius, _bubbles);
        if (customGroup == null) {
            return null;
        }
        // Get, Hide(root, name) and ShowConfirm look groups up by this name.
        customGroup.gameObject.name = _name;
        return customGroup;
    }

    /// <summary>
    /// Показать кастомный набор икон. 
    /// </summary>
    public static BubbleGroup ShowCustom([NotNull]Transform _root, float _radius, params Bubble[] _bubbles) {
        // A null array returns null. An empty array still builds an empty group and hides the
        // current one.
        if (_bubbles == null) {
            return null;
        }
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        if (bubbleNode == null) {
            return null;
        }
        // GetComponentInChildren skips inactive objects, so this finds the active top group. Its
        // coroutines are stopped before it is hidden.
        BubbleGroup oldGroup = bubbleNode.GetComponentInChildren<BubbleGroup>();
        if (oldGroup != null && oldGroup.isActiveAndEnabled) {
            oldGroup.StopAllCoroutines();
        }
        // Deactivates the child at index 0 before the new group is inserted. The older group stays
        // underneath in the hierarchy and can be re-enabled when the new one is hidden.
        Bubbles.DisableGroup(bubbleNode, 0);
        Transform groupRoot = new GameObject("__unnamed").transform;
        Bubbles.BubbleSetParent(groupRoot, bubbleNode);
        // As first sibling, the new group is index 0, which DisableGroup, Hide(Transform) and
        // HideGroup treat as the top of the stack.
        groupRoot.SetAsFirstSibling();
        BubbleGroup result = groupRoot.gameObject.AddComponent<BubbleGroup>();
        // The starting angle centres the fan. For 3 bubbles it is -(2) * 0.5 * 0.349 = -0.349
        // radians, so the bubbles sit at -0.349, 0 and 0.349.
        float angle = (float)(-(float)(_bubbles.Length - 1)) * 0.5f * Bubbles.bubbleSpacing;
        for (int i = 0; i < _bubbles.Length; i++) {
            if (_bubbles[i] != null) {
                Transform transform = _bubbles[i].transform;
                Bubbles.BubbleSetParent(transform, groupRoot);
                // Each bubble sits on a circle of radius _radius whose top touches the group
                // origin; the middle bubble (angle 0) lands at (0, 0), and side bubbles drop by (1
                // - cos) * _radius, e.g. about 0.18 at 3f.
                transform.localPosition = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle) - 1f) * _radius;
                _bubbles[i].Owner = result;
                // 57.29578 converts the radian angle to degrees for SetRotation, so each bubble
                // tilts to match its place on the arc.
                _bubbles[i].SetRotation(57.29578f * angle);
            }
            // The angle advances even for null slots, so a null leaves a gap in the fan.
            angle += Bubbles.bubbleSpacing;
        }
        // The array is stored with any null slots still in it.
        result.bubbles = _bubbles;
        return result;
    }

    /// <summary>
    /// Показать кастомный набор икон с передаваемыми именами. 
    /// </summary>
    public static BubbleGroup ShowCustom([NotNull]Transform _root, string _name, params Bubble[] _bubbles) {
        return Bubbles.ShowCustom(_root, _name, bubbleRadius, _bubbles);
    }

    /// <summary>
    /// Показать кастомный набор икон.
    /// </summary>
    public static BubbleGroup ShowCustom([NotNull]Transform _root, params Bubble[] _bubbles) {
        return Bubbles.ShowCustom(_root, bubbleRadius, _bubbles);
    }

    /// <summary>
    /// Скрыть верхнюю группу иконок.
    /// </summary>
    public static void Hide([NotNull]Transform _root) {
        // DestroyImmediate removes child 0 at once, so the former index 1 becomes index 0 and
        // EnableGroup re-activates it. With no children, nothing happens.
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        if (bubbleNode.childCount > 0) {
            UnityEngine.Object.DestroyImmediate(bubbleNode.GetChild(0).gameObject);
            Bubbles.EnableGroup(bubbleNode, 0);
        }
    }

    public static void Hide(BubbleGroup _group, float _time = 0f) {
        if (_group != null) {
            Bubbles.HideGroup(_group.transform, _time);
        }
    }

    public static void Hide([NotNull]Transform _root, string _name, float _time = 0f) {
        // Transform.Find matches direct children of the node by exact name only.
        BubbleGroup group = Bubbles.Get(_root, _name);
        if (group != null) {
            Bubbles.Hide(group, _time);
        }
    }

    public static BubbleNode GetBubbleNodeMono([NotNull]Transform _root) {
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        // Returns null when the root resolves to no node, or when the node has no BubbleNode
        // component.
        return !(bubbleNode != null) ? null : bubbleNode.GetComponent<BubbleNode>();
    }

    public static void StopNodeRoutines([NotNull]Transform _root) {
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        if (bubbleNode != null) {
            BubbleNode component = bubbleNode.GetComponent<BubbleNode>();
            component.StopAllCoroutines();
        }
    }

    /// <summary>
    /// Скрыть все иконки.
    /// </summary>
    public static void HideAll([NotNull]Transform _root, bool _useDelay = false) {
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        if (bubbleNode != null) {
            BubbleNode comp = bubbleNode.GetComponent<BubbleNode>();
            // The delayed path needs an active BubbleNode to host the coroutine. When no delay is
            // requested, or the node is inactive, children are destroyed immediately instead.
            if (_useDelay && comp.isActiveAndEnabled) {
                // Stops earlier node coroutines first, such as a previous delayed hide, before
                // starting a new one.
                comp.StopAllCoroutines();
                comp.StartCoroutine(Bubbles.HideBubble(bubbleNode));
            } else
                while (bubbleNode.childCount > 0) {
                    // DestroyImmediate lowers childCount within the same loop pass, which is why
                    // taking child 0 each time eventually empties the node.
                    UnityEngine.Object.DestroyImmediate(bubbleNode.GetChild(0).gameObject);
                }
        }
    }

    private static IEnumerator HideBubble(Transform node) {
        // Only active animators are found, so groups hidden underneath get no "off" transition.
        // The wait is one second when any animator exists and one frame otherwise.
        Animator[] animators = node.GetComponentsInChildren<Animator>();
        if (animators != null && animators.Length > 0) {
            foreach (Animator anim in animators) {
                anim.CrossFade("off", 0f);
            }
            yield return new WaitForSeconds(1f);
        } else yield return null;
        // After the wait, every child still under the node is destroyed, including any group added
        // during the wait.
        while (node.childCount > 0) {
            UnityEngine.Object.DestroyImmediate(node.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Получить кастомную группу.
    /// </summary>
    public static BubbleGroup Get([NotNull]Transform _root, string _name) {
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        if (bubbleNode == null) {
            return null;
        }
        Transform transform = bubbleNode.Find(_name);
        if (transform == null) {
            return null;
        }
        return transform.GetComponent<BubbleGroup>();
    }

    /// <summary>
    /// Получить кнопки Bubble.
    /// </summary>
    [NotNull]
    public static List<T> GetBubbles<T>([NotNull]Transform _root, bool _onlyVisible = true) where T : Bubble {
        Transform bubbleNode = Bubbles.GetBubbleNode(_root);
        // With _onlyVisible false, bubbles from every group, active or hidden, are collected in
        // child order, newest first. Children without a BubbleGroup are skipped.
        if (!_onlyVisible) {
            List<T> allBubbles = new List<T>();
            foreach (Transform child in bubbleNode.transform) {
                BubbleGroup group = child.GetComponent<BubbleGroup>();
                if (group == null) {
                    continue;
                }
                allBubbles.AddRange(group.GetBubbles<T>());
            }
            return allBubbles;
        }
        // With _onlyVisible true, only the first active group, normally the top one, contributes.
        // If none is active, an empty list is returned.
        BubbleGroup bGroup = bubbleNode.GetComponentInChildren<BubbleGroup>();
        if (bGroup != null) {
            return bGroup.GetBubbles<T>();
        }
        return new List<T>();
    }

    /// <summary>
    /// Получить кнопку подтверждения.
    /// </summary>
    public static Button GetConfirmBubble([NotNull]Transform _root) {
        List<IconBubble> bub = Bubbles.GetBubbles<IconBubble>(_root, true);
        // Both button lookups require the visible group to hold exactly two IconBubbles: the first
        // is treated as cancel and the second as confirm. Any other count returns null.
        if (bub.Count == 2) {
            return bub[1].GetComponent<Button>();
        }
        return null;
    }

    /// <summary>
    /// Получить кнопку отмены.
    /// </summary>
    public static Button GetCancelBubble([NotNull]Transform _root) {
        List<IconBubble> bub = Bubbles.GetBubbles<IconBubble>(_root, true);
        if (bub.Count == 2) {
            return bub[0].GetComponent<Button>();
        }
        return null;
    }

    /// <summary>
    /// Скрыть группу.
    /// </summary>
    private static void HideGroup(Transform _groupTransform, float _time = 0f) {
        // A null transform, or a group with no children, returns without hiding anything.
        if (_groupTransform == null || _groupTransform.childCount == 0) {
            return;
        }
        // The index is read before destroying, because the older group sits at index + 1 only
        // while this one still exists.
        int groupIndex = Bubbles.GetGroupIndex(_groupTransform);
        if (_time <= 0f) {
            // For example, a group at index 0 enables index 1, the group it was covering. An index
            // of -1 enables index 0.
            Bubbles.EnableGroup(_groupTransform.parent, groupIndex + 1);
            UnityEngine.Object.DestroyImmediate(_groupTransform.gameObject);
        } else {
            // Delayed hides run on the shared Bubbles instance, so ShowCustom stopping a group's
            // coroutines does not cancel them. They stop if that instance's object is deactivated
            // or destroyed.
            Bubbles.instance.StartCoroutine(Bubbles.DestroyGroupIn(_groupTransform, _time));
        }
    }

    private static IEnumerator DestroyGroupIn(Transform _groupTransform, float _time) {
        yield return new WaitForSeconds(_time);
        // After the wait, HideGroup is re-entered with zero time. If the group was destroyed in
        // the meantime, Unity's null comparison makes that call return early.
        Bubbles.HideGroup(_groupTransform, 0f);
    }

    /// <summary>
    /// Получить индекс группы иконок в иерархии.
    /// </summary>
    private static int GetGroupIndex(Transform _group) {
        // Scans the parent's children from last to first and returns -1 if the group is not among
        // them.
        for (int i = _group.parent.childCount - 1; i >= 0; i--) {
            if (_group.parent.GetChild(i) == _group) {
                return i;
            }
        }
        return -1;
    }

    public static Transform GetBubbleNode(Transform _root, Vector3 _position) {
        // A null root, or a root already named "bubble node", is returned unchanged. This lets
        // callers such as HouseHintBubble.OnDragEnd pass the node itself.
        if (!(_root == null) && !(_root.name == "bubble node")) {
            Transform transform = _root.Find("bubble node");
            if (transform == null) {
                transform = new GameObject("bubble node").transform;
                transform.gameObject.AddComponent<BubbleNode>();
                Billboard.ApplyBillboardRotation(transform, Camera.main, false, false, true);
                // With a usable world scale, the node is placed at the offset in world space and
                // SetParent keeps that world pose, so the offset is in world units whatever the
                // root's scale. With a near-zero scale, local position and scale are set directly
                // and parenting keeps those local values.
                if (_root.lossyScale.sqrMagnitude > 0.001f) {
                    transform.position = _root.position + _position;
                    transform.SetParent(_root, true);
                }
                else {
                    transform.localPosition = _position;
                    transform.localScale = Vector3.one;
                    transform.SetParent(_root, false);
                }
                transform.gameObject.AddComponent<Billboard>();
            }
            return transform;
        }
        return _root;
    }

    public static Transform GetBubbleNode(Transform _root) {
        // The default node sits 2.65 units above the root.
        return Bubbles.GetBubbleNode(_root, new Vector3(0f, 2.65f, 0f));
    }

    private static void DisableGroup(Transform _nodeRoot, int _index = 0) {
        // Indices past the last child do nothing, in both DisableGroup and EnableGroup.
        if (_nodeRoot.childCount > _index) {
            _nodeRoot.GetChild(_index).gameObject.SetActive(false);
        }
    }

    private static void EnableGroup(Transform _nodeRoot, int _index = 0) {
        if (_nodeRoot.childCount > _index) {
            _nodeRoot.GetChild(_index).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Сделать иконку дочерней элементом и сбросить трансформ.
    /// </summary>
    private static void BubbleSetParent(Transform _bubbleTransform, Transform _targetNode) {
        // Resetting the local transform after SetParent discards the instance's earlier pose, so
        // layout starts from the parent's origin.
        _bubbleTransform.SetParent(_targetNode);
        _bubbleTransform.localPosition = Vector3.zero;
        _bubbleTransform.localRotation = Quaternion.identity;
        _bubbleTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Создать иконку данного типа.
    /// </summary>
    private static T MakeBubble<T>(Transform _prefab) where T : Bubble {
        Transform transform = UnityEngine.Object.Instantiate(_prefab);
        // Returns null when the prefab lacks T. The Set-based callers call Set on the result
        // straight away, so each of their prefabs must carry its component type.
        return transform.GetComponent<T>();
    }

    /// <summary>
    /// Получить иконку, как Sprite.
    /// </summary>
    public static Sprite GetSprite(Icons _icon) {
        // The enum value is cast to an int and used directly as the array index.
        return Bubbles.instance.Icons[(int)_icon];
    }

    public static Transform GetShine() {
        return Bubbles.instance.BubbleShinePrefab;
    }
}

/// <summary>
/// Класс для анимированных иконок монеток. 
/// </summary>
public class CoinsBubble : BubbleButton {
    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Created by the first ShowShine call and reused afterwards. Nothing in this class deactivates
    /// it.
    /// </summary>
    private Transform _shine;

    public void ShowShine() {
        if (_shine == null) {
            // The first call instantiates the shine under this bubble at its origin with world
            // rotation reset. Later calls only reactivate that same copy.
            _shine = UnityEngine.Object.Instantiate(Bubbles.GetShine());
            _shine.SetParent(transform);
            _shine.localPosition = Vector3.zero;
            _shine.localScale = Vector3.one;
            _shine.rotation = Quaternion.identity;
        } else _shine.gameObject.SetActive(true);
    }
}

public class ConfirmBubble : Bubble {
    [SerializeField]
    private BubbleButton confirmButton;
    [SerializeField]
    private BubbleButton cancelButton;

    private Action onConfirm;
    private Action onCancel;

    public void Set(Action onConfirm, Action onCancel) {
        // The stored callbacks are run by Confirm and Cancel through Execute.
        this.onConfirm = onConfirm;
        this.onCancel = onCancel;
    }

    public void Confirm() {
        onConfirm.Execute();
    }

    public void Cancel() {
        onCancel.Execute();
    }
}

/// <summary>
/// Подсказка о настойках производства для GUIHint при клике на дом.
/// </summary>
public class HouseHintBubble : Bubble {
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text textProfit;
    [SerializeField]
    private Text textBonus;

    private EntityView entityView;

    public void Set(EntityView entityView) {
        // unsubscribe from last house view
        GameCamera.instance.onDragEnd -= OnDragEnd;
        GameCamera.instance.onDragCellProgress -= instance_onDragCellProgress;

        this.entityView = entityView;
        var houseJQC = entityView.Entity.GetData<Mimenia.SDK.Entities.ComponentJobQueueData>();
        // For entities without job queue data, Set returns here: the hint is left as it was and is
        // no longer subscribed.
        if (houseJQC == null) {
            return;
        }
        var house = houseJQC.Entity as Mimenia.SDK.Entities.EntityProducer;
        // Entities that are not producers, or producers with no recipes, hide the hint object.
        if (house == null || houseJQC.Settings.RecipeList.Count < 1) {
            gameObject.SetActive(false);
            return;
        }
        GameCamera.instance.onDragEnd += OnDragEnd;
        GameCamera.instance.onDragCellProgress += instance_onDragCellProgress;

        var recipe = houseJQC.Settings.RecipeList[0];
        var item = new Mimenia.SDK.Entities.EntityDrop(recipe);

        // An empty coefficient dictionary makes SetHouseInfo fall back to a factor of 1, which
        // shows the base count and "+0%".
        SetHouseInfo(item, new Dictionary<ItemData, float>());
    }

    /// <summary>
    /// Rebuilds the hint from the first recipe on each call and returns true. If the view, data,
    /// producer or recipe is missing, it hides, unsubscribes and returns false.
    /// </summary>
    private bool instance_onDragCellProgress() {
        if (entityView == null) {
            Hide();
            return false;
        }
        var houseJQC = entityView.Entity.GetData<Mimenia.SDK.Entities.ComponentJobQueueData>();
        if (houseJQC == null) {
            Hide();
            return false;
        }
        var house = houseJQC.Entity as Mimenia.SDK.Entities.EntityProducer;
        if (house == null || houseJQC.Settings.RecipeList.Count < 1) {
            Hide();
            return false;
        }
        var recipe = houseJQC.Settings.RecipeList[0];
        var item = new Mimenia.SDK.Entities.EntityDrop(recipe);
        SetHouseInfo(item, new Dictionary<ItemData, float>());
        return true;
    }

    public void SetHouseInfo(Mimenia.SDK.Entities.EntityDrop item, Dictionary<ItemData, float> dropCountKoefs) {
        int count = item.Count;
        icon.sprite = item.AsItem.icon;
        if (dropCountKoefs != null) {
            // The factor falls back to 1 for items not in the dictionary. For example, count 10
            // with factor 1.3 shows 13, and the bonus is BonusText(0.3), which gives "+30%".
            var koef = dropCountKoefs.GetOrDefault(item.AsItem, 1.0f);
            count = Mathf.RoundToInt(count * koef);
            textProfit.text = count.ToString();
            textBonus.text = BonusText(koef - 1);
            icon.sprite = item.AsItem.icon;
        }
        else {
            textProfit.text = count.ToString();
            textBonus.text = BonusText(0);
        }
    }

    private void Hide() {
        GameCamera.instance.onDragEnd -= OnDragEnd;
        GameCamera.instance.onDragCellProgress -= instance_onDragCellProgress;
        gameObject.SetActive(false);
    }

    private void OnDragEnd() {
        GameCamera.instance.onDragEnd -= OnDragEnd;
        GameCamera.instance.onDragCellProgress -= instance_onDragCellProgress;
        // The hint sits in a group under the bubble node. Its grandparent is therefore the node,
        // and its parent's name is the group name that Hide looks up.
        var hud = transform.parent != null ? transform.parent.parent : null;
        if (hud != null) {
            Bubbles.Hide(hud, transform.parent.name, 0f);
        }
    }

    public string BonusText(float bonus) {
        // The bonus is rounded to a whole percent, so 0.3 becomes "+30%".
        return "+" + Mathf.RoundToInt(bonus * 100) + "%";
    }
}
