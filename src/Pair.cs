/*
 * Serializable two-value holders that share the empty base _Pair: a generic Pair<T> and fixed
 * float and int variants.
 */
using UnityEngine;

/// <summary>
/// Empty common base, so any pair can be referenced as _Pair.
/// </summary>
public class _Pair {}
[System.Serializable]
public class Pair<T> : _Pair
{
    public T Left;
    public T Right;

    public Pair(T _left, T _right)
    {
        Left = _left;
        Right = _right;
    }
}
[System.Serializable]
public class FloatPair: _Pair
{
    public float Left;
    public float Right;

    public FloatPair(float _left, float _right)
    {
        Left = _left;
        Right = _right;
    }
}
[System.Serializable]
public class IntPair : _Pair
{
    public int Left;
    public int Right;

    public IntPair(int _left, int _right)
    {
        Left = _left;
        Right = _right;
    }
}
