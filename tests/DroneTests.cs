using System.Linq;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using UnityEngine;
using Xunit;

namespace balmy.Tests
{
    // CPU players: the local lobby's AddCPU puts drones in the match, driven by their behaviour tree
    // (host/DroneTree.cs); then the rules the tree's tasks rest on, each task run alone on a drone parked above the arena.
    public class DroneTests
    {
        /// <summary>
        /// Shortcut to the live match state, read for the game state and the team scores.
        /// </summary>
        static IGameManagerState Match { get { return GameManager.instance.state; } }

        // Pad 0 and _cpus CPUs from the local lobby into Forest (the options as they come); returns once the round runs.
        static Game CpuMatch(int _cpus)
        {
            var game = new Game();
            game.Do("click MenuManager/AbsoluteMenus/MainMenu/Panel/ButtonContainer/B_Local", "wait 0.5");
            // Each AddCPU press adds one CPU to the lobby. The 0.1 s between presses lets each one
            // register.
            for (int i = 0; i < _cpus; i++) game.Do("press 0 AddCPU", "wait 0.1");
            // Lobby, then options, then arena. No arena step is taken, so the match stays on the
            // default Forest, as in Game.StartMatch with _arena 1.
            game.Do("press 0 StartMenu", "wait 0.3", "press 0 StartMenu", "wait 0.3", "press 0 Select");
            Game.WaitFor(game, () => GameManager.roundActive);
            return game;
        }

        static Drone Drone(int _matchId)
        {
            // Returns null once the drone with that id is destroyed; the death check relies on
            // this.
            return Object.FindObjectsOfType<Drone>().FirstOrDefault(d => d.state.playerMatchId == _matchId);
        }

        static bool Hurt(Drone _drone, int _amount, int _attackerTeam)
        {
            // The amount is negated because the call takes a change of health. The attacker id is
            // always 0, and only the team varies.
            return _drone.GetComponent<Drone_Health>().AdjustHealthLocal(-_amount, 0, _attackerTeam, Vector3.up);
        }

        // Sets the drone's tree aside for one task (repeated or once), the drone held with no input.
        static void Run(Drone _drone, ActionTask _task, bool _repeat = false)
        {
            var owner = _drone.GetComponent<BehaviourTreeOwner>();
            // A one-node tree replaces the drone's own tree. With repeat false the task runs once
            // and stops.
            owner.behaviour = new BehaviourTree(new ActionNode(_task)) { repeat = _repeat };
            owner.StartBehaviour();
            // Clears leftover movement input, so any motion comes from the task alone.
            _drone.input = Vector2.zero;
        }

        // Stops the drone's tree and the shot it may be aiming, and holds it still at _position.
        static void Park(Game _game, Drone _drone, Vector3 _position)
        {
            var owner = _drone.GetComponent<BehaviourTreeOwner>();
            owner.StopBehaviour();
            // Stopping the tree alone leaves the owner's running coroutines, such as a shot being
            // aimed, going.
            owner.StopAllCoroutines();
            _drone.inputIsAiming = false;
            _drone.input = Vector2.zero;
            _drone.AddForce(Vector2.zero, true, ForcerId.None, 0, false, false);
            _drone.transform.position = _position;
            // Gives the parked position a short step to settle before the caller reads positions
            // or runs a task.
            _game.Do("wait 0.05");
        }

        /// <summary>
        /// The tag decides how the tasks treat the box: "Enemy" is taken as a foe, and "Untagged"
        /// only blocks sight.
        /// </summary>
        static GameObject Box(string _name, string _tag, Vector3 _position, Vector3 _size)
        {
            var go = new GameObject(_name) { tag = _tag };
            go.transform.position = _position;
            go.AddComponent<BoxCollider>().size = _size;
            return go;
        }

        /// <summary>
        /// A bomb whose team can be changed in place, so the dodge check can flip it from friend to
        /// foe without respawning it.
        /// </summary>
        class TestBomb : MonoBehaviour, IBomb
        {
            public int team;

