using System.Linq;
using UnityEngine;
using Xunit;

[Collection("game")]
public class PlayerTests
{
	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Frames(1);
		Input.SetKey(key, false);
		Host.Frames(1);
	}

	[Fact]
	public void KeysReachTheGameUntilAFullscreenMenuHoldsThemAndTheBuiltinKeysNameThem()
	{
		TestGame.NewGame();
		Input.SetKey(KeyCode.W, true);
		Host.Frames(2);
		Xunit.Assert.True(VFInput.moveForward.pressing);
		Input.SetKey(KeyCode.W, false);
		Host.Frames(2);
		Xunit.Assert.False(VFInput.moveForward.pressing);
		Press(KeyCode.Escape);
		Xunit.Assert.True(GameMain.isPaused);
		Input.SetKey(KeyCode.W, true);
		Host.Frames(2);
		Xunit.Assert.False(VFInput.moveForward.pressing);
		Input.SetKey(KeyCode.W, false);
		Xunit.Assert.Equal(new[] { "W", "Space", "B" }, new[] { "向前移动", "跳跃", "建造模式" }.Select(n => Configs.key.builtinKeys.First(k => k.name == n).key.ToString()));
	}
}
