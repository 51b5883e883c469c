/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;
using balmy;

namespace balmy {
	public class Volcano_Manager : MonoBehaviour {
	}
}
