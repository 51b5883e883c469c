// What the `show` command prints: the selected object, the texts of the active menus, and the active
// players with their positions and health, and the flying bombs (layer 10) with their positions.
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace balmy.Host
{
    public static class View
    {
        /// <summary>
        /// The first segment is a root's name and the rest is a Transform.Find path, as in
        /// "Canvas/Menu/Play". Roots sharing that name are tried in turn until one has the path.
        /// </summary>
        public static GameObject FindPath(string path)
        {
            string[] parts = path.Split('/', 2);
            foreach (GameObject root in Roots())
                if (root.name == parts[0])
                {
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                    if (t != null) return t.gameObject;
                }
            return null;
        }

        static GameObject[] Roots()
        {
            // Roots are the parentless transforms among those FindObjectsOfType returns.
            return Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToArray();
        }

        /// <summary>
        /// Joins names with '/' from the root down, the form FindPath and the click command take.
        /// </summary>
        public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

        public static string Show()
        {
            var text = new StringBuilder();
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            text.AppendLine("selected: " + (selected == null ? "none" : PathOf(selected.transform)));
            foreach (Selectable button in Object.FindObjectsOfType<Selectable>())
            {
                // A button's label is the first Text under it, shown in brackets only when
                // non-empty. "(off)" marks a non-interactable button.
                Text label = button.GetComponentInChildren<Text>();
                text.AppendLine("button " + PathOf(button.transform) + (label != null && label.text.Length > 0 ? " [" + label.text + "]" : "")
                    + (button.interactable ? "" : " (off)"));
            }
            foreach (Text label in Object.FindObjectsOfType<Text>())
                if (label.isActiveAndEnabled && !string.IsNullOrEmpty(label.text) && label.GetComponentInParent<Selectable>() == null)
                    text.AppendLine(PathOf(label.transform) + ": " + label.text.Replace("\n", " "));
            foreach (IPlayer player in Object.FindObjectsOfType<IPlayer>())
            {
                var behaviour = (MonoBehaviour)player;
                if (!behaviour.isActiveAndEnabled) continue;
                BoltEntity entity = player.GetEntity();
                // Health is read from the entity's drone state for a Drone, and from the game
                // player state otherwise.
                int health = behaviour is Drone ? entity.GetState<IDroneState>().health : entity.GetState<IGamePlayerState>().health;
                Vector3 p = player.GetPosition();
                text.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "player {0} {1}: position ({2:F2}, {3:F2}) health {4}", player.GetPlayerMatchId(), behaviour.name, p.x, p.y, health));
            }
            foreach (BoltEntity bomb in Object.FindObjectsOfType<BoltEntity>())
                if (bomb.gameObject.layer == 10 && bomb.gameObject.activeInHierarchy)
                    text.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "bomb {0}: position ({1:F2}, {2:F2})", bomb.name, bomb.transform.position.x, bomb.transform.position.y));
            return text.ToString();
        }
    }
}
