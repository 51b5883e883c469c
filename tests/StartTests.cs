/*
 * Starts a new Game, asserts the main menu is active and that "show" output includes its version
 * label, then clicks the quit button and expects Engine.quitRequested to be set.
 */
using UnityEngine;
using Xunit;

namespace balmy.Tests
{
    public class StartTests
    {
        const string MainMenu = "MenuManager/AbsoluteMenus/MainMenu";

        [Fact]
        public void StartsOnTheMainMenuAndQuits()
        {
            var game = new Game();
            Assert.True(Game.Active(MainMenu));
            Assert.Contains(MainMenu + "/Anchor_Version/T_Version: 1.0.0", game.Do("show"));
            game.Do("click " + MainMenu + "/Panel/ButtonContainer/B_Quit");
            Assert.True(Engine.quitRequested);
            Game.NoErrors();
        }
    }
}
