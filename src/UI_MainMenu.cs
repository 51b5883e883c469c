/*
 * Sets up the main menu. Awake looks up six named buttons under Panel/ButtonContainer, wires each
 * click to a handler and each selection to a scroll sound, then shows the app's version string.
 * The handlers change menu state through MenuManager, open the options overlay, start networking
 * in a chosen mode, or quit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
	public class UI_MainMenu : MonoBehaviour
	{
		private UI_Button bLocal;
		private UI_Button bOnline;
		private UI_Button bTutorial;
		private UI_Button bOptions;
		private UI_Button bAbout;
		private UI_Button bQuit;
		private Button bResetAchievements;
		
		private Text tVersion;
		
		#region Awake
		private void Awake()
		{
			ButtonsAwake();
			
			VersionAwake();
		}
		#endregion

		#region Buttons
		private void ButtonsAwake()
		{
			// If a child path is missing, Find returns null and GetComponent throws, so these
			// names must match the hierarchy.
			bLocal = transform.Find("Panel/ButtonContainer/B_Local").GetComponent<UI_Button>();
			bLocal.onClick.AddListener(() => { BLocalHandler(bLocal); } );
			bLocal.SelectedEvent += OnButtonSelected;
			
			bOnline = transform.Find("Panel/ButtonContainer/B_Online").GetComponent<UI_Button>();
			bOnline.onClick.AddListener(() => { BOnlineHandler(bOnline); } );
			bOnline.SelectedEvent += OnButtonSelected;
			
			bTutorial = transform.Find("Panel/ButtonContainer/B_Tutorial").GetComponent<UI_Button>();
			bTutorial.onClick.AddListener(() => { BTutorialHandler(bTutorial); } );
			bTutorial.SelectedEvent += OnButtonSelected;
			
			bOptions = transform.Find("Panel/ButtonContainer/B_Options").GetComponent<UI_Button>();
			bOptions.onClick.AddListener(() => { BOptionsHandler(bOptions); } );
			bOptions.SelectedEvent += OnButtonSelected;
			
			bAbout = transform.Find("Panel/ButtonContainer/B_About").GetComponent<UI_Button>();
			bAbout.onClick.AddListener(() => { BAboutHandler(bAbout); } );
			bAbout.SelectedEvent += OnButtonSelected;
			
			bQuit = transform.Find("Panel/ButtonContainer/B_Quit").GetComponent<UI_Button>();
			bQuit.onClick.AddListener(() => { BQuitHandler(bQuit); } );
			bQuit.SelectedEvent += OnButtonSelected;
		}
		
		public void OnButtonSelected(bool _selected)
		{
			// Only gaining selection plays the scroll sound, not losing it.
			if(_selected)
			{
				AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
			}
		}
		
		
		private void BLocalHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			// Local play starts networking in single-player mode instead of switching menus here.
			NetworkManager.NetworkStartup(NetworkState.SinglePlayer);
		}
		
		private void BOnlineHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			// Online only changes menu state; no network session is started here.
			MenuManager.AbsStateSwitcher(MenuAbsState.OnlineGateway);
		}
		
		private void BTutorialHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			
			//calling it to happen right away
			UI_LoadingScreen.instance.DisplayLoadingScreen(true, 0.0f);
			// The loading screen goes up first, then the menus are cleared, then networking starts
			// in Tutorial mode.
			MenuManager.AbsStateSwitcher(MenuAbsState.None);
			
			NetworkManager.NetworkStartup(NetworkState.Tutorial);
		}
		
		private void BOptionsHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			// Options opens through the overlay switcher, unlike the other buttons, which use the
			// absolute state switcher.
			MenuManager.OverlayStateSwitcher(MenuOverlayState.GameOptions);
		}
		
		private void BAboutHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			MenuManager.AbsStateSwitcher(MenuAbsState.About);
		}
		
		private void BQuitHandler(Button target)
		{
			// No sound is played because the app closes. In the Unity editor, Application.Quit
			// does nothing.
			Application.Quit();
		}
		
		private void BResetAchievementsHandler(Button target)
		{
			AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);
			SteamStatsAndAchievements.instance.ResetAchievements();
		}
		#endregion
		
		#region Version
		private void VersionAwake()
		{
			tVersion = transform.Find("Anchor_Version/T_Version").GetComponent<Text>();
			// Application.version is the version string set in the player settings.
			tVersion.text = Application.version;
		}
		#endregion
	}
}
