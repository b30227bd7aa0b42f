// Stand-in for UnityEngine.Collision2D (Unity engine): the argument of 2D collision messages, which the stand-in
// never sends.
namespace UnityEngine
{
    public class Collision2D
    {
    }
}
