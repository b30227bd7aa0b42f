// Stand-in for NGUI's EventDelegate (NGUI UI toolkit): a callback that a tween's onFinished list holds.
public class EventDelegate {
    public delegate void Callback();

    readonly Callback callback;

    public EventDelegate(Callback call) {
        callback = call;
    }

    internal void Execute() {
        if (callback != null)
            callback();
    }
}
