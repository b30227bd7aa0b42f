/// <summary>
/// Reacts to a press held on the map until the long press completes (GameCamera).
/// </summary>
public interface IClickChargeable {
    void OnLongPress();
}
