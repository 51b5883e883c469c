/*
 * Shows and rebinds the input element for one action on one controller type. On enable and
 * whenever ControllerManager reports a remap, it finds the first matching binding for actionId and
 * shows it as text for keyboard and mouse, or as a sprite for a joystick. Clicking the button
 * passes that binding to ControllerManager.Remap.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;
using System.Collections;

namespace balmy
{
// ---------------------------------------------
// UI Remap Button
// ---------------------------------------------
public class UI_RemapButton : MonoBehaviour
{
	/// <summary>
	/// controllerType is cast to ControllerType; UpdateView treats 0 as keyboard, 1 as mouse and 2
	/// as joystick.
	/// </summary>
	[SerializeField] int actionId = 0;
	[SerializeField] int controllerType = 0;

	/// <summary>
	/// Binding found by the last UpdateView; when nothing matches it keeps its previous value, null
	/// at first, and ButtonHandler passes that value to Remap.
	/// </summary>
	private ActionElementMap aem;
	
	// -----------------------------------------
	// MonoBehaviour
	
	private void Awake()
	{
		GetInputComponents();
		GetViewComponents();
	}
	
	private void OnEnable()
	{
		UpdateView();
	}
	
	private void Start()
	{
		InitInput();
		
		// subscribe to events
		ControllerManager.ActionRemappedEvent += OnActionRemappedEvent;
	}

	// -----------------------------------------
	// Input
	
	private UI_Button button; // Button
	
	// get input components
	private void GetInputComponents()
	{
		button = transform.Find("Button").GetComponent<UI_Button>();
	}
	
	private void InitInput()
	{
		button.onClick.AddListener(delegate { ButtonHandler(button); });
		button.SelectedEvent += OnButtonSelected;
	}

	private IEnumerator UnselectRoutine()
	{
		yield return null;
		
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
	}
	
	private void ButtonHandler(Button target)
	{		
		AudioManager.instance.PlaySFX("sfx/UI_Select", gameObject);
		
		UI_ChangeControls.instance.lastSelected = button;
		// The clicked button is recorded on UI_ChangeControls, and the EventSystem selection is
		// cleared one frame later.
		StartCoroutine(UnselectRoutine());
		
		ControllerManager.Remap(actionId, aem, (ControllerType)controllerType, AxisRange.Full);
	}
	
	private void OnButtonSelected(bool _selected)
	{
		if(_selected)
		{
			// sound
			AudioManager.instance.PlaySFX("sfx/UI_Scroll", gameObject);
		}
	}
	
	// -----------------------------------------
	// View
	
	private Text tElement; // T_Element
	private Image imageElement; // Image_Element
	
	private void GetViewComponents()
	{
		tElement = transform.Find("T_Element").GetComponent<Text>();
		imageElement = transform.Find("Image_Element").GetComponent<Image>();
	}
	
	// -----------------------------------------
	// Events
	
	private void OnActionRemappedEvent()
	{
		UpdateView();
	}
	
	// -----------------------------------------
	// Utility
	
	private void UpdateView()
	{
		// Both views are hidden first, so nothing is shown when no binding is found or
		// controllerType is outside 0 to 2.
		tElement.text = string.Empty;
		tElement.gameObject.SetActive(false);
		
		imageElement.gameObject.SetActive(false);
		
		bool found = false;
		
		// iterate through all aem entries for us, acquire info for rebinding
		for(int i = 0; i < ControllerManager.GetAEMMap(controllerType).Count; i++)
		{
			if(ControllerManager.GetAEMMap(controllerType)[i].action.id == actionId)
			{
				if(ControllerManager.GetAEMMap(controllerType)[i].aemList.Count > 0)
				{
					if(ControllerManager.GetAEMMap(controllerType)[i].aemList[0].controllerMap.controllerType == (ControllerType)controllerType) // current controller only, otherwise we mismatch
					{
						// this is not 100% fool proof, but it should work for all cases
						aem = ControllerManager.GetAEMMap(controllerType)[i].aemList[0];
						found = true;							
						break;
					}
				}
			}
		}
		
		// got our info, display text
		if(found)
		{			
			switch(controllerType)
			{
				case 0: // keyboard
					tElement.text = aem.elementIdentifierName;
					tElement.gameObject.SetActive(true);
					break;
						
				case 1: // mouse
					tElement.text = aem.elementIdentifierName;
					tElement.gameObject.SetActive(true);
					break;
					
				case 2: // joystick
					// Joystick bindings are shown as a sprite looked up by element identifier id,
					// not by name.
					imageElement.sprite = ControllerManager.xboxButtonSpriteDict[aem.elementIdentifierId];
					imageElement.gameObject.SetActive(true);
					break;
			}
		}
	}
}
}
