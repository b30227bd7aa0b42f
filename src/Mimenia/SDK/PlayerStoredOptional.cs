/*
 * Abstract subclass of PlayerStored that adds no members of its own.
 */
using JetBrains.Annotations;

namespace Mimenia.SDK
{
    public abstract class PlayerStoredOptional : PlayerStored
    {}
}
