/*
 * Per-player data component that converts itself to and from a JsonObject and finds its short and
 * full display names by reading static fields of its own runtime type through reflection. Saving
 * is allowed only while the attached Player is the active one. Subclasses override the empty
 * activation, deactivation and pre-deserialize hooks as they need.
 */
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK
{
    public abstract class PlayerStored : MonoBehaviour, ISerializable<JsonObject>
    {
        [System.NonSerialized, HideInInspector]
        public Player Player;

        [CanBeNull]
        public abstract JsonObject Serialize();
        public abstract void Deserialize([CanBeNull] JsonObject _data);

        public const string NameShort = "NameShort";
        public const string NameFull = "NameFull";

        public virtual string GetNameShort()
        {
            // The flags include non-public statics and inherited ones. A subclass that declares
            // its own NameShort field is read instead of the base constant, whose value is just
            // the string "NameShort".
            return GetType().GetStaticFieldValue<string>(NameShort, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }

        public virtual string GetNameFull()
        {
            return GetType().GetStaticFieldValue<string>(NameFull, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }


        public virtual bool CanSave()
        {
            return ReferenceEquals(Player.Active, Player);
        }

        public virtual void OnActivated() {}
        public virtual void OnDeactivated() {}
        public virtual void BeforeDeserialize() {}

    }
}
