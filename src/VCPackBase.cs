using Mimenia.SDK;

[System.Serializable]
public class VCPackBase
{
	/// <summary>
	/// Version this pack brings saved data up to.
	/// </summary>
	public GameVersion UpdateTo = GameVersion.Current; //To this version of game pack should update
}