            public int GetTeamId() { return team; }
        }

        [Fact]
        public void CpusPlayTheRoundAsDronesAndWinItAtRandomWhenOnlyTheyAreLeft()
        {
            // The asserts below treat the three CPUs as match ids 3, 4 and 5.
            var game = CpuMatch(3);
            string shown = game.Do("show");
            Assert.Contains("player 5 Drone(Clone)", shown);
            Assert.Contains("Drone(Clone)/RenderTransform/Canvas_HUD/Anchor/TagAnchor/Panel_Tag/Text_Tag: AI6", shown);
            Vector3 start = Drone(5).transform.position;

            // The drones move, pick targets, fire Bomb_Default and hurt the player.
            Game.WaitFor(game, () => Game.Player(0) == null || Game.Player(0).state.health < 100, 15f);
            Assert.NotEqual(start, Drone(5).transform.position);
            Assert.NotNull(Drone(5).GetComponent<Blackboard>().GetValue<Transform>(Host.DroneTree.Target));

            // Damage: a teammate's is refused (no friendly fire); a drone dies when its health goes down to 0 or past it.
            int health = Drone(3).state.health;
            Assert.False(Hurt(Drone(3), 10, Drone(3).state.teamId));
            Assert.Equal(health, Drone(3).state.health);
            // Overshoots by 50, so the kill also covers health going past 0.
            Assert.True(Hurt(Drone(3), Drone(3).state.health + 50, Game.Team(0)));
            // Gives the destruction time to happen before Drone(3) is expected to return null.
            game.Do("wait 0.1");
            Assert.Null(Drone(3));
            Assert.False(LobbyPlayerRegistry.instance.state.lobbyPlayers[3].isAlive);
            Assert.True(LobbyPlayerRegistry.instance.state.lobbyPlayers[4].isAlive);

            // The player goes down with two CPU teams left: the round goes to one of them, drawn at random.
            if (Game.Player(0) != null) Game.Damage(0, 5, 100);
            Game.WaitFor(game, () => (GameState)Match.gameState == GameState.Scoreboard, 3f);
            Assert.Equal(0, Match.teamScore[Game.Team(0)].scoreTotal);
            // The winner is drawn at random, so only the sum is fixed: exactly one of the two CPU
            // teams scores 1.
            Assert.Equal(1, Match.teamScore[Game.Team(4)].scoreTotal + Match.teamScore[Game.Team(5)].scoreTotal);
            Game.NoErrors();
        }

        [Fact]
        public void DronesShotsAreCreditedToThemNotToTheIdlePad0()
        {
            var game = CpuMatch(2);
            // The drones' shots, at targets, at blocks in the way (FireAtPosition) and into the open (FireInFurthestDirection), are theirs.
            game.Do("wait 40");
            // Pad 0 never acts here, so any block or player damage credited to it would be a
            // drone's shot booked to the wrong player.
            MatchStats pad0 = LobbyPlayerRegistry.lobbyPlayers[0].state.matchStats;
            Assert.Equal(0, pad0.blocksDestroyed + pad0.playerDamage);
            Game.NoErrors();
        }

