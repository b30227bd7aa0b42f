using Mimenia.SDK;

/// <summary>
/// The player's clicker component ("cl"). Clickers keep no state between sessions, so nothing is
/// written and a load only resets.
/// </summary>
public class ClickerSavedata : PlayerStored
{
    public const string NameShort = "cl";
    public const string NameFull = "Clickers";

    public override JsonObject Serialize()
    {
        return null;
    }

    public override void Deserialize(JsonObject _data)
    {
    }
}
