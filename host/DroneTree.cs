// The drone's behaviour tree, an asset missing from the project, built in code on the NodeCanvas stand-in: the
// plainest tree that strings the game's twelve tasks together as their names and blackboard variables say. Each pass
// of the root (it repeats) first dodges the enemy bombs close by, then takes the first branch that runs:
//   attack: a target in sight: follow it (to within 5 u), face it, aim and fire at it;
//   mine:   a target behind blocks (and under 5 s of mining, Drone.miningTime): go near the block in the way, fire at it;
//   wander: no target, or mining took too long: toward the most open side, firing that way (the random-movement timer
//           resets the mining time after 5 s).
// The tasks' blackboard parameters share the variables target, targetIsVisible, destination, mineFromPosition and
// minePosition. Check stands in for NodeCanvas's stock condition tasks (CheckBoolean, CheckFloat): it succeeds when its
// test on the agent and the blackboard holds.
using System;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using UnityEngine;

namespace balmy.Host
{
    public static class DroneTree
    {
        public const string Target = "target", TargetIsVisible = "targetIsVisible", Destination = "destination";
        public const string MineFromPosition = "mineFromPosition", MinePosition = "minePosition";

        // The layer of the bombs (host/layouts/Bombs.txt) that Dodge looks for.
        const int bombLayerMask = 1 << 10;

        // How long a drone keeps moving toward its destination before it aims.
        static readonly Vector2 moveTime = new Vector2(0.5f, 1.5f);

        public class Check : ActionTask
        {
            public Func<Component, Blackboard, bool> test;

            protected override void OnExecute() { EndAction(test(agent, blackboard)); }
        }

        static BBParameter<T> Var<T>(string _name) { return new BBParameter<T>(_name); }

        static ActionNode Node(ActionTask _task) { return new ActionNode(_task); }

        public static BehaviourTree Build()
        {
            var attack = new Sequencer(
                Node(new Check { test = (a, bb) => bb.GetValue<bool>(TargetIsVisible) }),
                Node(new UpdateTargetDestination { target = Var<Transform>(Target), saveDestinationAs = Var<Vector3>(Destination) }),
                Node(new MoveToDestination { destination = Var<Vector3>(Destination) }),
                Node(new RndWait { waitTime = moveTime }),
                Node(new MoveTowardsTarget { target = Var<Transform>(Target) }),
                Node(new AimFire { target = Var<Transform>(Target) }));

            var mine = new Sequencer(
                Node(new Check { test = (a, bb) => bb.GetValue<Transform>(Target) != null && a.GetComponent<Drone>().miningTime < 5f }),
                Node(new FindMiningPosition { target = Var<Transform>(Target), mineFromPosition = Var<Vector3>(MineFromPosition), minePosition = Var<Vector3>(MinePosition) }),
                Node(new MoveToDestination { destination = Var<Vector3>(MineFromPosition) }),
                Node(new RndWait { waitTime = moveTime }),
                Node(new FireAtPosition { firePosition = Var<Vector3>(MinePosition) }));

            var wander = new Sequencer(
                Node(new StartRandomMovementTimer()),
                Node(new ChooseRandomDestination { saveDestinationAs = Var<Vector3>(Destination) }),
                Node(new MoveToDestination { destination = Var<Vector3>(Destination) }),
                Node(new RndWait { waitTime = moveTime }),
                Node(new FireInFurthestDirection()));

            var root = new Sequencer(
                Node(new Dodge { bombLayerMask = bombLayerMask }),
                new Selector(
                    new Sequencer(Node(new ChooseTarget { saveTargetAs = Var<Transform>(Target), saveTargetIsVisibileAs = Var<bool>(TargetIsVisible) }), attack),
                    mine,
                    wander));
            return new BehaviourTree(root);
        }
    }
}
