/// <summary>
/// Concrete entity type that adds nothing to its base class.
/// </summary>
public class EntityDefault : Mimenia.SDK.Entities.EntityBase {
}
