/// <summary>
/// Base for player actions: Init caches the player and its controller, and Free clears them.
/// </summary>
public abstract class PlayerAction
{
	public virtual void Init(Player _player)
	{
		this.player = _player;
		this.controller = _player.controller;
	}

	public virtual void Free()
	{
		this.player = null;
		this.controller = null;
	}

	public abstract void GameTick(long timei);

	public Player player;

	public PlayerController controller;
}
