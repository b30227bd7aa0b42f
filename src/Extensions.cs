using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Small helpers used all over the game: null-safe delegate calls, list and dictionary shortcuts,
/// vector tweaks, coroutine helpers, conversions and localization shortcuts.
/// </summary>
public static class Extensions
{
    #region Delegates

    /// <summary>
    /// How the results of several handlers of a Func event combine.
    /// </summary>
    public enum FuncMode
    {
        /// <summary> True only when every handler returns true. </summary>
        All,
        /// <summary> True when at least one handler returns true. </summary>
        Any,
    }

    // Each Execute does nothing when the delegate is null, so events can be raised without a check.
    public static void Execute(this Action _action)
    {
        if (_action != null) _action();
    }

    public static void Execute<T1>(this Action<T1> _action, T1 _arg1)
    {
        if (_action != null) _action(_arg1);
    }

    public static void Execute<T1, T2>(this Action<T1, T2> _action, T1 _arg1, T2 _arg2)
    {
        if (_action != null) _action(_arg1, _arg2);
    }

    public static void Execute<T1, T2, T3>(this Action<T1, T2, T3> _action, T1 _arg1, T2 _arg2, T3 _arg3)
    {
        if (_action != null) _action(_arg1, _arg2, _arg3);
    }

    public static void Execute<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> _action, T1 _arg1, T2 _arg2, T3 _arg3, T4 _arg4)
    {
        if (_action != null) _action(_arg1, _arg2, _arg3, _arg4);
    }

    /// <summary>
    /// Calls every handler (none is skipped) and combines the results by _mode; with no handlers
    /// the result is _default.
    /// </summary>
    public static bool Execute<T1>(this Func<T1, bool> _func, T1 _arg1, FuncMode _mode, bool _default)
    {
        if (_func == null)
            return _default;
        bool result = _mode == FuncMode.All;
        foreach (Func<T1, bool> handler in _func.GetInvocationList())
        {
            result = Combine(result, handler(_arg1), _mode);
        }
        return result;
    }

    public static bool Execute<T1, T2>(this Func<T1, T2, bool> _func, T1 _arg1, T2 _arg2, FuncMode _mode, bool _default)
    {
        if (_func == null)
            return _default;
        bool result = _mode == FuncMode.All;
        foreach (Func<T1, T2, bool> handler in _func.GetInvocationList())
        {
            result = Combine(result, handler(_arg1, _arg2), _mode);
        }
        return result;
    }

    private static bool Combine(bool _result, bool _value, FuncMode _mode)
    {
        return _mode == FuncMode.All ? _result && _value : _result || _value;
    }

    #endregion

    #region Lists and arrays

    /// <summary>
    /// Adds only when the value is not in the list yet; returns whether it was added.
    /// </summary>
    public static bool AddOnce<T>(this List<T> _list, T _value)
    {
        if (_list.Contains(_value))
            return false;
        _list.Add(_value);
        return true;
    }

    /// <summary>
    /// False for a null list.
    /// </summary>
    public static bool IsInRange<T>(this IList<T> _list, int _index)
    {
        return _list != null && _index >= 0 && _index < _list.Count;
    }

    /// <summary>
    /// The element at _index, or _default when the index is out of range or the list is null.
    /// </summary>
    public static T Get<T>(this IList<T> _list, int _index, T _default = default(T))
    {
        return _list.IsInRange(_index) ? _list[_index] : _default;
    }

    /// <summary>
    /// The element at [_x, _y], or default when either index is out of range.
    /// </summary>
    public static T Get<T>(this T[,] _array, int _x, int _y)
    {
        if (_array == null || _x < 0 || _y < 0 || _x >= _array.GetLength(0) || _y >= _array.GetLength(1))
            return default(T);
        return _array[_x, _y];
    }

    /// <summary>
    /// The element at _index clamped into the list, so a too large index gives the last element
    /// and a negative one the first. An empty list gives default.
    /// </summary>
    public static T GetClamped<T>(this IList<T> _list, int _index)
    {
        if (_list == null || _list.Count == 0)
            return default(T);
        return _list[Mathf.Clamp(_index, 0, _list.Count - 1)];
    }

    public static int IndexOf<T>(this T[] _array, T _value)
    {
        return Array.IndexOf(_array, _value);
    }

    /// <summary>
    /// Zero for a null collection.
    /// </summary>
    public static int CountSafe<T>(this ICollection<T> _collection)
    {
        return _collection == null ? 0 : _collection.Count;
    }

    /// <summary>
    /// The first element, or _default when the list is null or empty.
    /// </summary>
    public static T First<T>(this IList<T> _list, T _default = default(T))
    {
        return _list == null || _list.Count == 0 ? _default : _list[0];
    }

    /// <summary>
    /// The last element, or _default when the list is null or empty.
    /// </summary>
    public static T Last<T>(this IList<T> _list, T _default = default(T))
    {
        return _list == null || _list.Count == 0 ? _default : _list[_list.Count - 1];
    }

    public static bool Contains<T>(this T[] _array, T _value)
    {
        return Array.IndexOf(_array, _value) >= 0;
    }

    /// <summary>
    /// True when any element matches.
    /// </summary>
    public static bool Contains<T>(this IList<T> _list, Func<T, bool> _match)
    {
        foreach (T element in _list)
        {
            if (_match(element))
                return true;
        }
        return false;
    }

    public static List<T> ToList<T>(this ICollection<T> _collection)
    {
        return new List<T>(_collection);
    }

    public static T[] ToArray<T>(this ICollection<T> _collection)
    {
        var result = new T[_collection.Count];
        _collection.CopyTo(result, 0);
        return result;
    }

    /// <summary>
    /// A random element (UnityEngine.Random), or _default when the list is null or empty.
    /// </summary>
    public static T GetRandom<T>(this IList<T> _list, T _default = default(T))
    {
        if (_list == null || _list.Count == 0)
            return _default;
        return _list[Random.Range(0, _list.Count)];
    }

    /// <summary>
    /// Shuffles the list in place and returns it.
    /// </summary>
    public static List<T> Shuffle<T>(this List<T> _list)
    {
        for (int i = _list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = _list[i];
            _list[i] = _list[j];
            _list[j] = temp;
        }
        return _list;
    }

    /// <summary>
    /// Puts _new in place of the first _old; returns whether _old was found.
    /// </summary>
    public static bool Replace<T>(this IList<T> _list, T _old, T _new)
    {
        int index = _list.IndexOf(_old);
        if (index < 0)
            return false;
        _list[index] = _new;
        return true;
    }

    /// <summary>
    /// A point along the polyline of _points, with _time 0 at the first point and 1 at the last;
    /// times outside are clamped.
    /// </summary>
    public static Vector3 Lerp(this Vector3[] _points, float _time)
    {
        if (_points.Length == 1)
            return _points[0];
        float position = Mathf.Clamp01(_time) * (_points.Length - 1);
        int index = Mathf.Min((int) position, _points.Length - 2);
        return Vector3.Lerp(_points[index], _points[index + 1], position - index);
    }

    #endregion

    #region Dictionaries

    /// <summary>
    /// Sets the value under the key whether or not the key exists.
    /// </summary>
    public static void Replace<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _value)
    {
        _dictionary[_key] = _value;
    }

    public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _default = default(TValue))
    {
        TValue value;
        return _key != null && _dictionary.TryGetValue(_key, out value) ? value : _default;
    }

    /// <summary>
    /// The value under the key; a new one is made and stored when the key is missing.
    /// </summary>
    public static TValue GetOrNew<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key) where TValue : new()
    {
        TValue value;
        if (!_dictionary.TryGetValue(_key, out value))
        {
            value = new TValue();
            _dictionary.Add(_key, value);
        }
        return value;
    }

    #endregion

    #region Conversion

    /// <summary>
    /// Converts a value of any kind (as read from JSON or text) to T: numbers between number
    /// types, strings parsed (invariant culture), numbers or names to enums. Null, or a value that
    /// does not convert, gives _default.
    /// </summary>
    public static T Cast<T>(this object _value, T _default = default(T))
    {
        return JSONHelper.Convert(_value, _default);
    }

    /// <summary>
    /// True when _value and _flag share any bit. The two may be of different enum types.
    /// </summary>
    public static bool CheckFlag(this Enum _value, Enum _flag)
    {
        return (Convert.ToInt64(_value, CultureInfo.InvariantCulture) & Convert.ToInt64(_flag, CultureInfo.InvariantCulture)) != 0;
    }

    /// <summary>
    /// The [Description] text of an enum value, else its name.
    /// </summary>
    public static string ToDescriptionString(this Enum _value)
    {
        FieldInfo field = _value.GetType().GetField(_value.ToString());
        var attributes = field == null ? null : (DescriptionAttribute[]) field.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes != null && attributes.Length > 0 ? attributes[0].Description : _value.ToString();
    }

    /// <summary>
    /// The value of a static field (constants included) of the type or its bases; default when
    /// there is none.
    /// </summary>
    public static T GetStaticFieldValue<T>(this Type _type, string _name, BindingFlags _flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
    {
        FieldInfo field = _type.GetField(_name, _flags);
        return field == null ? default(T) : field.GetValue(null).Cast<T>();
    }

    #endregion

    #region Vectors

    public static Vector3 Abs(this Vector3 _vector)
    {
        return new Vector3(Mathf.Abs(_vector.x), Mathf.Abs(_vector.y), Mathf.Abs(_vector.z));
    }

    /// <summary>
    /// -1 or 1 per axis (Mathf.Sign, so zero counts as positive).
    /// </summary>
    public static Vector3 Sign(this Vector3 _vector)
    {
        return new Vector3(Mathf.Sign(_vector.x), Mathf.Sign(_vector.y), Mathf.Sign(_vector.z));
    }

    /// <summary>
    /// X and Z rounded up to whole numbers, Y kept.
    /// </summary>
    public static Vector3 CeilXZ(this Vector3 _vector)
    {
        return new Vector3(Mathf.Ceil(_vector.x), _vector.y, Mathf.Ceil(_vector.z));
    }

    public static Vector3 SetX(this Vector3 _vector, float _x)
    {
        _vector.x = _x;
        return _vector;
    }

    public static Vector3 SetY(this Vector3 _vector, float _y)
    {
        _vector.y = _y;
        return _vector;
    }

    /// <summary>
    /// The ground plane part: (x, z).
    /// </summary>
    public static Vector2 xz(this Vector3 _vector)
    {
        return new Vector2(_vector.x, _vector.z);
    }

    /// <summary>
    /// Each axis of _vector times its own random factor in [_min, _max].
    /// </summary>
    public static Vector3 RandomXYZ(this Vector3 _vector, float _min = -1f, float _max = 1f)
    {
        return new Vector3(_vector.x * Random.Range(_min, _max), _vector.y * Random.Range(_min, _max), _vector.z * Random.Range(_min, _max));
    }

    /// <summary>
    /// Like RandomXYZ on X and Z only; Y is 0.
    /// </summary>
    public static Vector3 RandomXZ(this Vector3 _vector, float _min, float _max)
    {
        return new Vector3(_vector.x * Random.Range(_min, _max), 0f, _vector.z * Random.Range(_min, _max));
    }

    public static Vector2 RandomXY(this Vector2 _vector, float _min, float _max)
    {
        return new Vector2(_vector.x * Random.Range(_min, _max), _vector.y * Random.Range(_min, _max));
    }

    /// <summary>
    /// Inside the bounds on the ground plane (X and Z); the height is not checked.
    /// </summary>
    public static bool IsInside(this Vector3 _position, Bounds _bounds)
    {
        return _position.x >= _bounds.min.x && _position.x <= _bounds.max.x && _position.z >= _bounds.min.z && _position.z <= _bounds.max.z;
    }

    /// <summary>
    /// A random point inside the bounds; with _ground the point lies at the bounds' center height.
    /// </summary>
    public static Vector3 GetRandomPoint(this Bounds _bounds, bool _ground = false)
    {
        Vector3 min = _bounds.min, max = _bounds.max;
        return new Vector3(Random.Range(min.x, max.x), _ground ? _bounds.center.y : Random.Range(min.y, max.y), Random.Range(min.z, max.z));
    }

    /// <summary>
    /// The ray from the camera through the mouse (or finger) position.
    /// </summary>
    public static Ray MouseRay(Camera _camera)
    {
        return _camera.ScreenPointToRay(Input.mousePosition);
    }

    #endregion

    #region Objects and coroutines

    /// <summary>
    /// The first object named _name below _object (depth first), or null.
    /// </summary>
    public static GameObject FindChildGameObject(this GameObject _object, string _name)
    {
        foreach (Transform child in _object.transform)
        {
            if (child.name == _name)
                return child.gameObject;
            GameObject found = child.gameObject.FindChildGameObject(_name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// Runs _action after _delay seconds of game time (WaitForSeconds), or on the next frame when
    /// _delay is zero. Stopping the returned coroutine cancels it.
    /// </summary>
    public static Coroutine CallTimeout(this MonoBehaviour _owner, Action _action, float _delay = 0f)
    {
        return _owner.StartCoroutine(DoCallTimeout(_action, _delay));
    }

    private static IEnumerator DoCallTimeout(Action _action, float _delay)
    {
        if (_delay > 0f)
            yield return new WaitForSeconds(_delay);
        else
            yield return null;
        _action.Execute();
    }

    /// <summary>
    /// Runs _action once Clocks.time has advanced by _seconds, so the wait follows the game clock
    /// rather than the scaled frame time.
    /// </summary>
    public static Coroutine CallTimeoutByClock(this MonoBehaviour _owner, Action _action, float _seconds)
    {
        return _owner.StartCoroutine(DoCallTimeoutByClock(_action, Clocks.time + (long) Mathf.Ceil(_seconds)));
    }

    private static IEnumerator DoCallTimeoutByClock(Action _action, long _endTime)
    {
        while (Clocks.time < _endTime)
            yield return null;
        _action.Execute();
    }

    /// <summary>
    /// Starts the routine only on a living, active behaviour; otherwise nothing starts and the
    /// result is null.
    /// </summary>
    public static Coroutine StartCoroutineSafe(this MonoBehaviour _owner, IEnumerator _routine)
    {
        if (_owner == null || _routine == null || !_owner.gameObject.activeInHierarchy)
            return null;
        return _owner.StartCoroutine(_routine);
    }

    /// <summary>
    /// Starts the routine in place of the one held in _routine (which is stopped) and keeps it
    /// there.
    /// </summary>
    public static Coroutine StartCoroutine(this MonoBehaviour _owner, IEnumerator _routine, ref Coroutine _holder)
    {
        _owner.StopCoroutine(ref _holder);
        _holder = _owner.StartCoroutine(_routine);
        return _holder;
    }

    /// <summary>
    /// Stops the coroutine held in _routine (if any) and clears the reference.
    /// </summary>
    public static void StopCoroutine(this MonoBehaviour _owner, ref Coroutine _routine)
    {
        if (_routine != null && _owner != null)
            _owner.StopCoroutine(_routine);
        _routine = null;
    }

    #endregion

    #region Producers

    /// <summary>
    /// Kinds of things on the map that give an item.
    /// </summary>
    [Flags]
    public enum ProducerType
    {
        Entity = 1,
        Clicker = 2,
        NPC = 4,
        Achievement = 8,
        Port = 16,
        Everything = Entity | Clicker | NPC | Achievement | Port,
    }

    /// <summary>
    /// A thing on the map that gives an item.
    /// </summary>
    public class Producer
    {
        public GameObject Object;
    }

    public static List<Producer> GetProducers(this Item _item, ProducerType _types)
    {
        return _item.Data.GetProducers(_types);
    }

    /// <summary>
    /// The current player's things on the map that give the item. Buildings (Entity) that make it
    /// by a recipe are found; the other kinds give nothing found here.
    /// </summary>
    public static List<Producer> GetProducers(this ItemData _item, ProducerType _types)
    {
        var result = new List<Producer>();
        if (_item == null || (_types & ProducerType.Entity) == 0 || Mimenia.SDK.Player.Current == null)
            return result;
        List<EntityData> producers = EntityDatabase.instance.GetProducers(_item.id);
        if (producers == null)
            return result;
        foreach (EntityData producer in producers)
        {
            foreach (Mimenia.SDK.Entities.EntityBase entity in Mimenia.SDK.Player.Current.Entities.GetEntities(producer))
            {
                if (entity.ViewGameObject != null)
                    result.Add(new Producer { Object = entity.ViewGameObject });
            }
        }
        return result;
    }

    /// <summary>
    /// The kinds of building that make the item (empty when none does).
    /// </summary>
    public static List<EntityData> GetProducerTypes(this Item _item)
    {
        return EntityDatabase.instance.GetProducers(_item.id) ?? new List<EntityData>();
    }

    /// <summary>
    /// Shows the player where to get the item: the camera goes to the nearest producer on the map,
    /// or, with none, the shop opens at a building that makes it.
    /// </summary>
    public static void ShowProducerDefault(this ItemData _item, ProducerType _types)
    {
        List<Producer> producers = _item.GetProducers(_types);
        if (producers.Count > 0)
        {
            var objects = new List<GameObject>(producers.Count);
            foreach (Producer producer in producers)
            {
                objects.Add(producer.Object);
            }
            GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(objects).transform);
            return;
        }
        List<EntityData> types = EntityDatabase.instance.GetProducers(_item.id);
        if (types != null && types.Count > 0)
            ShopWindow.Show(types[0]);
    }

    #endregion

    #region Localization and time

    public static string Localize(this string _tag)
    {
        return Language.Get(_tag);
    }

    /// <summary>
    /// The localized text with its first letter upper case.
    /// </summary>
    public static string CapitalLocalize(this string _tag)
    {
        string text = Language.Get(_tag);
        return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
    }

    /// <summary>
    /// The localized text of the tag.
    /// </summary>
    public static string Get(this string _tag)
    {
        return Language.Get(_tag);
    }

    public static string SecToTime(this float _seconds)
    {
        return Clocks.SecToTime((long) _seconds);
    }

    public static string SecToTime(this long _seconds)
    {
        return Clocks.SecToTime(_seconds);
    }

    /// <summary>
    /// The Clocks.time at which _date comes, taking the distance from now on the device clock.
    /// </summary>
    public static long ToTime(this DateTime _date)
    {
        return Clocks.time + (long) Math.Round((_date - DateTime.Now).TotalSeconds);
    }

    #endregion
}
