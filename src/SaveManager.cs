/*
 * SaveManager keeps the profile in static fields and moves it to and from SaveData.json in the
 * persistent data folder through System.Text.Json, using the private Profile class.
 * NetworkManager's startup calls Load before the settings are initialised. Load reads the file if
 * one exists, then resolves the chosen skin indices into names and paths from BomsyData; Save
 * writes the fields back. With no file, the defaults stand: the tag BOMSY, skin index 0 for each
 * kind, and only the first skin of each kind unlocked.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace balmy
{
    // The player's profile: tag, chosen skins and unlocked skins. Loaded on first use, written by Save().
    public static class SaveManager
    {
        /// <summary>
        /// The JSON keys are the names of these public get/set properties, so renaming one means
        /// values saved under the old name are no longer read.
        /// </summary>
        class Profile
        {
            public string tag { get; set; }
            public int skinBody { get; set; }
            public int skinHeadgear { get; set; }
            public int skinCannon { get; set; }
            public List<string> skinsBodyUnlocked { get; set; }
            public List<string> skinsHeadgearUnlocked { get; set; }
            public List<string> skinsCannonUnlocked { get; set; }
        }

        /// <summary>
        /// The path is rebuilt on every read from Application.persistentDataPath, a per-user
        /// writable folder.
        /// </summary>
        static string savePath { get { return Application.persistentDataPath + "/SaveData.json"; } }

        [System.NonSerialized] public static string tagSetting = "BOMSY";

        [System.NonSerialized] public static int skinBodySetting;
        [System.NonSerialized] public static string skinBodyName;
        [System.NonSerialized] public static string skinBodyPath;
        [System.NonSerialized] public static int skinHeadgearSetting;
        [System.NonSerialized] public static string skinHeadgearName;
        [System.NonSerialized] public static string skinHeadgearPath;
        [System.NonSerialized] public static int skinCannonSetting;
        [System.NonSerialized] public static string skinCannonName;
        [System.NonSerialized] public static string skinCannonPath;

        /// <summary>
        /// A fresh profile unlocks only the first body skin, that body's first headgear and the
        /// first cannon; Load replaces these lists with the ones from the file.
        /// </summary>
        [System.NonSerialized] public static List<string> skinsBodyUnlocked = new List<string>() { BomsyData.skinsBody[0].name };
        [System.NonSerialized] public static List<string> skinsHeadgearUnlocked = new List<string>() { BomsyData.skinsBody[0].headgearSet[0].name };
        [System.NonSerialized] public static List<string> skinsCannonUnlocked = new List<string>() { BomsyData.skinsCannon[0].name };

        // At the game's start.
        public static void Load()
        {
            if (File.Exists(savePath))
            {
                // Keys missing from the file deserialize to defaults, 0 for the ints and null for
                // the string and lists, and those values replace the fields as they are.
                Profile _profile = JsonSerializer.Deserialize<Profile>(File.ReadAllText(savePath));
                tagSetting = _profile.tag;
                skinBodySetting = _profile.skinBody;
                skinHeadgearSetting = _profile.skinHeadgear;
                skinCannonSetting = _profile.skinCannon;
                skinsBodyUnlocked = _profile.skinsBodyUnlocked;
                skinsHeadgearUnlocked = _profile.skinsHeadgearUnlocked;
                skinsCannonUnlocked = _profile.skinsCannonUnlocked;
            }

            // The headgear index points into the chosen body's headgearSet, so it must be valid
            // for that body; for example, body 2 with headgear 1 reads
            // skinsBody[2].headgearSet[1], and an index out of range throws.
            skinBodyName = BomsyData.skinsBody[skinBodySetting].name;
            skinBodyPath = BomsyData.skinsBody[skinBodySetting].path;
            skinHeadgearName = BomsyData.skinsBody[skinBodySetting].headgearSet[skinHeadgearSetting].name;
            skinHeadgearPath = BomsyData.skinsBody[skinBodySetting].headgearSet[skinHeadgearSetting].path;
            skinCannonName = BomsyData.skinsCannon[skinCannonSetting].name;
            skinCannonPath = BomsyData.skinsCannon[skinCannonSetting].path;
        }

        public static void Save()
        {
            Profile _profile = new Profile()
            {
                tag = tagSetting,
                skinBody = skinBodySetting,
                skinHeadgear = skinHeadgearSetting,
                skinCannon = skinCannonSetting,
                skinsBodyUnlocked = skinsBodyUnlocked,
                skinsHeadgearUnlocked = skinsHeadgearUnlocked,
                skinsCannonUnlocked = skinsCannonUnlocked
            };
            // The whole file is overwritten each time, with the unlocked lists serialized straight
            // from the live static lists.
            File.WriteAllText(savePath, JsonSerializer.Serialize(_profile));
        }
    }
}
