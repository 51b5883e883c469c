/*
 * Drives one lobby slot widget. Init caches its Image, its Container child, the preview RawImage
 * and the tag Text, and the public setters then change the tint, the visibility of the container,
 * the preview texture and the tag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_OnlineLobbySlot : MonoBehaviour
    {
        [System.NonSerialized]public int occupant = -1;
        [System.NonSerialized]public Image slotImage;
        private GameObject container;
        [System.NonSerialized]public bool slotEnabled;

        private RawImage riPlayerPreview;

        private Text tTag;

        public void Init()
        {
            SlotInit();
            PlayerPreviewInit();
            TagInit();
        }

        void SlotInit()
        {
            slotImage = GetComponent<Image>();
            container = transform.Find("Container").gameObject;
        }
        public void SetSlotEnabled(bool _enabled, Color _color)
        {
            slotEnabled = _enabled;

            if(_enabled)
            {
                slotImage.color = _color;
            }
            else
            {
                // A disabled slot keeps the RGB it was given but has its alpha forced to 0.25.
                // Color is a struct, so the caller's value is not changed.
                _color.a = 0.25f;
                slotImage.color = _color;
            }
        }
        public void SetSlotOccupied(bool _active)
        {
            container.SetActive(_active);
        }

        void PlayerPreviewInit()
        {
            riPlayerPreview = transform.Find("Container/RI_PlayerPreview").GetComponent<RawImage>();
        }
        public void SetPlayerPreview(int _playerMatchId)
        {
            // Appends the id to the resource path, so id 2 loads
            // "textures/RT_PlayerOptionsPreview2". The as cast leaves the texture null if the
            // asset is not a RenderTexture.
            riPlayerPreview.texture = Resources.Load("textures/RT_PlayerOptionsPreview" + _playerMatchId) as RenderTexture;
        }

        void TagInit()
        {
            tTag = transform.Find("Container/T_Tag").GetComponent<Text>();
        }
        public void SetTag(string _tag)
        {
            tTag.text = _tag;
        }
    }
}
