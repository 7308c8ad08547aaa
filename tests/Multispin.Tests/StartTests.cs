using UnityEngine;
using Xunit;

namespace Multispin.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstSceneHandsOverToTheLobbyLoader()
		{
			Game game = new Game();
			Assert.Equal("Persistence", Application.loadedLevelName);
			PlayerLoop.Run(1);
			Assert.Equal("LobbyLoader", Application.loadedLevelName);
		}
	}
}
