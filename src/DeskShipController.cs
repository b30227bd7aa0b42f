using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// The port's desk: one crate (BoatBoxes) per delivery request, kept in step with the port's
/// requests; the crates are loaded here.
/// </summary>
public class DeskShipController : MonoBehaviour, IEntityView {
    public BoatBoxes[] Boxes = new BoatBoxes[0];

    private EntityPort port;

    public void Init(EntityBase _base, EntityData _data) {
        Unsubscribe();
        port = _base as EntityPort;
        if (port != null) {
            port.OnGenerate += Refresh;
            port.OnGotReward += Refresh;
            port.OnRewardTaken += Refresh;
            port.OnShipReturn += Refresh;
        }
        Refresh();
    }

    private void OnDestroy() {
        Unsubscribe();
    }

    private void Unsubscribe() {
        if (port == null) {
            return;
        }
        port.OnGenerate -= Refresh;
        port.OnGotReward -= Refresh;
        port.OnRewardTaken -= Refresh;
        port.OnShipReturn -= Refresh;
        port = null;
    }

    /// <summary>
    /// The crate of the request, or null when it has none.
    /// </summary>
    public BoatBoxes GetBox(EntityPort.Request _request) {
        if (port == null || port.Requests == null || _request == null) {
            return null;
        }
        return Boxes.Get(Array.IndexOf(port.Requests, _request), null);
    }

    /// <summary>
    /// Loads the request's item from the barn: the request and its quest are complete, and with
    /// every request loaded the ship is sent.
    /// </summary>
    public void Load(EntityPort.Request _request) {
        if (_request.IsComplete) {
            return;
        }
        Payment.Pay(_request.Item, StatisticTag.QUEST, () => {
            _request.IsComplete = true;
            port.Player.Tasks.QuestComplete(_request.BaseQuest);
            Refresh();
            port.TrySendShip();
        }, null, gameObject);
    }

    private void Refresh() {
        for (int i = 0; i < Boxes.Length; i++) {
            if (Boxes[i] == null) {
                continue;
            }
            var request = port == null || port.Requests == null ? null : port.Requests.Get(i, null);
            Boxes[i].Show(request);
        }
    }
}
