using System.Linq;
using UnityEngine;
using Xunit;

namespace balmy.Tests
{
    // The arenas' hazards in a round of a local match with pads 0 and 1. Player 1 (pad 0) starts on the
    // left ledge at x -7, player 2 (pad 1) on the right ledge at x 7 (y 2); the floor's top is at y -5, the deathline's at
    // y -10. A bomb's blast is made as the cannon makes one against a wall (a contact token); stomps and hits go through the
    // game's own calls.
    public class HazardTests
    {
        /// <summary>
        /// Arena numbers as Game.StartMatch and the map selection's environment take them; 1 is
        /// where map selection starts and what StartMatch loads with no arena given.
        /// </summary>
        const int Forest = 1, Swamp = 3, Volcano = 4, Ice = 5, Space = 6, Desert = 7;

        static GamePlayer P(int _id) { return Game.Player(_id); }

        static int Health(int _id) { return P(_id).state.health; }

        /// <summary>
        /// Alive reads the lobby roster's flag, not the player's health, so it stays right after
        /// the GamePlayer is gone.
        /// </summary>
        static bool Alive(int _id) { return LobbyPlayerRegistry.instance.state.lobbyPlayers[_id].isAlive; }

        static void Blast(Vector3 _at, int _matchId)
        {
            // The token carries the thrower's match id and team, so the blast counts as that
            // player's.
            var token = new BombToken { playerMatchId = _matchId, teamId = Game.Team(_matchId), radiusSize = 0.5f, contact = true, fired = true };
            BoltNetwork.Instantiate(BomsyData.bombPrefabs[0], token, _at, Quaternion.identity);
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects, so a deactivated fly or worm drops out of
        /// these counts.
        /// </summary>
        static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

        // A Swamp round in which no poison plant grew under a player at the start (the plants' cells are shuffled with an
        // unseeded System.Random, so a plant can burst under a spawned player: then the match is started again).
        static Game SwampRound()
        {
            for (int attempt = 1; ; attempt++)
            {
                var game = Game.StartMatch(null, null, Swamp);
                game.Do("wait 0.1");
                // An enabled PoisonTrigger collider is how a burst plant shows. The fifth attempt
                // returns whatever round it got, so the loop always ends.
                if (attempt == 5 || All<Swamp_PoisonPlant>().All(p => !p.transform.Find("PoisonTrigger").GetComponent<SphereCollider>().enabled)) return game;
            }
        }

        // Off the right end of the floor with a lifeline, player 2 is carried back; off the left end, player 1 dies.
        // A bomb and an item dropped past the floor's end are cleaned up there. The Forest's vine shakes at the blast.
        [Fact]
        public void TheDeathlineKillsOrRescuesFallingPlayersAndCleansUpBombsAndItems()
        {
            var game = Game.StartMatch();
            Rigidbody[] vine = Game.Object("Forest/Vine").GetComponent<VineRenderer>().vinePoints.Select(p => p.GetComponent<Rigidbody>()).ToArray();
            float exploded = -1f;
            // The blast time is recorded so the delay from the drop can be measured.
            EventManager.ExplosionEvent += _data => exploded = (float)Engine.time;

            // Made 2 u below the floor's top with no contact flag, so only its fuse or the
            // deathline at y -10 can set it off.
            BoltNetwork.Instantiate(BomsyData.bombPrefabs[0], new BombToken { playerMatchId = 1, teamId = Game.Team(1), radiusSize = 0.5f, fired = true }, new Vector3(14f, -7f, 0f), Quaternion.identity);
            // Made past the left end of the floor, so it falls to the deathline as the bomb does
            // on the right.
            BoltEntity item = BoltNetwork.Instantiate(BomsyData.itemPrefabIds[0], new Vector3(-14f, -7f, 0f), Quaternion.identity);
            float dropped = (float)Engine.time;
            Game.WaitFor(game, () => exploded > 0f, 2f);
            Assert.InRange(exploded - dropped, 0f, 1.5f); // the deathline, not the bomb's 3 s fuse
            Assert.Equal(Vector3.zero, vine[0].velocity);
            Assert.NotEqual(Vector3.zero, vine[1].velocity);
            game.Do("wait 0.1");
            // After a frame the line renderer's points follow the vine's rigidbodies.
            Assert.Equal(vine[2].transform.position, Game.Object("Forest/Vine").GetComponent<LineRenderer>().GetPosition(2));
            Game.WaitFor(game, () => item == null, 4f);

            // With the lifeline set, running off the right ledge at x 7 ends in the Lifeline state
            // instead of death.
            P(1).GetComponent<GamePlayer_Lifeline>().hasLifeline = true;
            game.Do("axis 1 X 1");
            Game.WaitFor(game, () => P(1).playerState == PlayerState.Lifeline, 4f);
            game.Do("axis 1 X 0");
            Assert.True(Alive(1));

            game.Do("axis 0 X -1");
            Game.WaitFor(game, () => !Alive(0), 4f);
            game.Do("axis 0 X 0");
            // Player 2 outlives player 1's fall, so the rescue left it alive.
            Assert.True(Alive(1));
            Game.NoErrors();
        }

        // The worm walks the floor to the right; player 1 runs down to the floor by the wall at x 8, in its sight:
        // it stops, lunges and hurts (25 a hit); then a blast kills it and it goes.
        [Fact]
        public void TheSandWormPatrolsLungesAtAPlayerInSightAndDiesToABomb()
        {
            var game = Game.StartMatch(null, null, Desert);
            var worm = All<Desert_SandWorm>().Single();
            float x = worm.transform.position.x;
            game.Do("axis 0 X 1", "wait 1");
            Assert.True(worm.transform.position.x > x);
            // The worm keeps to the floor's top at y -5 while it walks.
            Assert.Equal(-5f, worm.transform.position.y, 2);
            Game.WaitFor(game, () => worm.state.isLunging, 6f);
            game.Do("axis 0 X 0");
            // The lunge handler is given a collider that is not a player's; the hit on player 1 is
            // checked after it.
            GameObject other = Object.Instantiate(worm.gameObject, worm.transform.position, Quaternion.identity); // another worm in its lunge
            worm.OnTriggerLungeDamageEnter(other.GetComponent<Collider>());
            Object.Destroy(other);
            Game.WaitFor(game, () => Health(0) < 100, 1f);
            // The lunge can land more than once within the wait, so only a whole number of 25s is
            // required.
            Assert.Equal(0, (100 - Health(0)) % 25);

            game.Do("wait 2");
            Assert.True(worm.state.isAlive);
            // Player 2 (match id 1) sets it off half a unit above the worm so the blast reaches
            // it.
            Blast(worm.transform.position + Vector3.up * 0.5f, 1);
            game.Do("wait 0.2");
            Assert.False(worm.state.isAlive);
            // 0.2 s plus 0.7 s: the worm is deactivated within 0.9 s of the blast.
            game.Do("wait 0.7");
            Assert.False(worm.gameObject.activeSelf);
            Game.NoErrors();
        }

        // A fly at each marker, four plants on blocks with three free cells above them; a fly killed and a plant
        // burst come back within the spawners' 5 s.
        [Fact]
        public void TheSwampSpawnsFliesAtTheMarkersAndPlantsOnTheBlocksAndRespawnsThem()
        {
            var game = SwampRound();
            Vector3[] markers = GameObject.FindGameObjectsWithTag("FlyMarker").Select(m => m.transform.position).ToArray();
            Assert.Equal(2, markers.Length);
            Swamp_Fly[] flies = All<Swamp_Fly>();
            Assert.Equal(2, flies.Length);
            Swamp_PoisonPlant[] plants = All<Swamp_PoisonPlant>();
            Assert.Equal(4, plants.Length);
            Vector3[] blocks = Game.Object("Swamp/Grid").GetComponentsInChildren<GridBlock>().Select(b => b.transform.position).ToArray();
            foreach (Swamp_PoisonPlant plant in plants)
            {
                Vector3 at = plant.transform.position;
                // Vector3.Equals is exact, so each plant must stand exactly on a block's position,
                // with cells one unit apart.
                Assert.Contains(at, blocks);
                for (int k = 1; k <= 3; k++) Assert.DoesNotContain(at + Vector3.up * k, blocks);
            }

            flies[0].HitLocal(1);
            plants[0].HitLocal(1);
            game.Do("wait 0.1");
            Assert.False(flies[0].gameObject.activeSelf);
            Assert.Single(All<Swamp_Fly>());
            Game.WaitFor(game, () => All<Swamp_Fly>().Length == 2, 5.1f);
            // Of the two active flies, the one that is not flies[1] is the respawned one.
            Vector3 respawned = All<Swamp_Fly>().Single(f => f != flies[1]).transform.position;
            Assert.True(markers.Min(m => Vector3.Distance(m, respawned)) < 0.1f);
            // The burst plant stays 6 s after its burst, so 4 plants plus the respawned one make
            // 5.
            Assert.Equal(5, All<Swamp_PoisonPlant>().Length);
            Game.NoErrors();
        }

        // The flies wander off their markers; one brought against player 1's head hurts it (-25) and pushes it, once a
        // second; a stomp kills it.
        [Fact]
        public void AFlyWandersHurtsThePlayerItTouchesAndDiesToAStomp()
        {
            var game = SwampRound();
            Swamp_Fly fly = All<Swamp_Fly>().First();
            Vector3 start = fly.transform.position;
            game.Do("wait 0.5");
            Assert.NotEqual(start, fly.transform.position);

            // 1.3 u above the player's position is its head.
            fly.transform.position = P(0).transform.position + new Vector3(0f, 1.3f, 0f);
            game.Do("wait 0.05");
            Assert.Equal(75, Health(0));
            // A second touch within the same second takes no more health.
            fly.transform.position = P(0).transform.position + new Vector3(0f, 1.3f, 0f);
            game.Do("wait 0.05");
            Assert.Equal(75, Health(0));

            fly.StompLocal(1, Game.Team(1));
            game.Do("wait 0.1");
            Assert.False(fly.gameObject.activeSelf);
            Game.NoErrors();
        }

        // Player 1 set on a plant bursts it: the poison cloud takes 20 a second while it stays in it; out of it, no
        // more; the plant goes 6 s after the burst (the 4 s cloud, then 2 s to its repool).
        [Fact]
        public void APoisonPlantBurstsAtATouchIntoAPoisonCloud()
        {
            var game = SwampRound();
            foreach (Swamp_Fly fly in All<Swamp_Fly>()) fly.gameObject.SetActive(false); // only the cloud hurts here
            Swamp_PoisonPlant plant = All<Swamp_PoisonPlant>().First();
            // 0.52 u above the plant puts player 1 standing on it.
            P(0).transform.position = plant.transform.position + new Vector3(0f, 0.52f, 0f);
            game.Do("wait 0.1");
            Assert.True(plant.transform.Find("PoisonTrigger").GetComponent<SphereCollider>().enabled);
            Assert.Equal(100, Health(0));
            game.Do("wait 2.5");
            // 0.1 s plus 2.5 s in the cloud holds two whole-second ticks: 100 - 2 × 20 = 60.
            Assert.Equal(60, Health(0));

            // 8 u towards the middle and 10 u up takes player 1 out of the cloud.
            P(0).transform.position = plant.transform.position + (plant.transform.position.x < 0f ? 8f : -8f) * Vector3.right + Vector3.up * 10f;
            game.Do("wait 1");
            Assert.Equal(60, Health(0));
            game.Do("wait 2.5");
            // 0.1 + 2.5 + 1 + 2.5 = 6.1 s after the burst, past the plant's 6 s. Unity's ==
            // reports a destroyed object as null.
            Assert.True(plant == null);
            Game.NoErrors();
        }

        // 11.5 s after the arena loads the volcano rumbles, 1.5 s later its column grows 14 u up and hurts player 1
        // standing in it (-50), knocking it aside; 5 s later it shrinks; 11.5 s after the first, the next rumble.
        [Fact]
        public void TheVolcanoErupts11AndAHalfSecondsApartHurtingAndKnockingBackPlayersInItsColumn()
        {
            var game = Game.StartMatch(null, null, Volcano);
            var volcano = All<Volcano_Volcano>().Single();
            Animator anim = volcano.GetComponent<Animator>();
            Transform column = volcano.transform.Find("ColliderScaler");
            // Running right for 1.25 s, then settling for 0.5 s, leaves player 1 standing in the
            // column.
            game.Do("axis 0 X 1", "wait 1.25", "axis 0 X 0", "wait 0.5");
            Assert.InRange(P(0).transform.position.x, 0.2f, 0.9f);
            float x = P(0).transform.position.x;

            Game.WaitFor(game, () => anim.GetBool("prepStart"), 8f);
            float rumble = (float)Engine.time;
            // prepStart is a trigger; it is reset so the wait further on sees only the next
            // rumble.
            anim.ResetTrigger("prepStart");
            Assert.Equal(100, Health(0));
            Game.WaitFor(game, () => anim.GetBool("erupt"), 2f);
            Assert.Equal(1.5f, (float)Engine.time - rumble, 1);
            game.Do("wait 0.5");
            Assert.Equal(50, Health(0));
            Assert.True(P(0).transform.position.x > x + 1f);
            game.Do("wait 0.5");
            Assert.Equal(14f, column.localScale.y, 0);
            Game.WaitFor(game, () => anim.GetBool("eruptEnd"), 5f);
            Assert.Equal(Vector3.zero, column.localScale);
            Game.WaitFor(game, () => anim.GetBool("prepStart"), 6f);
            Assert.Equal(11.5f, (float)Engine.time - rumble, 1);
            Game.NoErrors();
        }

        // Player 1 on the icy left ledge and player 2 on the plain right ledge run to the middle for the same time:
        // on ice it gets going slower and, let go, slides on.
        [Fact]
        public void OnIceAPlayerSpeedsUpSlowlyAndSlidesOn()
        {
            var game = Game.StartMatch(null, null, Ice);
            Vector3 ice = P(0).transform.position, plain = P(1).transform.position;
            game.Do("axis 0 X 1", "axis 1 X -1", "wait 0.2", "axis 0 X 0", "axis 1 X 0");
            float iceRun = P(0).transform.position.x - ice.x, plainRun = plain.x - P(1).transform.position.x;
            // Both ran for the same 0.2 s, so a shorter run on ice means slower speeding up.
            Assert.True(iceRun > 0f && iceRun < plainRun);
            ice = P(0).transform.position;
            plain = P(1).transform.position;
            game.Do("wait 0.2");
            Assert.True(P(0).transform.position.x - ice.x > plain.x - P(1).transform.position.x);
            Game.NoErrors();
        }

        // A bomb that player 1 fires right from the left ledge goes into the wormhole at the ledge's end, comes out by
        // the other one over the right ledge and flies on; then player 1 runs right into it, comes out by the other one and
        // lands on the right ledge.
        [Fact]
        public void AWormholeTakesAPlayerToTheOtherOne()
        {
            var game = Game.StartMatch(null, null, Space);
            Vector3 exit = Game.Object("Space/WormholeB/Exit").transform.position, start = P(0).transform.position;
            // Fire is held 0.1 s while running right, so the bomb flies towards the ledge's end.
            game.Do("axis 0 X 1", "hold 0 Fire", "wait 0.1", "release 0 Fire", "axis 0 X 0");
            Transform bomb = All<Bomb_Default>().Single().transform;
            Game.WaitFor(game, () => bomb.position.x > exit.x + 1f, 1.5f);
            game.Do("axis 0 X 1");
            Game.WaitFor(game, () => P(0).playerState == PlayerState.Wormhole, 2f);
            game.Do("axis 0 X 0", "wait 0.75");
            Assert.InRange(P(0).transform.position.x, exit.x - 0.3f, exit.x + 0.3f);
            game.Do("wait 1");
            // y 2 is the ledges' height, so player 1 landed on the right ledge.
            Assert.Equal(2f, P(0).transform.position.y, 1);
            Assert.NotEqual(PlayerState.Wormhole, P(0).playerState);

            // A turret fired the same way comes out by the other one with its collider on.
            P(0).transform.position = start;
            P(0).ItemPickupLocal((int)ItemId.BombStickySuper);
            // CycleBombs switches to the picked-up bomb before it is fired the same way as the
            // first.
            game.Do("wait 0.1", "press 0 CycleBombs", "wait 0.5", "axis 0 X 1", "hold 0 Fire", "wait 0.1", "release 0 Fire", "axis 0 X 0");
            Transform turret = All<Bomb_Turret>().Single().transform;
            Game.WaitFor(game, () => turret.position.x > exit.x + 0.5f, 1.5f);
            Assert.True(turret.GetComponent<BoxCollider>().enabled);
            Game.NoErrors();
        }
    }
}
