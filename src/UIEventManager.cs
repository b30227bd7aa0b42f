/*
 * Static hub of delegates for UI drag and order events, plus a UI-hidden state counted by blocker
 * objects. The UI is hidden while any blocker is registered. SetUIHidden and the player-loaded
 * handler raise OnUIVisibilityChanged, with the visible flag, only when that state flips. ClearAll
 * prunes the mob drag-start delegate of handlers whose Unity targets were destroyed.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class UIEventManager  {
    public delegate void MobMenuDragOverAct(byte mobId);
    public delegate void MobMenuDragEndAct();
    public delegate void ReciepeDragOverAct(int itemId);
    public delegate void ReciepeDragEndAct();
    public delegate void DeckOrdersHandler(int orderIndex);
    public delegate void UnitOrdersHandler(int unitIndex);

    public static MobMenuDragOverAct onMobMenuDragStart;
    public static MobMenuDragEndAct onMobMenuDragEnd;
    public static ReciepeDragOverAct onReciepeDragStart;
    public static ReciepeDragEndAct onReciepeDragEnd;
    public static ReciepeDragEndAct onAfterReciepeDragEnd;

    public static System.Action<EntityBase> OnProducerDragStart;

    static List<object> uiBlockers = new List<object>();
    public static event System.Action<bool> OnUIVisibilityChanged;

    public static bool IsUIHidden {
        get { return uiBlockers.Count > 0; }
    }

    public static void SetUIHidden(bool _isHidden, object _object = null) {
        // Calls without an object share GameCamera.instance as their key. If A hides, B hides and
        // A shows, the UI stays hidden, and the event fires with true only when B shows.
        if (_object == null) 
            _object = GameCamera.instance;
        var prev = IsUIHidden;
        if(_isHidden)
            uiBlockers.AddOnce(_object);
        else uiBlockers.Remove(_object);
        if(prev != IsUIHidden)
            OnUIVisibilityChanged.Execute(!IsUIHidden);
    }

    public static void ClearAll() {
        onMobMenuDragStart = Clear(onMobMenuDragStart) as MobMenuDragOverAct;
    }

    static System.Delegate Clear(System.Delegate _delegate) {
        if (_delegate == null)
            return null;
        var list = _delegate.GetInvocationList();
        for (int i = 0; i < list.Length; i++) {
            // A Unity object that has been destroyed is non-null yet reports Equals(null) as true,
            // so its handler is removed; handlers with no target are kept.
            if (list[i].Target != null && list[i].Target.Equals(null))
                _delegate = System.Delegate.Remove(_delegate, list[i]);
        }
        return _delegate;
    }

    static UIEventManager() {
        // The static constructor runs on first use of the class, so this reset is subscribed from
        // then on; it clears every blocker when a player loads.
        Player.OnLoaded += delegate(Player _player, bool _b) {
                               var prev = IsUIHidden;
                               uiBlockers.Clear();
                               if (prev != IsUIHidden)
                                   OnUIVisibilityChanged.Execute(!IsUIHidden);
                           };
    }

    public static DeckOrdersHandler onDeckOrderAppear;
    public static DeckOrdersHandler onDeckOrderComplete;

    public static UnitOrdersHandler onUnitOrderAppear;
    public static UnitOrdersHandler onUnitOrderComplete;
    public static UnitOrdersHandler onUnitOrderEnded;
}
