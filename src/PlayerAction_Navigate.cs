/*
 * Caches the mecha, model and navigation references at Init and forwards each game tick to the
 * player's PlayerNavigation.
 */
using UnityEngine;

public class PlayerAction_Navigate : PlayerAction
{
    public PlayerAction_Navigate() {
    }

    public override void Init(Player _player)
    {
        base.Init(_player);
        this.mecha = base.controller.mecha;
        this.model = base.controller.model;
        this.navigation = this.player.navigation;
    }

    public override void Free()
    {
        base.Free();
    }

    public override void GameTick(long timei)
    {
        this.navigation.GameTick(timei);
    }

    public Mecha mecha;
    public Transform model;
    public PlayerNavigation navigation;
}
