/*
 * Records random skin unlocks and shows them one at a time. The static GiftboxPickup picks a
 * category and an index, and UnlockSkin adds the skin name to SaveManager's unlocked list, saving
 * only when it is new. Every pickup, new or not, goes into the static giftboxQueue as a type/skin
 * pair. Opening the panel dequeues the first pair into the two Text fields; Next shows the
 * following pair or, once the queue is empty, closes the overlay and raises SkinUnlockedEvent. The
 * queue and text references are static, so pickups can be queued while the panel is inactive, but
 * showing them needs the panel to have run Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_Giftbox : MonoBehaviour
    {
        //General
        [System.NonSerialized]
        public static UI_Giftbox instance = null;

        //References
        private UI_Button bNavNext;
        [System.NonSerialized]
        public static Queue<GiftboxPickupInfo> giftboxQueue = new Queue<GiftboxPickupInfo>();
        /// <summary>
        /// Static text targets, filled by PromptAwake and written by the static UpdatePrompt.
        /// </summary>
        private static Text tMessage;
        private static Text tSkin;



        //-----------------------------------------------------------------------------
        //  Start / Update
        //-----------------------------------------------------------------------------
        private void Awake()
        {
            instance = this;

            NavigationAwake();
            PromptAwake();
        }



        private void OnEnable()
        {
            // Shows the first queued pickup each time the panel opens, which expects at least one
            // entry. Queue.Dequeue throws InvalidOperationException on an empty queue. Awake runs
            // before this, so the Text references are set.
            UpdatePrompt();
        }



        private void Start()
        {
            NavigationStart();
        }



        //-----------------------------------------------------------------------------
        //  Navigation / Nav_Next
        //-----------------------------------------------------------------------------
        private void NavigationAwake()
        {
            //References
            bNavNext = transform.Find("Navigation/Anchor/Nav_Next").gameObject.GetComponent<UI_Button>();
        }



        private void NavigationStart()
        {
            //Button Listeners
            bNavNext.onClick.AddListener(() => { NavNextHandler(bNavNext); });
        }



        private void NavNextHandler(Button target)
        {
            NavNext();
        }

        private void NavNext()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Next", gameObject);

            //Continue to next giftbox, or exit
            if (giftboxQueue.Count > 0)
                UpdatePrompt();
            else
            {
                //Close Giftbox
                MenuManager.OverlayStateSwitcher(MenuOverlayState.None);
                //Event
                if (EventManager.SkinUnlockedEvent != null)
                    EventManager.SkinUnlockedEvent();
            }
        }



        //-----------------------------------------------------------------------------
        //  OpenGiftBox
        //-----------------------------------------------------------------------------
        public static void GiftboxPickup()
        {
            //Get Random Reward
            switch (Random.Range(0, 3))
            {
                //Skin Body Type
                case 0:
                    int skinBodyRandom = Random.Range(0, BomsyData.skinsBody.Length);
                    UnlockSkin(0, skinBodyRandom);
                    break;
                //Skin Head Type
                case 1:
                    // The head index comes from skinsBody[0].headgearSet, the same set UnlockSkin
                    // reads for type 1.
                    int skinHeadRandom = Random.Range(0, BomsyData.skinsBody[0].headgearSet.Length); //All /skinsBody[0]/ headgear are unlockable
                    UnlockSkin(1, skinHeadRandom);
                    break;
                //Skin Cannon Type
                case 2:
                    int skinCannonRandom = Random.Range(0, BomsyData.skinsCannon.Length);
                    UnlockSkin(2, skinCannonRandom);
                    break;
            }
        }



        /// <summary>
        /// A repeated skin is still queued and shown. Only its first unlock adds it to the save,
        /// writes the save and raises statSkinsUnlocked.
        /// </summary>
        private static void UnlockSkin(int _type, int _skin)
        {
            //Add skin to SaveManager array if not already there. Add skin to giftbox queue.
            switch (_type)
            {
                //Skin Body Type
                case 0:
                    //Add skin to queue
                    string skinNameBod = BomsyData.skinsBody[_skin].name;
                    AddSkinToQueue("SKIN", skinNameBod);
                    //Add to save if not already there, save
                    if (!SaveManager.skinsBodyUnlocked.Contains(skinNameBod))
                    {
                        SaveManager.skinsBodyUnlocked.Add(skinNameBod);
                        SaveManager.Save();

                        // Counted only inside the new-unlock branch, so repeated skins never raise
                        // the stat.
                        SteamStatsAndAchievements.instance.statSkinsUnlocked++;
                    }
                    break;
                //Skin Head Type
                case 1:
                    //Add skin to queue
                    string skinNameHead = BomsyData.skinsBody[0].headgearSet[_skin].name;
                    AddSkinToQueue("HEAD", skinNameHead);
                    //Add to save if not already there, save
                    if (!SaveManager.skinsHeadgearUnlocked.Contains(skinNameHead))
                    {
                        SaveManager.skinsHeadgearUnlocked.Add(skinNameHead);
                        SaveManager.Save();

                        SteamStatsAndAchievements.instance.statSkinsUnlocked++;
                    }
                    break;
                //Skin Cannon Type
                case 2:
                    //Add skin to queue
                    string skinNameCann = BomsyData.skinsCannon[_skin].name;
                    AddSkinToQueue("CANNON", skinNameCann);
                    //Add to save if not already there, save
                    if (!SaveManager.skinsCannonUnlocked.Contains(skinNameCann))
                    {
                        SaveManager.skinsCannonUnlocked.Add(skinNameCann);
                        SaveManager.Save();

                        SteamStatsAndAchievements.instance.statSkinsUnlocked++;
                    }
                    break;
            }
        }



        private static void AddSkinToQueue(string _typeName, string _skinName)
        {
            //Prepare info and queue it
            GiftboxPickupInfo info = new GiftboxPickupInfo();
            info.typeName = _typeName;
            info.skinName = _skinName;
            giftboxQueue.Enqueue(info);

            //Steam Achievement detection
            if (giftboxQueue.Count >= 2)
                StatsTracker.instance.AchLuckyDrawDetection();
        }



        //-----------------------------------------------------------------------------
        //  Prompt
        //-----------------------------------------------------------------------------
        private void PromptAwake()
        {
            //References
            tMessage = transform.Find("Panel/Text/T_Message").GetComponent<Text>();
            tSkin = transform.Find("Panel/Text/T_Skin").GetComponent<Text>();
        }



        /// <summary>
        /// Removes the entry it displays, so each pickup is shown exactly once and the queue
        /// shrinks by one per call.
        /// </summary>
        private static void UpdatePrompt()
        {
            GiftboxPickupInfo info = giftboxQueue.Dequeue();
            tMessage.text = string.Format("UNLOCKED {0}: ", info.typeName);
            tSkin.text = info.skinName;
        }
    }
}
