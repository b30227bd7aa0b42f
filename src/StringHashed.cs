/*
 * Keeps a string together with its Animator hash, so the hash is computed once when the value is
 * set and both survive serialization.
 */
using System;
using Candlelight;

[Serializable] public class StringHashed {
    [UnityEngine.SerializeField, PropertyBackingField("Value")]
    private string value;
    [UnityEngine.SerializeField]
    private int hash;

    public StringHashed() {}
    public StringHashed(string _value) { Value = _value; }

    public string Value {
        get { return value; }
        set { this.value = value; hash = UnityEngine.Animator.StringToHash(value); }
    }
    public int Hash { get { return hash; } }

    /// <summary>
    /// These conversions let an instance stand in for a string or for its hash int; converting a
    /// null instance throws.
    /// </summary>
    public static implicit operator string(StringHashed _value) { return _value.Value; }
    public static implicit operator int(StringHashed _value) { return _value.Hash; }
    public static implicit operator StringHashed(string _value) { return new StringHashed(_value); }
}