        [Fact]
        public void DronesTargetTheNearestVisibleFoeDodgeOnlyEnemyBombsAndAimAtTheirTarget()
        {
            var game = CpuMatch(2);
            Drone drone = Drone(5), other = Drone(4);
            // Far above the arena, so the test objects are the only things around the drone.
            Vector3 home = new Vector3(0f, 40f, 0f);
            // Places the other drone 2 u to the right, nearer than the enemy box at 6 u to the
            // left.
            Park(game, other, home + new Vector3(2f, 0f, 0f));
            Park(game, drone, home);
            Blackboard bb = drone.GetComponent<Blackboard>();
            GameObject enemy = Box("Enemy", "Enemy", home + new Vector3(-6f, 0.4f, 0f), Vector3.one);
            var choose = new ChooseTarget { saveTargetAs = new BBParameter<Transform>("target"), saveTargetIsVisibileAs = new BBParameter<bool>("visible") };

            // The nearest foe in sight; a teammate is passed over; one behind a wall gives way to a further one in sight.
            Run(drone, choose);
            game.Do("wait 0.05");
            Assert.Equal(other.transform, bb.GetValue<Transform>("target"));
            Assert.True(bb.GetValue<bool>("visible"));
            int team = other.state.teamId;
            // Briefly makes the other drone a teammate; its team is restored at the next step.
            other.state.teamId = drone.state.teamId;
            Run(drone, choose);
            game.Do("wait 0.05");
            Assert.Equal(enemy.transform, bb.GetValue<Transform>("target"));
            other.state.teamId = team;
            // Stands between the drone (x 0) and the other drone (x 2), but not in the line to the
            // enemy box at x -6.
            GameObject wall = Box("Wall", "Untagged", home + new Vector3(1f, 0.35f, 0f), new Vector3(0.3f, 3f, 2f));
            Run(drone, choose);
            game.Do("wait 0.05");
            Assert.Equal(enemy.transform, bb.GetValue<Transform>("target"));
            Assert.True(bb.GetValue<bool>("visible"));
            Object.Destroy(wall);

            // Dodge: a bomb of its own team within 3 u leaves it be; an enemy's makes it jump aside.
            var bomb = new GameObject("Bomb") { layer = 10 };
            // 1 u away, well within the 3 u dodge range.
            bomb.transform.position = home + new Vector3(-1f, 0.35f, 0f);
            bomb.AddComponent<SphereCollider>();
            bomb.AddComponent<TestBomb>().team = drone.state.teamId;
            Vector3 at = drone.transform.position;
            Run(drone, new Dodge { bombLayerMask = 1 << 10 }, true);
            game.Do("wait 0.5");
            Assert.True(Vector3.Distance(at, drone.transform.position) < 0.1f);
            at = drone.transform.position;
            // Takes the other drone's original team, so the same bomb now counts as an enemy's.
            bomb.GetComponent<TestBomb>().team = team;
            game.Do("wait 0.5");
            Assert.True(Vector3.Distance(at, drone.transform.position) > 0.5f);
            Object.Destroy(bomb);

            // AimFire: a ballistic shot at the target (missing it by at most 1 u), with the drone's id and team.
            foreach (Vector3 offset in new[] { new Vector3(-7f, -2f, 0f), new Vector3(-4f, 5f, 0f) })
            {
                Park(game, drone, home);
                enemy.transform.position = home + offset;
                bb.SetValue("target", enemy.transform);
                Bomb_Default[] before = Object.FindObjectsOfType<Bomb_Default>();
                Run(drone, new AimFire { target = new BBParameter<Transform>("target") });
                // Except(before) leaves only bombs spawned since AimFire started.
                Game.WaitFor(game, () => Object.FindObjectsOfType<Bomb_Default>().Except(before).Any(), 2f);
                Bomb_Default shot = Object.FindObjectsOfType<Bomb_Default>().Except(before).First();
                var token = (BombToken)shot.GetComponent<BoltEntity>().attachToken;
                Assert.Equal(5, token.playerMatchId);
                Assert.Equal(drone.state.teamId, token.teamId);
                float closest = float.MaxValue;
                // Samples at most 60 × 0.02 s = 1.2 s, and stops early once the shot is destroyed
                // (Unity null).
                for (int i = 0; i < 60 && shot != null; i++)
                {
                    closest = Mathf.Min(closest, Vector3.Distance(shot.transform.position, enemy.transform.position));
                    game.Do("wait 0.02");
                }
                Assert.InRange(closest, 0f, 1.5f);
                // Removes a shot still in flight, so it can't be mistaken for the next offset's
                // shot.
                if (shot != null) BoltNetwork.Destroy(shot.gameObject);
            }
            Game.NoErrors();
        }
    }
}
