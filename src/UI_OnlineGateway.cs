using System.Collections;
using UnityEngine;

namespace balmy
{
	// The way into the online screens: signs the player in and opens the online options (UI_OnlineOptions' Logout
	// is the way out). The platform's sign-in itself is not rebuilt here: the player is signed in as the local profile.
	public class UI_OnlineGateway : MonoBehaviour
	{
		private void OnEnable()
		{
			StartCoroutine(SignInRoutine());
		}

		private IEnumerator SignInRoutine()
		{
			yield return null;
			if(EventManager.PlayerLoggedInEvent != null) EventManager.PlayerLoggedInEvent();
			MenuManager.AbsStateSwitcher(MenuAbsState.OnlineOptions);
		}
	}
}
