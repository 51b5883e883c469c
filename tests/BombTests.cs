using System.Linq;
using UnityEngine;
using Xunit;

namespace balmy.Tests
{
    // The bombs fired by player 1 (pad 0) at player 2 on the arena's floor, and the game modes.
    // Player 1 jumps and fires right at the lowest charge: the bomb lands on the floor some 7 u ahead, or hits player 2
    // standing there. A bomb is given as an item pickup gives it (GamePlayer.ItemPickupLocal), then picked with CycleBombs.
    public class BombTests
    {
        /// <summary>
        /// Both players are put at this y, standing on the arena's floor.
        /// </summary>
        const float Floor = -4.98f;

        /// <summary>
        /// Enabled only in modes with items, so the mode checks read it to see that items are off.
        /// </summary>
        static UI_SliderButton ItemSetSlider { get { return Game.Object("MenuManager/AbsoluteMenus/MatchOptions/Panel_Main/Panel_Content/Panel_Options/Panel_Mid/SB_ItemSet").GetComponent<UI_SliderButton>(); } }

        static GamePlayer P(int _id) { return Game.Player(_id); }

        static int Health(int _id) { return P(_id).state.health; }

        /// <summary>
        /// Player 1 goes at _x0 and player 2 at _x1, both with z 0.
        /// </summary>
        static void Place(float _x0, float _x1)
        {
            P(0).transform.position = new Vector3(_x0, Floor, 0f);
            P(1).transform.position = new Vector3(_x1, Floor, 0f);
        }

        // The item's bomb becomes the current one; then a jump and a short shot along the aim.
        static void Fire(Game _game, int _itemId = -1, string _aimX = "1", string _aimY = "0")
        {
            // The short wait lets the pickup land before CycleBombs picks the new bomb.
            if (_itemId >= 0)
            {
                P(0).ItemPickupLocal(_itemId);
                _game.Do("wait 0.1", "press 0 CycleBombs");
            }
            // Aiming starts 0.25 s into the jump. Fire is held only 0.1 s for the lowest charge,
            // and the axes go back to 0 so later steps do not keep aiming.
            _game.Do("wait 0.5", "press 0 Jump", "wait 0.25", "axis 0 X " + _aimX, "axis 0 Y " + _aimY, "hold 0 Fire", "wait 0.1", "release 0 Fire", "axis 0 X 0", "axis 0 Y 0");
        }

        /// <summary>
        /// Unity names an instantiated prefab's copy with "(Clone)" appended, so this matches live
        /// bombs of one prefab.
        /// </summary>
        static BoltEntity[] Bombs(string _name) { return Object.FindObjectsOfType<BoltEntity>().Where(e => e.name == _name + "(Clone)").ToArray(); }

        // A standard bomb that touches as it is made (the token's contact), as the cannon makes one against a wall.
        static void Blast(Vector3 _at, int _matchId, int _teamId)
        {
            // contact and fired make the bomb go off where it is made, with no flight.
            var token = new BombToken { playerMatchId = _matchId, teamId = _teamId, radiusSize = 0.5f, contact = true, fired = true };
            BoltNetwork.Instantiate(BomsyData.bombPrefabs[0], token, _at, Quaternion.identity);
        }

