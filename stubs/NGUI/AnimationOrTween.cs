// Stand-in for NGUI's AnimationOrTween namespace (NGUI UI toolkit): the direction a tween plays in.
namespace AnimationOrTween {
    public enum Direction {
        Reverse = -1,
        Forward = 1,
    }
}
