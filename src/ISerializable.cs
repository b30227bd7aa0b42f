/// <summary>
/// Data that turns into T (usually a JsonObject) and back. Deserialize must accept what Serialize
/// wrote, and implementations may also accept null as "nothing saved".
/// </summary>
public interface ISerializable<T>
{
    T Serialize();
    void Deserialize(T _data);
}