        [Fact]
        public void AStandardBombHitsExplodesAndIsCleanedUpAndDamageFallsOffWithDistance()
        {
            // Classic: two standard bombs that come back after the cooldown, items on.
            var game = Game.StartMatch();
            Assert.Equal(BomsyData.bombSets[GameMode.Classic], P(0).aim.bombsCurrent);
            Assert.Equal(0, P(0).state.bombTypeCurrent);
            Assert.True(ItemSetSlider.enabled);

            // A direct hit takes 50 and shakes the camera; the ring and the shockwave play and go back to
            // the pool; the bomb goes 2 s after.
            Place(-2f, 5f);
            Fire(game);
            // One of the two standard bombs is spent.
            Assert.Equal(1, P(0).aim.bombsCurrent[0]);
            game.Do("wait 0.4");
            Assert.Equal(50, Health(1));
            Assert.NotEqual(Vector3.zero, Game.Object("Camera/Shake").transform.localPosition);
            Assert.Contains(Object.FindObjectsOfType<Bomb_ExplodeVisual>(), v => v.gameObject.activeSelf);
            Assert.Contains(Object.FindObjectsOfType<Shockwave>(), v => v.gameObject.activeSelf);
            Assert.Single(Bombs("Bomb_Default"));
            game.Do("wait 0.6");
            Assert.DoesNotContain(Object.FindObjectsOfType<Bomb_ExplodeVisual>(), v => v.gameObject.activeSelf);
            Assert.DoesNotContain(Object.FindObjectsOfType<Shockwave>(), v => v.gameObject.activeSelf);
            // The spent bomb has come back 1 s after the shot.
            Assert.Equal(2, P(0).aim.bombsCurrent[0]);
            game.Do("wait 1.5");
            Assert.Empty(Bombs("Bomb_Default"));

            // Falloff: 50 within 0.3 of the body, about 30 at 0.4 (radius 0.5), nothing beyond the radius.
            Blast(new Vector3(4.7f - 0.6f, -4.5f, 0f), 0, Game.Team(0));
            game.Do("wait 0.1");
            Assert.Equal(50, Health(1));
            // At 0.4 left, inside the radius, this takes 28 to 30, not the full 50.
            Blast(new Vector3(4.7f - 0.4f, -4.5f, 0f), 0, Game.Team(0));
            game.Do("wait 0.1");
            Assert.InRange(50 - Health(1), 28, 30);
            int hurt = Health(1);

            // Friendly fire is off: a team mate's bomb does nothing; the thrower's own bomb hurts the thrower.
            Assert.False(GameManager.instance.state.friendlyFireEnabled);
            // Game.Team(1) is player 2's own team, so this is a team mate's bomb.
            Blast(new Vector3(5f, -4.5f, 0f), 0, Game.Team(1));
            game.Do("wait 0.1");
            Assert.Equal(hurt, Health(1));
            // Player 1 stands at x -2, so this is the thrower's own bomb on the thrower: 100
            // becomes 50.
            Blast(new Vector3(-2f, -4.5f, 0f), 0, Game.Team(0));
            game.Do("wait 0.1");
            Assert.Equal(50, Health(0));
            Game.NoErrors();
        }

        [Fact]
        public void BouncyBombBouncesIntoThePlayerAndTheHomingBombFollowsIt()
        {
            var game = Game.StartMatch();

            // Bouncy: off the floor, then into player 2 standing behind the landing point: a direct hit.
            Place(-2f, 7f);
            Fire(game, (int)ItemId.BombMirage);
            Assert.Single(Bombs("Bomb_Bouncy"));
            game.Do("wait 0.4");
            Assert.Equal(50, Health(1));

            // Homing: flies straight (no gravity) and turns onto the player: -35.
            game.Do("wait 1.6");
            // The players are put back, since the bouncy hit may have moved them.
            Place(-2f, 7f);
            Fire(game, (int)ItemId.BombNemesis);
            game.Do("wait 0.3");
            // Still above -4.4 after 0.3 s: the bomb has not dropped toward the floor.
            Assert.True(Bombs("Bomb_Homing")[0].transform.position.y > -4.4f);
            game.Do("wait 0.6");
            // 50 left before the shot minus 35 gives 15.
            Assert.Equal(15, Health(1));
            Game.NoErrors();
        }

