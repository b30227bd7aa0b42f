/// <summary>
/// Reacts to a tap on the map (GameCamera).
/// </summary>
public interface IClickable {
    void OnTap();
}
