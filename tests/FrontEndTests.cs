/*
 * Drives the front end through the Game harness with text commands (click, press, axis, element,
 * wait, show), then checks menu state, audio sources, camera position, Unity quality and screen
 * settings, and the JSON files written to persistentDataPath. The constants build hierarchy paths,
 * and the same strings are matched in click commands and in the lines of show output. Each test
 * starts from a new Game, and the waits between commands give transitions time to finish before
 * the asserts. UserSettings.json and SaveData.json are read back or rewritten on disk, so values
 * one test saves are what the next start loads.
 */
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace balmy.Tests
{
    // The front end: main menu, menu router, global menu, game options and settings,
    // controls, profile and preview, performance stats; then the rules they rest on.
    public class FrontEndTests
    {
        /// <summary>
        /// Prefixes into the scene hierarchy, joined with child names. Prefixes that name an
        /// overlay keep a trailing slash, so TrimEnd('/') is applied wherever the overlay object
        /// itself is meant.
        /// </summary>
        const string Menus = "MenuManager/AbsoluteMenus/";
        const string MainMenu = Menus + "MainMenu/Panel/ButtonContainer/";
        const string Options = "MenuManager/OverlayMenus/GameOptions/";
        const string Left = Options + "Content/Panel/Panel_Left/";
        const string Mid = Options + "Content/Panel/Panel_Mid/";
        const string Right = Options + "Content/Panel/Panel_Right/";
        const string Remaps = "MenuManager/OverlayMenus/ChangeControls/Panel/";
        const string Profile = "MenuManager/OverlayMenus/ProfileOptions/";
        const string ProfileList = Profile + "Panel_Main/Panel_Content/Panel_Options/ScrollView/Viewport/Content/";
        const string Global = "GlobalMenu/Menu/ButtonContainer/";

        /// <summary>
        /// The first line of show output is the selection, compared as "selected: &lt;path&gt;" or
        /// "selected: none".
        /// </summary>
        static string Selected(Game _game)
        {
            return _game.Do("show").Split('\n')[0];
        }

        /// <summary>
        /// Reads the whole settings file as raw text so tests can match exact "key": value
        /// substrings; File.ReadAllText throws if the file does not exist.
        /// </summary>
        static string Settings() { return File.ReadAllText(Application.persistentDataPath + "/UserSettings.json"); }

        /// <summary>
        /// One step down on the pad's vertical UI axis: push to -1, wait, then return to 0 and
        /// wait, so a following Down starts again from rest.
        /// </summary>
        static string[] Down(int _pad) { return new[] { "axis " + _pad + " UIVertical -1", "wait 0.1", "axis " + _pad + " UIVertical 0", "wait 0.1" }; }

        /// <summary>
        /// Names of the direct children of AbsoluteMenus whose own activeSelf is set, in hierarchy
        /// order; the router tests expect exactly one name.
        /// </summary>
        static string[] ActiveMenus()
        {
            return Game.Object(Menus.TrimEnd('/')).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
        }

        /// <summary>
        /// The first looping AudioSource on AudioManager is taken as the music; First throws if no
        /// source loops.
        /// </summary>
        static AudioSource Music()
        {
            return Game.Object("AudioManager").GetComponents<AudioSource>().First(s => s.loop);
        }

        [Fact]
        public void MainMenuShowsTheVersionAndItsButtonsOpenTheirScreens()
        {
            var game = new Game();
            // The version label must carry Application.version exactly, prefixed by its full path
            // in the show line.
            Assert.Contains(Menus + "MainMenu/Anchor_Version/T_Version: " + Application.version, game.Do("show"));

            game.Do("click " + MainMenu + "B_Options", "wait 0.5");
            Assert.True(Game.Active(Options.TrimEnd('/')));
            game.Do("press 0 Back", "wait 0.5");
            Assert.False(Game.Active(Options.TrimEnd('/')));

            game.Do("click " + MainMenu + "B_About", "wait 0.2");
            Assert.True(Game.Active(Menus + "About"));
            Assert.False(Game.Active(Menus + "MainMenu"));
            Assert.Contains(Menus + "MainMenu/Anchor_Version/T_Version", game.Do("press 0 Back", "wait 0.2", "show"));
            Game.NoErrors();

            // Online, Local and Tutorial each leave the main menu, so each is checked from a new
            // Game.
            game = new Game();
            game.Do("click " + MainMenu + "B_Online", "wait 0.2");
            Assert.Equal(MenuAbsState.OnlineOptions, MenuManager.absState);

            game = new Game();
            game.Do("click " + MainMenu + "B_Local", "wait 0.5");
            Assert.Equal(NetworkState.SinglePlayer, NetworkManager.NetworkState);
            Assert.True(Game.Active(Menus + "LocalLobby"));

            game = new Game();
            // No wait follows: the network state and the loading screen are checked right after
            // the click.
            game.Do("click " + MainMenu + "B_Tutorial");
            Assert.Equal(NetworkState.Tutorial, NetworkManager.NetworkState);
            Assert.True(Game.Active("LoadingScreen/Panel"));
            Assert.False(Game.Active(Menus + "MainMenu"));
            Game.NoErrors();
        }

        // One absolute menu, the overlay over it (its sound on the SFX channel), the selection back on close, camera (its y clamped to 2.6 when zoomed in) and music per state.
        [Fact]
        public void MenuRouterShowsOneMenuRestoresTheSelectionAndMovesCameraAndMusic()
        {
            var game = new Game();
            game.Do("wait 2");
            Assert.Equal(new[] { "MainMenu" }, ActiveMenus());
            Assert.Equal("menu_main", Music().clip.name);
            Assert.True(Music().isPlaying);
            // Main-menu camera is expected within 0.5 units of (0, 0, -55).
            Assert.True(Vector3.Distance(new Vector3(0f, 0f, -55f), Game.Object("Camera").transform.position) < 0.5f);

            game.Do("click " + MainMenu + "B_Options");
            // Single demands exactly one UI_Next source; it is checked before the 0.5 s wait so
            // the click sound is still playing.
            AudioSource _sfx = Game.Object("AudioManager").GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == "UI_Next");
            Assert.True(_sfx.isPlaying);
            Assert.Equal("SFX", _sfx.outputAudioMixerGroup.name);
            game.Do("wait 0.5");
            Assert.Equal(MenuOverlayState.GameOptions, MenuManager.overlayState);
            // Opening the options puts the selection on the resolution row first.
            Assert.Equal("selected: " + Left + "SB_Resolution", Selected(game));
            game.Do("press 0 Back", "wait 0.5");
            Assert.Equal(MenuOverlayState.None, MenuManager.overlayState);
            Assert.Equal("selected: " + MainMenu + "B_Options", Selected(game));
            // Reopening 0.2 s after a close still plays UI_Next, checked 0.4 s later.
            game.Do("click " + MainMenu + "B_Options", "wait 0.5", "press 0 Back", "wait 0.2", "click " + MainMenu + "B_Options", "wait 0.4");
            Assert.Contains(Game.Object("AudioManager").GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "UI_Next" && s.isPlaying);
            game.Do("press 0 Back", "wait 0.5");

            game.Do("click " + MainMenu + "B_Local", "wait 2.5");
            Assert.Equal(new[] { "LocalLobby" }, ActiveMenus());
            Assert.Equal("menu_pause_master", Music().clip.name);
            // Lobby camera is expected within 0.5 units of (-3.25, -2.6, -35).
            Assert.True(Vector3.Distance(new Vector3(-3.25f, -2.6f, -35f), Game.Object("Camera").transform.position) < 0.5f);
            Game.NoErrors();
        }

        [Fact]
        public void GlobalMenuOpensClosesAndOpensOptionsProfileAndQuit()
        {
            var game = new Game();
            game.Do("press 0 GlobalMenu", "wait 0.2");
            Assert.True(UI_GlobalMenu.isOpen);
            Assert.Equal("selected: " + Global + "B_GameOptions", Selected(game));
            // Closing after a 1 s wait must not leave UI_Scroll playing 0.05 s later; the menu
            // counts as closed only after 0.25 s more.
            game.Do("wait 1", "press 0 GlobalMenu", "wait 0.05");
            Assert.DoesNotContain(Game.Object("AudioManager").GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "UI_Scroll" && s.isPlaying);
            game.Do("wait 0.25");
            Assert.False(UI_GlobalMenu.isOpen);

            game.Do("press 0 GlobalMenu", "wait 0.2", "click " + Global + "B_GameOptions", "wait 0.3");
            Assert.False(UI_GlobalMenu.isOpen);
            Assert.True(Game.Active(Options.TrimEnd('/')));
            game.Do("press 0 Back", "wait 0.5");
            // Options opened from the global menu leave nothing selected on Back, unlike opening
            // from the main menu.
            Assert.Equal("selected: none", Selected(game));
            // Options are reopened here so the next check shows Profile, from the global menu,
            // replacing an open overlay.
            game.Do("click " + MainMenu + "B_Options", "wait 0.5");

            game.Do("press 0 GlobalMenu", "wait 0.2", "click " + Global + "B_Profile", "wait 0.3");
            Assert.True(Game.Active(Profile.TrimEnd('/')));
            Assert.False(Game.Active(Options.TrimEnd('/')));

            game.Do("click " + Global + "B_Quit");
            // Quit is observed through Engine.quitRequested.
            Assert.True(Engine.quitRequested);
            Game.NoErrors();
        }

        // Each option changes its setting, takes effect and is saved.
        [Fact]
        public void GameOptionsChangeApplyAndSaveEachSetting()
        {
            var game = new Game();
            var performanceStats = Game.Object("PerformanceStats/Anchor_TopLeft/Container");
            game.Do("click " + MainMenu + "B_Options", "wait 0.5");
            // Master volume starts at 5 (see the defaults test); two SliderRight steps give 7,
            // shown as 70%.
            game.Do("click " + Mid + "SB_MasterVolume", "press 0 SliderRight", "wait 0.1", "press 0 SliderRight", "wait 0.1");
            // VSync starts off by default, so one SliderLeft turns it on: vSyncCount 1 and
            // "VSync": true.
            game.Do("click " + Left + "SB_VSync", "press 0 SliderLeft");
            game.Do("click " + Left + "SB_Shadows", "press 0 SliderRight");
            game.Do("click " + Left + "SB_Bloom", "press 0 SliderRight");
            game.Do("click " + Mid + "SB_PerformanceStats", "press 0 SliderRight");
            game.Do("click " + Right + "SB_MouseAim", "press 0 SliderRight");
            game.Do("click " + Right + "SB_MouseAimColor", "press 0 SliderRight");
            game.Do("click " + Right + "SB_TagFFA", "press 0 SliderRight");
            game.Do("click " + Right + "SB_TagTeams", "press 0 SliderLeft");
            // Resolution and window mode are staged here; fullScreen stays true until
            // B_ApplyResolution is clicked.
            game.Do("click " + Left + "SB_Resolution", "press 0 SliderLeft", "click " + Left + "SB_WindowMode", "press 0 SliderRight");
            Assert.True(Screen.fullScreen);
            game.Do("click " + Left + "B_ApplyResolution", "wait 0.1");

            Assert.Contains("SB_MasterVolume [70%]", game.Do("show"));
            Assert.True(Resources.Load<UnityEngine.Audio.AudioMixerGroup>("mixers/Master").audioMixer.GetFloat("MasterVolume", out float _db));
            // Expected mixer level is 0.925 * 80 - 80 = -6 dB, compared to 3 decimal places.
            Assert.Equal(0.925f * 80f - 80f, _db, 3);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            Assert.False(SettingsManager.bloomEnabled);
            Assert.False(performanceStats.activeSelf);
            Assert.Equal(1, SettingsManager.mouseControlScheme);
            Assert.Equal(Color.black, Game.Object("MouseJoystick/Image_Joystick").GetComponent<Image>().color);
            Assert.Equal(1600, Screen.width);
            Assert.False(Screen.fullScreen);
            // Setting a resolution directly with false keeps the window mode.
            SettingsManager.SetResolution(2, false);
            Assert.False(Screen.fullScreen);
            string _saved = Settings();
            // Matches depend on the file's exact formatting: a space after each colon and the
            // lowercase key "performancestats".
            foreach (string _pair in new[] { "\"VolumeMaster\": 7", "\"VSync\": true", "\"Shadows\": false", "\"Bloom\": false", "\"performancestats\": false",
                "\"MouseControlScheme\": 1", "\"MouseJoystickColor\": 1", "\"TagVisibilityFFA\": 2", "\"TagVisibilityTeams\": 0", "\"WindowMode\": 1" })
                Assert.Contains(_pair, _saved);
            Game.NoErrors();
        }

        // The next start reads the file back and applies it; the options show it.
        [Fact]
        public void SettingsAreReadBackOnTheNextStart()
        {
            var game = new Game();
            // Each Replace only takes effect if the saved text holds that exact default pair;
            // otherwise the file keeps its value and the later asserts fail.
            File.WriteAllText(Application.persistentDataPath + "/UserSettings.json", Settings().Replace("\"VolumeMusic\": 10", "\"VolumeMusic\": 3")
                .Replace("\"Shadows\": true", "\"Shadows\": false").Replace("\"performancestats\": true", "\"performancestats\": false").Replace("\"WindowMode\": 0", "\"WindowMode\": 1"));
            // Quitting ends this session; a new Session(0) starts again and loads the edited file.
            game.session.Execute("quit");
            var next = new balmy.Host.Session(0);
            next.Execute("wait 0.2");
            Assert.Equal(3, SettingsManager.volumeMusicSetting);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            Assert.False(Game.Active("PerformanceStats/Anchor_TopLeft/Container"));
            next.Execute("click " + MainMenu + "B_Options");
            next.Execute("wait 0.2");
            // Music volume 3 read from the file is shown as 30%.
            Assert.Contains("SB_MusicVolume [30%]", next.Execute("show"));
            Assert.Contains("SB_Shadows [DISABLED]", next.Execute("show"));
            Assert.Contains("SB_WindowMode [WINDOWED]", next.Execute("show"));
            Game.NoErrors();
        }

        // The controller map opens and Back closes it; a remap binds the next element pressed; reset puts the defaults back.
        [Fact]
        public void ControlsRemapAnActionAndResetToDefaults()
        {
            var game = new Game();
            game.Do("click " + MainMenu + "B_Options", "wait 0.5", "click " + Right + "B_ControllerMap", "wait 0.2");
            Assert.Equal(MenuOverlayState.JoystickMap, MenuManager.overlayState);
            Assert.True(Game.Active("MenuManager/OverlayMenus/JoystickMap"));
            game.Do("press 0 Back", "wait 0.5");
            Assert.Equal("selected: " + Right + "B_ControllerMap", Selected(game));

            game.Do("click " + Right + "B_ChangeControls", "wait 0.2");
            Assert.StartsWith("selected: " + Remaps, Selected(game));
            Assert.Contains(Remaps + "Keyboard/R_Jump/T_Element: Space", game.Do("show"));
            // Clicking a row's button waits for an input; "element 0 Keyboard U" supplies U, the
            // row text updates and the selection returns to that button.
            game.Do("click " + Remaps + "Keyboard/R_Jump/Button", "wait 0.1", "element 0 Keyboard U", "wait 0.2");
            Assert.Contains(Remaps + "Keyboard/R_Jump/T_Element: U", game.Do("show"));
            Assert.Equal("selected: " + Remaps + "Keyboard/R_Jump/Button", Selected(game));
            game.Do("click " + Remaps + "Joystick/R_Fire/Button", "wait 0.1", "element 0 Joystick X", "wait 0.2");
            // A joystick binding is shown as a sprite named after the element, not as text.
            Assert.Equal("X", Game.Object(Remaps + "Joystick/R_Fire/Image_Element").GetComponent<Image>().sprite.name);

            game.Do("press 0 Back", "wait 0.3");
            Assert.Equal(MenuOverlayState.GameOptions, MenuManager.overlayState);
            // Reset and reopen: the keyboard jump is Space and the joystick fire is Right Trigger
            // again.
            game.Do("click " + Right + "B_ResetControls", "click " + Right + "B_ChangeControls", "wait 0.2");
            Assert.Contains(Remaps + "Keyboard/R_Jump/T_Element: Space", game.Do("show"));
            Assert.Equal("Right Trigger", Game.Object(Remaps + "Joystick/R_Fire/Image_Element").GetComponent<Image>().sprite.name);
            // Two Backs leave the remap screen and then the options, and the selection returns to
            // B_Options on the main menu.
            game.Do("press 0 Back", "wait 0.3", "press 0 Back", "wait 0.5");
            Assert.Equal("selected: " + MainMenu + "B_Options", Selected(game));
            Game.NoErrors();
        }

        // The profile's lists, a locked skin refused, cannon and tag chosen and saved, shown on the preview.
        [Fact]
        public void ProfileChoosesCannonAndTagRefusesALockedSkinAndSaves()
        {
            var game = new Game();
            // Blaster is unlocked before the profile opens so it can be chosen; the Robo skin
            // stays locked.
            SaveManager.skinsCannonUnlocked.Add("Blaster");
            game.Do("press 0 GlobalMenu", "wait 0.2", "click " + Global + "B_Profile", "wait 0.3");
            var preview = Object.FindObjectsOfType<UI_PlayerPreview>().Single();
            // The preview sits at (-10, -100, 0) and its camera renders into
            // RT_ProfilePlayerPreview.
            Assert.Equal(new Vector3(-10f, -100f, 0f), preview.transform.position);
            Assert.Equal("RT_ProfilePlayerPreview", preview.GetComponentInChildren<Camera>().targetTexture.name);
            Assert.Equal("mesh_char01", Body(preview).sharedMesh.name);

            // SKIN: down to Robo (locked): the preview shows it, Select keeps the list open and the skin unchosen.
            game.Do("press 0 Select", "wait 0.1");
            // Select opened the SKIN list; one Down moves onto the second skin, and the preview
            // shows mesh_char02 before anything is chosen.
            game.Do(Down(0));
            Assert.Equal("mesh_char02", Body(preview).sharedMesh.name);
            game.Do("press 0 Select", "wait 0.1");
            Assert.True(Game.Active(ProfileList + "SkinContainer"));
            Assert.Equal(0, SaveManager.skinBodySetting);
            game.Do("press 0 Back", "wait 0.1");
            Assert.True(Game.Active(ProfileList + "TopLevelContainer"));
            Assert.Equal("mesh_char01", Body(preview).sharedMesh.name);

            // CANNON: down to Blaster (unlocked), Select.
            game.Do(Down(0)); game.Do(Down(0));
            game.Do("press 0 Select", "wait 0.1");
            game.Do(Down(0));
            game.Do("press 0 Select", "wait 0.1");
            Assert.Equal("Blaster", SaveManager.skinCannonName);
            Assert.Equal("mesh_cannon02", preview.transform.Find("visual/cannon").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);
            Assert.Contains("[CANNON: Blaster]", game.Do("show"));

            // TAG (back at the top of the list after a choice): the keyboard types "AB", StartMenu accepts.
            game.Do(Down(0)); game.Do(Down(0)); game.Do(Down(0));
            game.Do("press 0 Select", "wait 0.1", "press 0 Select", "wait 0.1", "axis 0 UIHorizontal 1", "wait 0.1", "axis 0 UIHorizontal 0",
                "press 0 Select", "wait 0.1", "press 0 StartMenu", "wait 0.2");
            Assert.Equal("AB", SaveManager.tagSetting);
            Assert.Contains("[TAG: AB]", game.Do("show"));
            // SaveData.json is matched without spaces after the colons, unlike UserSettings.json;
            // the cannon is saved as index 1.
            string _saved = File.ReadAllText(Application.persistentDataPath + "/SaveData.json");
            Assert.Contains("\"tag\":\"AB\"", _saved);
            Assert.Contains("\"skinCannon\":1", _saved);

            // PreviewH turns the preview; closing the profile destroys it.
            game.Do("axis 0 PreviewH 1", "wait 0.5", "axis 0 PreviewH 0");
            // Turning is checked on the visual child's local rotation.
            Assert.NotEqual(Quaternion.identity, preview.transform.Find("visual").localRotation);
            game.Do("click " + Profile + "Navigation/Anchor/Nav_Close", "wait 0.1");
            // Comparing with == uses Unity's overloaded equality, which is true for a destroyed
            // object; Assert.Null would check only the C# reference.
            Assert.True(preview == null);
            Game.NoErrors();
        }

        /// <summary>
        /// Body mesh of the preview, used to tell which skin it shows.
        /// </summary>
        static SkinnedMeshRenderer Body(UI_PlayerPreview _preview) { return _preview.transform.Find("visual/body").GetComponent<SkinnedMeshRenderer>(); }

        // FPS shows while enabled; with no remote peer the ping line keeps its blank text and the host ping reads 0.
        [Fact]
        public void PerformanceStatsShowFpsAndNoPingWithoutAPeer()
        {
            var game = new Game();
            game.Do("wait 5.5");
            string _shown = game.Do("show");
            // After 5.5 s the FPS line reads 60.
            Assert.Contains("PerformanceStats/Anchor_TopLeft/Container/FPS/T_FPS: FPS: 60", _shown);
            // No T_PNG line appears at all in the show output.
            Assert.DoesNotContain("T_PNG", _shown);
            Assert.Contains("PerformanceStats/Anchor_TopLeft/Container/HSTPNG/T_HSTPNG: HST PNG: 0", _shown);
            Game.NoErrors();
        }

        // Settings rules: no file gets the defaults and writes them; a partial file gets the defaults for its missing keys and is re-saved.
        [Fact]
        public void SettingsDefaultsForAMissingOrPartialFile()
        {
            var game = new Game();
            // A new Game with no settings file has written the defaults, matched here.
            string _defaults = Settings();
            foreach (string _pair in new[] { "\"VolumeMaster\": 5", "\"VSync\": false", "\"Bloom\": true", "\"performancestats\": true" })
                Assert.Contains(_pair, _defaults);

            // The partial file holds only two keys. SFX volume is set to 4 in memory first, so
            // Init has to replace it with the default 10 rather than keep it.
            File.WriteAllText(Application.persistentDataPath + "/UserSettings.json", "{ \"VolumeMaster\": 2, \"VSync\": true }");
            SettingsManager.volumeSFXSetting = 4;
            SettingsManager.Init();
            Assert.Equal(2, SettingsManager.volumeMasterSetting);
            Assert.True(SettingsManager.vSyncEnabled);
            Assert.Equal(10, SettingsManager.volumeSFXSetting);
            Assert.Contains("\"VolumeSFX\": 10", Settings());
            Assert.Contains("\"TagVisibilityTeams\": 1", Settings());
            Assert.Contains("\"VolumeMaster\": 2", Settings());
            Game.NoErrors();
        }

        // The virtual keyboard: at most the given length, Back deletes then cancels, StartMenu needs some text.
        [Fact]
        public void VirtualKeyboardKeepsItsLengthLimitAndCancels()
        {
            var game = new Game();
            var results = new System.Collections.Generic.List<string>();
            UI_VirtualKeyboard.instance.VirtualKeyboardSubmitEvent = (_id, _submitted, _text) => results.Add(_submitted + ":" + _text);
            // An empty starting text with "NAME" shown in its place and a limit of 2; the submit
            // handler records each result as submitted:text.
            UI_VirtualKeyboard.instance.OpenKeyboard(7, string.Empty, "NAME", 2, false, true, 0);
            // StartMenu with no text typed leaves the keyboard open.
            game.Do("wait 0.1", "press 0 StartMenu", "wait 0.1");
            Assert.True(UI_VirtualKeyboard.isOpen);
            // Three Selects type only two characters because of the limit.
            game.Do("press 0 Select", "wait 0.1", "press 0 Select", "wait 0.1", "press 0 Select", "wait 0.1");
            Assert.Contains("VirtualKeyboard/Panel/T_Text: AA", game.Do("show"));
            // Two Backs delete both characters, and the text shows NAME again.
            game.Do("press 0 Back", "wait 0.1", "press 0 Back", "wait 0.1");
            Assert.Contains("VirtualKeyboard/Panel/T_Text: NAME", game.Do("show"));
            game.Do("press 0 Back", "wait 0.1");
            Assert.False(UI_VirtualKeyboard.isOpen);
            // The third Back closes the keyboard and submits once, with false and empty text.
            Assert.Equal(new[] { "False:" }, results);
            Game.NoErrors();
        }
    }
}
