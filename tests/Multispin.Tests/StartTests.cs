/*
 * Checks start-up through command scripts. The first scene hands over to the lobby loader, and a
 * new player appears with 2,000 credits at level 1. After a quit, the next Play loads the saved
 * player. When the newest save is damaged, an older one is used. The lobby's page buttons move
 * between pages of cards. PlayerInProcessTests runs the game in the test's process, so it can
 * attach a throwing handler to a button and check the exception is logged while play continues.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Multispin.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstSceneHandsOverToTheLobbyLoader()
		{
			string screen = new Game().Play("wait 1\nscreen\n");
			Assert.StartsWith("scene LobbyLoader", screen);
		}

		[Fact]
		public void FirstStartShowsANewPlayerInTheLobby()
		{
			string screen = new Game().Play("wait 3\nscreen\n");
			Assert.Contains("CreditText \"2,000\"", screen);
			Assert.Contains("LevelText \"Level 1\"", screen);
			Assert.Contains("ClassicSevens [button]", screen);
		}

		[Fact]
		public void SecondStartLoadsTheSavedPlayer()
		{
			Game game = new Game();
			// The collect button adds 500 to the starting 2,000.
			string first = game.Play("wait 8\nclick CollectButton\nwait 6\nscreen\nquit\n");
			Assert.Contains("CreditText \"2,500\"", first);
			string second = game.Play("wait 3\nscreen\n");
			Assert.Contains("CreditText \"2,500\"", second);
		}

		[Fact]
		public void DamagedSaveFallsBackToAnOlderOne()
		{
			Game game = new Game();
			game.Play("wait 8\nclick CollectButton\nwait 6\nquit\n");
			// The newest save is the one last written; damaging it must leave an older copy to
			// load.
			string newest = Directory.GetFiles(game.DataFolder, "User*.dat").OrderBy(File.GetLastWriteTimeUtc).Last();
			File.WriteAllText(newest, "{ damaged");
			string screen = game.Play("wait 3\nscreen\n");
			Assert.Contains("CreditText \"2,500\"", screen);
		}

		[Fact]
		public void PageButtonsMoveBetweenPagesOfCards()
		{
			string screen = new Game().Play("wait 8\nclick CollectButton\nwait 6\nclick NextPageButton\nwait 1\nscreen\nclick PrevPageButton\nwait 1\nscreen\n");
			// Splits the output between the two printed screens: next page before, previous page
			// after.
			int back = screen.LastIndexOf("scene LobbyLoader");
			string next = screen.Substring(0, back);
			Assert.Contains("WildWest [button]", next);
			Assert.DoesNotContain("ClassicSevens [button]", next);
			Assert.Contains("ClassicSevens [button]", screen.Substring(back));
		}
	}

	[Collection(InProcess.Collection)]
	public class PlayerInProcessTests
	{
		[Fact]
		public void AnExceptionThrownByAClickIsLoggedAndPlayGoesOn()
		{
			using (InProcess game = new InProcess())
			{
				game.Play("wait 3\n");
				// Finds the lobby's MenuButton among the live scene objects of the in-process
				// game.
				tk2dUIItem menu = PlayerLoop.RootObjects.SelectMany(root => root.GetComponentsInChildren<tk2dUIItem>()).First(item => item.name == "MenuButton");
				// Adds a throwing handler to the button's OnClick.
				menu.OnClick += () => { throw new InvalidOperationException("fault in a handler"); };
				string screen = game.Play("click MenuButton\nwait 1\nscreen\n");
				Assert.Contains("[Exception] System.InvalidOperationException: fault in a handler", game.Log);
				Assert.Contains("scene LobbyLoader", screen);
			}
		}
	}
}
