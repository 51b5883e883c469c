// Stand-in for Amplify Color's AmplifyColorEffect, a camera post effect: it only keeps its enabled flag.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
}
