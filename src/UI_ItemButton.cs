using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace balmy
{
	/// <summary>
	/// Shop item buttons and also bomb & special buttons.
	/// </summary>
    public class UI_ItemButton : Button, ISelectHandler
    {
		[System.NonSerialized]
		public int itemId;
		Image imageIcon;
		Image imageSelected;
		Text tCount;

		public delegate void SelectDelegate(bool _selected, int _itemIndex, UI_ItemButton _itemButton);

		/// <summary>
		/// Starts as a no-op, so invoking it needs no null check. Subscribers add with +=;
		/// assigning null would make selection throw.
		/// </summary>
		public SelectDelegate SelectedEvent = (bool a, int b, UI_ItemButton c) =>
        {
			// This is an empty anonymous event.
			// Prevents the need to check if an event is null.
		};


		protected override void Awake()
		{
			base.Awake();
		}


		/// <summary>
		/// Awake does not fetch these children. This must run before the button is disabled,
		/// selected, counted or toggled.
		/// </summary>
		public void Init()
		{
			imageIcon = transform.Find("Image_Button").GetComponent<Image>();
			imageSelected = transform.Find("Image_Selected").GetComponent<Image>();
			tCount = transform.Find("T_Count").GetComponent<Text>();
		}


        protected override void Start()
		{
			base.Start();
		}


		protected override void OnDisable()
		{
			base.OnDisable();
			// Hides the selection marker whenever the button is disabled, including by
			// SetEnabled(false).
			imageSelected.enabled = false;
		}


        /// <summary>
        /// Run this code when this button is selected.
        /// </summary>
        /// <param name="eventData"></param>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            SelectedEvent(true, itemId, this);

            imageSelected.enabled = true;
        }


        /// <summary>
        /// Run this code when this button is deselected.
        /// </summary>
        /// <param name="eventData"></param>
        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            SelectedEvent(false, itemId, this);

            imageSelected.enabled = false;
        }


		public void SetEnabled(bool _enabled)
        {
            if (_enabled)
            {
                enabled = true;
                imageIcon.color = Color.white;
                tCount.enabled = true;
            }
            else
            {
                // Switching the component off also runs OnDisable, which hides the selection
                // marker.
                enabled = false;
                imageIcon.color = Color.gray;
                tCount.enabled = false;
            }
        }


		/// <summary>
		/// Set the UI number display for how many of this item are stocked.
		/// </summary>
		/// <param name="_count"></param>
		public void SetCount(int _count)
        {
			tCount.text = _count.ToString();

			// A stock of zero is shown in red.
			if (_count == 0)
            {
				tCount.color = Color.red;
            }
            else
            {
				tCount.color = new Color(239 / 255f, 235 / 255f, 239 / 255f);
            }
        }
	}
}