        [Fact]
        public void BigBombTelegraphsThenBlastsWideFreezeFreezesAndTeleportMovesTheThrower()
        {
            var game = Game.StartMatch();

            // Big bomb: radius 4 after a 1 s telegraph: player 2 some 2 u from the blast takes less than the full 50.
            Place(-2f, 7f);
            Fire(game, (int)ItemId.BonusBlastbilize);
            game.Do("wait 0.5");
            // After 0.5 s the telegraph is still running, so no damage has been done yet.
            Assert.Equal(100, Health(1));
            game.Do("wait 1");
            // Some damage, but less than a direct 50 and more than none.
            Assert.InRange(Health(1), 51, 74);
            int hurt = Health(1);

            // Freeze: no damage, player 2 (within 3) frozen for a while.
            game.Do("wait 1");
            // Slot 9 is given one bomb directly instead of through a pickup, then CycleBombs makes
            // it current.
            P(0).aim.bombsCurrent[9] = 1;
            game.Do("press 0 CycleBombs");
            Fire(game);
            Game.WaitFor(game, () => P(1).playerState == PlayerState.Frozen, 1f);
            Assert.Equal(hurt, Health(1));
            // The freeze stopped at once on a player (who gives no material): the animator runs again.
            Freeze freeze = P(1).GetComponent<Freeze>();
            freeze.ClientStopFreeze();
            Assert.True(freeze.animator.enabled);

            // Teleport: the thrower lands where the bomb hits.
            Place(-2f, 9f);
            Fire(game, (int)ItemId.BombWormhole);
            Game.WaitFor(game, () => P(0).transform.position.x > 4f, 1f);
            // The last argument is the number of decimal places compared.
            Assert.Equal(Bombs("Bomb_Teleport")[0].transform.position.x, P(0).transform.position.x, 1);

            // One made against a wall (contact) teleports at once, and not again when it lands.
            ParticleSystem teleported = P(0).transform.Find("RenderTransform/Particle_Char_ItemTele2").GetComponent<ParticleSystem>();
            teleported.Stop();
            // The token's entity is the thrower that gets moved.
            BoltNetwork.Instantiate(BomsyData.bombPrefabs[1], new BombToken { entity = P(0).entity, playerMatchId = 0, teamId = Game.Team(0), contact = true, fired = true }, P(0).transform.position + Vector3.up, Quaternion.identity);
            game.Do("wait 0.05");
            Assert.True(teleported.isPlaying);
            teleported.Stop();
            // The ball has long landed by now, and no second teleport has played.
            game.Do("wait 0.5");
            Assert.False(teleported.isPlaying);
            Game.NoErrors();
        }

        [Fact]
        public void PushPushesVortexPullsPoisonHurtsForItsTimeAndTheTurretFiresAtTheEnemy()
        {
            var game = Game.StartMatch();

            // Push: player 2 pushed away from the blast, no damage from 1.6 away.
            Place(-2f, 7f);
            Fire(game, (int)ItemId.BombStandardSuper);
            game.Do("wait 0.5");
            Assert.True(P(1).transform.position.x > 7.5f);
            Assert.Equal(100, Health(1));

            // Vortex: pulled in to the blast.
            game.Do("wait 1.5");
            Place(-2f, 7f);
            Fire(game, (int)ItemId.BombSinker);
            game.Do("wait 0.6");
            Assert.True(P(1).transform.position.x < 6.5f);

            // Poison: the poison cloud (radius 4) hurts over its 4 s, then the bomb leaves.
            game.Do("wait 1.5");
            Place(-2f, 7f);
            Fire(game, (int)ItemId.BombLifesteal);
            int before = Health(1);
            game.Do("wait 2");
            Assert.True(Health(1) < before);
            Assert.Single(Bombs("Bomb_Poison"));
            game.Do("wait 5.5");
            Assert.Empty(Bombs("Bomb_Poison"));

            // Turret: lands, turns to player 2 and fires standard bombs (turretBomb) every second.
            Place(-2f, 7f);
            int poisoned = Health(1);
            Fire(game, (int)ItemId.BombStickySuper);
            game.Do("wait 1.6");
            // turretBomb tells the turret's shots apart from the players'.
            Assert.Contains(Object.FindObjectsOfType<Bomb_Default>(), b => b.GetComponent<BoltEntity>().attachToken is BombToken t && t.turretBomb);
            // Player 2 may have been killed, and then P(1) is null, so Health is read only while
            // player 2 is there.
            Assert.True(P(1) == null || Health(1) < poisoned);

            // Hit again before it goes, the turret does not explode again.
            Vector3 turret = Bombs("Bomb_Turret")[0].transform.position;
            Blast(turret, 0, Game.Team(0));
            game.Do("wait 1");
            // The first blast's visual has gone back to the pool after 1 s. This second blast is
            // 0.3 away, so any visual within 0.1 of the turret would be the turret exploding
            // again.
            Blast(turret + new Vector3(0.3f, 0f, 0f), 0, Game.Team(0));
            game.Do("wait 0.1");
            Assert.DoesNotContain(Object.FindObjectsOfType<Bomb_ExplodeVisual>(), v => v.gameObject.activeSelf && Vector3.Distance(v.transform.position, turret) < 0.1f);
            Game.NoErrors();
        }

        [Fact]
        public void TheAirstrikeBombSticksAndCallsMissilesDown()
        {
            // Fired down from a platform, it sticks on the platform's edge; after 1.5 s eight missiles fall around it,
            // onto player 2 standing there.
            var game = Game.StartMatch();
            Place(-2f, -9f);
            // Player 1 is lifted onto the platform, at y 1.98.
            P(0).transform.position = new Vector3(7f, 1.98f, 0f);
            Fire(game, (int)ItemId.BombStickyStandard, "0.5", "-1");
            game.Do("wait 0.5");
            Vector3 stuck = Bombs("Bomb_Airstrike")[0].transform.position;
            // Place puts both players on the floor, then player 2 is lifted onto the platform
            // under the stuck bomb.
            Place(-2f, stuck.x);
            P(1).transform.position = new Vector3(stuck.x, 1.98f, 0f);
            game.Do("wait 1.2");
            Assert.Equal(8, Bombs("Bomb_AirstrikeMissile").Length);
            game.Do("wait 1.5");
            Assert.True(P(1) == null || Health(1) < 100);
            Game.NoErrors();
        }

        [Fact]
        public void DodgebombGivesTeamsAnEmptyCannonAndADodgeballThatLiesToBePickedUpAndKills()
        {
            // Dodgebomb through team selection: two teams, no items, only the empty cannon (slot 13).
            var game = Game.StartMatch(null, new[] { "press 0 SliderRight", "wait 0.2", "press 0 StartMenu", "wait 0.3" });
            Assert.Equal((int)GameMode.Dodgebomb, GameManager.instance.state.gameMode);
            Assert.NotEqual(Game.Team(0), Game.Team(1));
            Assert.False(ItemSetSlider.enabled);
            Assert.Equal(13, P(0).state.bombTypeCurrent);
            Fire(game);
            // The empty cannon fires nothing: the one ball is the round's, on the line of scrimmage.
            Assert.Single(Bombs("Bomb_Dodgeball"));
            Assert.Equal(0f, Bombs("Bomb_Dodgeball").Single().transform.position.x, 1);

            // A ball picked up, thrown short: it explodes on the floor (radius 1, player 2 out of reach) and lies as an
            // item; it rolls back to player 1, who takes it again.
            Place(-2f, 9f);
            // True when the ball is taken.
            Assert.True(P(0).ItemPickupDodgeballLocal());
            Assert.Equal(12, P(0).state.bombTypeCurrent);
            Fire(game);
            // Once the ball is thrown, the player falls back to the empty cannon until the ball is
            // taken again.
            Assert.Equal(13, P(0).state.bombTypeCurrent);
            Assert.Equal(0, P(0).aim.bombsCurrent[12]);
            game.Do("wait 1");
            Assert.Equal(100, Health(1));
            // The rolling ball may take up to 3 s to come back.
            Game.WaitFor(game, () => P(0).aim.bombsCurrent[12] == 1, 3f);
            Assert.Equal(12, P(0).state.bombTypeCurrent);

            // Thrown at player 2: -100, the round goes to player 1's team.
            Place(-2f, 5f);
            Fire(game);
            game.Do("wait 0.4");
            // A killed player is gone, so P(1) gives null.
            Assert.Null(P(1));
            Assert.Equal(1, GameManager.instance.state.teamScore[Game.Team(0)].scoreTotal);
            Game.NoErrors();
        }

        [Fact]
        public void DropDealsNoDamageAndTreasureIslandPlaysClassicBombs()
        {
            // Drop: items off, a direct hit costs nothing; the blast breaks the blocks it touches.
            var game = Game.StartMatch(null, new[] { "press 0 SliderRight", "wait 0.1", "press 0 SliderRight", "wait 0.2" });
            Assert.Equal((int)GameMode.Drop, GameManager.instance.state.gameMode);
            Assert.False(ItemSetSlider.enabled);
            Place(-2f, 5f);
            Fire(game);
            game.Do("wait 0.5");
            Assert.Equal(100, Health(1));
            Assert.Equal(100, Health(0));

            // Treasure Island: items off, the classic bomb set.
            game = Game.StartMatch(null, new[] { "press 0 SliderRight", "wait 0.1", "press 0 SliderRight", "wait 0.1", "press 0 SliderRight", "wait 0.2" });
            Assert.Equal((int)GameMode.TreasureIsland, GameManager.instance.state.gameMode);
            Assert.False(ItemSetSlider.enabled);
            Assert.Equal(BomsyData.bombSets[GameMode.Classic], P(0).aim.bombsCurrent);
            Place(-2f, 5f);
            Fire(game);
            game.Do("wait 0.4");
            Assert.Equal(50, Health(1));
            Game.NoErrors();
        }
    }
}
