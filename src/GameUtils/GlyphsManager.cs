/*
 * Resolves the sprite shown for an input action of a player from Rewired's controller maps.
 * Keyboard and mouse bindings map to generic key or mouse sprites plus a localized key label.
 * Joystick bindings are matched to a serialized ControllerEntry by forced glyph name, hardware
 * GUID or platform, then looked up in that entry's GlyphEntry table and TMP sprite asset. When
 * nothing matches, or the search throws, lookups fall back to the _default entry and then to the
 * last active controller. Awake publishes the instance on GameUtil, whose reference the joystick
 * search reads.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data.Mapping;
using TMPro;
using UnityEngine;

public class GlyphsManager : MonoBehaviour
{
	private void Awake()
	{
		// The joystick loop in GetGlyph reads _controllers through this shared reference, so it
		// must point at this component.
		GameUtil.GlyphsManager = this;
	}

	public string forceGlyphUsageByName
	{
		get
		{
			return this._forceGlyphUsageByName;
		}
		set
		{
			this._forceGlyphUsageByName = value;
		}
	}

	public GlyphsManager.Glyph GetGlyph(int playerId, InputType inputType, AxisRange axisRange)
	{
		// Axis filtering is on for the Positive and Negative ranges, and the pole follows the
		// range: Negative gives Pole.Negative, anything else Pole.Positive. Map category 0 is
		// used.
		return this.GetGlyph(playerId, inputType, axisRange, axisRange > AxisRange.Full, (axisRange == AxisRange.Negative) ? Pole.Negative : Pole.Positive, 0);
	}

	/// <summary>
	/// Returns null when no controller entries are configured. The keyboard/mouse branch runs when
	/// IsPlayingWithKeyboard says so; otherwise joystick entries are searched, with fallbacks to
	/// _default and then to the last active controller.
	/// </summary>
	public GlyphsManager.Glyph GetGlyph(int playerId, InputType inputType, AxisRange axisRange, bool testAxisContribution = false, Pole axisContribution = Pole.Positive, int mapCategory = 0)
	{
		if (this._controllers == null)
		{
			return null;
		}
		Player player = ReInput.players.GetPlayer(playerId);
		Joystick joystick = null;
		// Prefers the last active controller when it is a joystick, else the player's first
		// assigned joystick.
		if (player.controllers.joystickCount > 0)
		{
			joystick = (player.controllers.GetLastActiveController() as Joystick);
			if (joystick == null)
			{
				joystick = player.controllers.Joysticks[0];
			}
		}
		ActionElementMap actionElementMap = null;
		if (this.IsPlayingWithKeyboard(playerId))
		{
			// Reset on each call and set true only when a keyboard binding exists; otherwise the
			// mouse binding is used.
			this._isKeyboardInput = false;
			ControllerMap keyboardMap = player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, mapCategory);
			ControllerMap mouseMap = player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, mapCategory);
			ActionElementMap[] buttonMaps;
			if (keyboardMap == null)
			{
				buttonMaps = null;
			}
			else
			{
				buttonMaps = keyboardMap.GetButtonMapsWithAction((int)inputType);
			}
			ActionElementMap[] keyboardMaps = buttonMaps;
			ActionElementMap[] mouseMaps = (mouseMap == null) ? null : mouseMap.GetElementMapsWithAction((int)inputType);
			// Keyboard bindings take precedence over mouse bindings for the same action.
			if (keyboardMaps != null && keyboardMaps.Length != 0)
			{
				if (testAxisContribution)
				{
					// With axis filtering, the first keyboard binding whose contribution matches
					// the requested pole is taken.
					foreach (ActionElementMap keyMap in keyboardMaps)
					{
						if (keyMap.axisContribution == axisContribution)
						{
							actionElementMap = keyMap;
							break;
						}
					}
				}
				else
				{
					actionElementMap = keyboardMaps[0];
				}
				this._isKeyboardInput = true;
			}
			else
			{
				// No keyboard or mouse binding for the action yields null.
				if (mouseMaps == null || mouseMaps.Length == 0)
				{
					return null;
				}
				actionElementMap = mouseMaps[0];
			}
			// Special keys carry their own artwork and get no text; the long key sprite gets the
			// localized name with the big-key flag; any other key gets the name on its sprite.
			if (this._isKeyboardInput)
			{
				bool isSpecialKey;
				Sprite sprite = this.SelectKeyboardButtonSprite(actionElementMap.keyCode, out isSpecialKey);
				Glyph glyph;
				if (isSpecialKey)
				{
					glyph = new Glyph(sprite, "", false);
				}
				else if (sprite == this.longKey)
				{
					glyph = new Glyph(sprite, this.GetLocalizedKeyName(actionElementMap), true);
				}
				else
				{
					glyph = new Glyph(sprite, this.GetLocalizedKeyName(actionElementMap), false);
				}
				return glyph;
			}
			// Mouse bindings map to button sprites by element id and carry no text.
			return new Glyph(this.SelectMouseButtonSprite(actionElementMap.elementIdentifierId), "", false);
		}
		else
		{
			// With no joystick, the other player's first joystick is borrowed: player 0 looks at
			// player 1 and player 1 at player 0. player is replaced too, so later map lookups use
			// that player.
			if (joystick == null)
			{
				player = ReInput.players.GetPlayer(1 - playerId);
				if (player.controllers.joystickCount != 0)
				{
					joystick = player.controllers.Joysticks[0];
				}
				else
				{
					joystick = null;
				}
			}
			string forcedGlyphName;
			// Player 0 reads forcedGlyphPlayer1; any other id reads forcedGlyphPlayer2.
			if (playerId == 0)
			{
				forcedGlyphName = SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1;
			}
			else
			{
				forcedGlyphName = SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer2;
			}
			// Any exception in the entry search is swallowed, and control falls through to the
			// _default lookup below.
			try
			{
				for (int j = 0; j < GameUtil.GlyphsManager._controllers.Length; j++)
				{
					bool hasForcedGlyph = false;
					// A forced name, from the inspector or the save options, overrides GUID and
					// platform matching: while one is set, only an entry with that name can match.
					if (!string.IsNullOrEmpty(this._forceGlyphUsageByName) || !string.IsNullOrEmpty(forcedGlyphName))
					{
						hasForcedGlyph = true;
					}
					bool isMatch = false;
					if (hasForcedGlyph)
					{
						if (this._controllers[j].name == this._forceGlyphUsageByName || this._controllers[j].name == forcedGlyphName)
						{
							isMatch = true;
						}
					}
					else if (joystick != null)
					{
						// Otherwise an entry matches when one of its hardware GUIDs equals the
						// joystick's hardware type GUID.
						for (int k = 0; k < this._controllers[j].joysticksGuid.Count; k++)
						{
							if (this._controllers[j].joysticksGuid[k].Guid == joystick.hardwareTypeGuid)
							{
								isMatch = true;
								break;
							}
						}
					}
					else if (this._controllers[j].platform.HasFlag(GameUtil.GetPlatformType(false)))
					{
						isMatch = true;
					}
					if (isMatch)
					{
						playerId = ((playerId < 0) ? 0 : playerId);
						int defaultId = -1;
						List<ActionElementMap> list = new List<ActionElementMap>();
						// With a live joystick the player's own maps are searched; otherwise a map
						// instance is built from the first of the entry's GUIDs that yields one,
						// using category 0 and layout 0.
						if (joystick != null)
						{
							player.controllers.maps.GetElementMapsWithAction(joystick, (int)inputType, false, list);
						}
						else
						{
							JoystickMap joystickMap = null;
							foreach (HardwareJoystickMap hardwareJoystickMap in this._controllers[j].joysticksGuid)
							{
								joystickMap = ReInput.mapping.GetJoystickMapInstance(hardwareJoystickMap.Guid, 0, 0);
								if (joystickMap != null)
								{
									break;
								}
							}
							if (joystickMap != null)
							{
								list.AddRange(joystickMap.GetElementMapsWithAction((int)inputType));
							}
						}
						// Same pole filter as the keyboard path; without filtering the first
						// binding wins.
						if (testAxisContribution)
						{
							foreach (ActionElementMap elementMap in list)
							{
								if (elementMap.axisContribution == axisContribution)
								{
									actionElementMap = elementMap;
									break;
								}
							}
						}
						else
						{
							actionElementMap = ((list.Count == 0) ? null : list[0]);
						}
						// The binding's map is converted to the entry's template, and the template
						// element bound to the action supplies the id, so the glyph table is keyed
						// by template element ids. When filtering by axis, the template element
						// must also share the binding's contribution. defaultId stays -1 when no
						// template element matches.
						if (this._controllers[j].useDefaultForGlyphName)
						{
							foreach (ControllerTemplateActionElementMap templateMap in actionElementMap.controllerMap.ToControllerTemplateMap(this._controllers[j].defaultGuid.Guid).ElementMaps)
							{
								bool contributionMatches = true;
								if (testAxisContribution)
								{
									ControllerTemplateActionButtonMap templateButtonMap = null;
									ControllerTemplateActionAxisMap templateAxisMap = null;
									if (templateMap.elementType == ControllerTemplateElementType.Button)
									{
										templateButtonMap = (templateMap as ControllerTemplateActionButtonMap);
									}
									else if (templateMap.elementType == ControllerTemplateElementType.Axis)
									{
										templateAxisMap = (templateMap as ControllerTemplateActionAxisMap);
									}
									contributionMatches = ((templateButtonMap != null && templateButtonMap.axisContribution == actionElementMap.axisContribution) || (templateAxisMap != null && templateAxisMap.axisContribution == actionElementMap.axisContribution));
								}
								if (templateMap.actionId == (int)inputType && contributionMatches)
								{
									defaultId = templateMap.elementIdentifierId;
									break;
								}
							}
						}
						else
						{
							defaultId = actionElementMap.elementIdentifierId;
						}
						// spriteIndex is the sprite's position in the TMP asset's glyph table, or
						// -1 when the sprite is not found there.
						Sprite glyphSprite = this._controllers[j].GetGlyph(defaultId, axisRange);
						int spriteIndex = -1;
						for (int l = 0; l < this._controllers[j].spriteAsset.spriteGlyphTable.Count; l++)
						{
							if (this._controllers[j].spriteAsset.spriteGlyphTable[l].sprite == glyphSprite)
							{
								spriteIndex = l;
								break;
							}
						}
						return new Glyph(glyphSprite, this._controllers[j].spriteAsset, spriteIndex, (glyphSprite != null) ? glyphSprite.name : "");
					}
				}
			}
			catch
			{
			}
			// Fallback to the _default entry using the joystick's first binding; here the element
			// id itself is passed as spriteId, not a table index.
			try
			{
				actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(joystick, (int)inputType, false);
				return new Glyph(this._default.GetGlyph(actionElementMap.elementIdentifierId, axisRange), this._default.spriteAsset, actionElementMap.elementIdentifierId, "");
			}
			catch
			{
				// If that throws, the last active controller decides: keyboard or mouse delegates
				// to GetGlyphForController, and any other type uses that type's first binding with
				// _default.
				Controller lastActiveController = ReInput.players.GetPlayer(player.id).controllers.GetLastActiveController();
				if (lastActiveController == null)
				{
					return null;
				}
				if (lastActiveController.type == ControllerType.Keyboard || lastActiveController.type == ControllerType.Mouse)
				{
					return this.GetGlyphForController(player.id, inputType, axisRange, lastActiveController, testAxisContribution, axisContribution, mapCategory);
				}
				actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(lastActiveController.type, (int)inputType, false);
				return new Glyph(this._default.GetGlyph(actionElementMap.elementIdentifierId, axisRange), this._default.spriteAsset, actionElementMap.elementIdentifierId, "");
			}
		}
	}

	/// <summary>
	/// Same resolution as GetGlyph, but for an explicit controller rather than one inferred from
	/// player state. The keyboard/mouse branch is chosen by the controller's type instead of
	/// IsPlayingWithKeyboard.
	/// </summary>
	public GlyphsManager.Glyph GetGlyphForController(int playerId, InputType inputType, AxisRange axisRange, Controller controller, bool testAxisContribution = false, Pole axisContribution = Pole.Positive, int mapCategory = 0)
	{
		if (this._controllers == null)
		{
			return null;
		}
		Player player = ReInput.players.GetPlayer(playerId);
		ActionElementMap actionElementMap = null;
		if (controller.identifier.controllerType == ControllerType.Keyboard || controller.identifier.controllerType == ControllerType.Mouse)
		{
			this._isKeyboardInput = false;
			ControllerMap keyboardMap = player.controllers.maps.GetFirstMapInCategory(controller, mapCategory);
			ControllerMap mouseMap = player.controllers.maps.GetFirstMapInCategory(controller, mapCategory);
			ActionElementMap[] buttonMaps;
			if (keyboardMap == null)
			{
				buttonMaps = null;
			}
			else
			{
				buttonMaps = keyboardMap.GetButtonMapsWithAction((int)inputType);
			}
			ActionElementMap[] keyboardMaps = buttonMaps;
			ActionElementMap[] mouseMaps = (mouseMap == null) ? null : mouseMap.GetElementMapsWithAction((int)inputType);
			if (keyboardMaps != null && keyboardMaps.Length != 0)
			{
				if (testAxisContribution)
				{
					foreach (ActionElementMap keyMap in keyboardMaps)
					{
						if (keyMap.axisContribution == axisContribution)
						{
							actionElementMap = keyMap;
							break;
						}
					}
				}
				else
				{
					actionElementMap = keyboardMaps[0];
				}
				this._isKeyboardInput = true;
			}
			else
			{
				if (mouseMaps == null || mouseMaps.Length == 0)
				{
					return null;
				}
				actionElementMap = mouseMaps[0];
			}
			if (this._isKeyboardInput)
			{
				bool isSpecialKey;
				Sprite sprite = this.SelectKeyboardButtonSprite(actionElementMap.keyCode, out isSpecialKey);
				Glyph glyph;
				if (isSpecialKey)
				{
					glyph = new Glyph(sprite, "", false);
				}
				else if (sprite == this.longKey)
				{
					glyph = new Glyph(sprite, this.GetLocalizedKeyName(actionElementMap), true);
				}
				else
				{
					glyph = new Glyph(sprite, this.GetLocalizedKeyName(actionElementMap), false);
				}
				return glyph;
			}
			return new Glyph(this.SelectMouseButtonSprite(actionElementMap.elementIdentifierId), "", false);
		}
		else
		{
			Joystick joystick = null;
			// Only a controller of type Joystick takes part in GUID matching; any other type falls
			// to forced-name or platform matching.
			if (controller.identifier.controllerType == ControllerType.Joystick)
			{
				joystick = (controller as Joystick);
			}
			string forcedGlyphName;
			if (playerId == 0)
			{
				forcedGlyphName = SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer1;
			}
			else
			{
				forcedGlyphName = SaveManager.GetInstance().GetSaveOptions.forcedGlyphPlayer2;
			}
			try
			{
				// Entry matching mirrors GetGlyph: forced name first, then hardware GUID, then
				// platform flags.
				for (int j = 0; j < GameUtil.GlyphsManager._controllers.Length; j++)
				{
					bool hasForcedGlyph = false;
					if (!string.IsNullOrEmpty(this._forceGlyphUsageByName) || !string.IsNullOrEmpty(forcedGlyphName))
					{
						hasForcedGlyph = true;
					}
					bool isMatch = false;
					if (hasForcedGlyph)
					{
						if (this._controllers[j].name == this._forceGlyphUsageByName || this._controllers[j].name == forcedGlyphName)
						{
							isMatch = true;
						}
					}
					else if (joystick != null)
					{
						for (int k = 0; k < this._controllers[j].joysticksGuid.Count; k++)
						{
							if (this._controllers[j].joysticksGuid[k].Guid == joystick.hardwareTypeGuid)
							{
								isMatch = true;
								break;
							}
						}
					}
					else if (this._controllers[j].platform.HasFlag(GameUtil.GetPlatformType(false)))
					{
						isMatch = true;
					}
					if (isMatch)
					{
						playerId = ((playerId < 0) ? 0 : playerId);
						int defaultId = -1;
						List<ActionElementMap> list = new List<ActionElementMap>();
						if (joystick != null)
						{
							player.controllers.maps.GetElementMapsWithAction(joystick, (int)inputType, false, list);
						}
						else
						{
							JoystickMap joystickMap = null;
							// No joystick here, so the map comes from the entry's own GUIDs, as in
							// GetGlyph.
							foreach (HardwareJoystickMap hardwareJoystickMap in this._controllers[j].joysticksGuid)
							{
								joystickMap = ReInput.mapping.GetJoystickMapInstance(hardwareJoystickMap.Guid, 0, 0);
								if (joystickMap != null)
								{
									break;
								}
							}
							if (joystickMap != null)
							{
								list.AddRange(joystickMap.GetElementMapsWithAction((int)inputType));
							}
						}
						if (testAxisContribution)
						{
							foreach (ActionElementMap elementMap in list)
							{
								if (elementMap.axisContribution == axisContribution)
								{
									actionElementMap = elementMap;
									break;
								}
							}
						}
						else
						{
							actionElementMap = ((list.Count == 0) ? null : list[0]);
						}
						// Template conversion and pole matching as in GetGlyph; defaultId stays -1
						// without a template match.
						if (this._controllers[j].useDefaultForGlyphName)
						{
							foreach (ControllerTemplateActionElementMap templateMap in actionElementMap.controllerMap.ToControllerTemplateMap(this._controllers[j].defaultGuid.Guid).ElementMaps)
							{
								bool contributionMatches = true;
								if (testAxisContribution)
								{
									ControllerTemplateActionButtonMap templateButtonMap = null;
									ControllerTemplateActionAxisMap templateAxisMap = null;
									if (templateMap.elementType == ControllerTemplateElementType.Button)
									{
										templateButtonMap = (templateMap as ControllerTemplateActionButtonMap);
									}
									else if (templateMap.elementType == ControllerTemplateElementType.Axis)
									{
										templateAxisMap = (templateMap as ControllerTemplateActionAxisMap);
									}
									contributionMatches = ((templateButtonMap != null && templateButtonMap.axisContribution == actionElementMap.axisContribution) || (templateAxisMap != null && templateAxisMap.axisContribution == actionElementMap.axisContribution));
								}
								if (templateMap.actionId == (int)inputType && contributionMatches)
								{
									defaultId = templateMap.elementIdentifierId;
									break;
								}
							}
						}
						else
						{
							defaultId = actionElementMap.elementIdentifierId;
						}
						Sprite glyphSprite = this._controllers[j].GetGlyph(defaultId, axisRange);
						int spriteIndex = -1;
						for (int l = 0; l < this._controllers[j].spriteAsset.spriteGlyphTable.Count; l++)
						{
							if (this._controllers[j].spriteAsset.spriteGlyphTable[l].sprite == glyphSprite)
							{
								spriteIndex = l;
								break;
							}
						}
						return new Glyph(glyphSprite, this._controllers[j].spriteAsset, spriteIndex, (glyphSprite != null) ? glyphSprite.name : "");
					}
				}
			}
			catch
			{
			}
			// Fallback to _default with the controller's first binding, its element id passed as
			// spriteId.
			try
			{
				actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(joystick, (int)inputType, false);
				return new Glyph(this._default.GetGlyph(actionElementMap.elementIdentifierId, axisRange), this._default.spriteAsset, actionElementMap.elementIdentifierId, "");
			}
			catch
			{
				Controller lastActiveController = ReInput.players.GetPlayer(player.id).controllers.GetLastActiveController();
				if (lastActiveController == null)
				{
					return null;
				}
				if (lastActiveController.type == ControllerType.Keyboard || lastActiveController.type == ControllerType.Mouse)
				{
					// The recursive call gets a keyboard or mouse controller, so it takes the
					// keyboard/mouse branch, which has no further fallback, and the recursion
					// stops there.
					return this.GetGlyphForController(player.id, inputType, axisRange, lastActiveController, testAxisContribution, axisContribution, mapCategory);
				}
				actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(lastActiveController.type, (int)inputType, false);
				return new Glyph(this._default.GetGlyph(actionElementMap.elementIdentifierId, axisRange), this._default.spriteAsset, actionElementMap.elementIdentifierId, "");
			}
		}
	}

	/// <summary>
	/// Keyboard mode needs Rewired's keyboard enabled, and then either no joystick assigned, or a
	/// saved binding with _hasKeyboard while the last active controller is not a joystick. For
	/// example, player 0 with a pad and _hasKeyboard stays on keyboard glyphs until the pad becomes
	/// the last active controller.
	/// </summary>
	public bool IsPlayingWithKeyboard(int playerId)
	{
		Player player = ReInput.players.GetPlayer(playerId);
		Joystick joystick = (player.controllers.joystickCount == 0) ? null : player.controllers.Joysticks[0];
		SaveOptions.PlayerControllersBinding playerControllersBinding = null;
		// Picks the binding at index playerId. An id outside the list leaves it null, which means
		// joystick mode whenever a joystick is assigned.
		for (int i = 0; i < SaveManager.GetInstance().GetSaveOptions._playersControllersBinding.Count; i++)
		{
			if (i == playerId)
			{
				playerControllersBinding = SaveManager.GetInstance().GetSaveOptions._playersControllersBinding[playerId];
			}
		}
		Controller lastActiveController = ReInput.players.GetPlayer(playerId).controllers.GetLastActiveController();
		return ReInput.controllers.Keyboard.enabled && (joystick == null || (playerControllersBinding != null && playerControllersBinding._hasKeyboard && (lastActiveController == null || lastActiveController.type != ControllerType.Joystick)));
	}

	public Sprite SelectMouseButtonSprite(int id)
	{
		// Mouse element ids map to sprites: 3 left, 4 right, 2 center, 6 and 7 the extra buttons;
		// any other id falls back to the left-click sprite.
		if (id == 3)
		{
			return this.mouseClickLeft;
		}
		if (id == 4)
		{
			return this.mouseClickRight;
		}
		if (id == 2)
		{
			return this.mouseClickCenter;
		}
		if (id == 6)
		{
			return this.mouseClick4;
		}
		if (id != 7)
		{
			return this.mouseClickLeft;
		}
		return this.mouseClick5;
	}

	/// <summary>
	/// isSpecialKey marks sprites that already show the key's meaning, so callers attach no text.
	/// Shift and Control get their dedicated sprites only in the en-us and source locales;
	/// elsewhere they use the long key with a localized label.
	/// </summary>
	public Sprite SelectKeyboardButtonSprite(KeyCode keyCode, out bool isSpecialKey)
	{
		isSpecialKey = false;
		if (keyCode == KeyCode.LeftShift || keyCode == KeyCode.RightShift)
		{
			if (!(Localization.CurrentLocale == "en-us") && !(Localization.CurrentLocale == "source"))
			{
				return this.longKey;
			}
			isSpecialKey = true;
			return this.shiftKey;
		}
		else if (keyCode == KeyCode.LeftControl || keyCode == KeyCode.RightControl)
		{
			if (!(Localization.CurrentLocale == "en-us") && !(Localization.CurrentLocale == "source"))
			{
				return this.longKey;
			}
			isSpecialKey = true;
			return this.ctrlKey;
		}
		else
		{
			// Listed keys use the wide longKey sprite, which the glyph builders flag as big; any
			// unlisted key uses normalKey with its localized name.
			switch (keyCode)
			{
			case KeyCode.Backspace:
			case KeyCode.Space:
			case KeyCode.BackQuote:
			case KeyCode.Delete:
			case KeyCode.Keypad0:
			case KeyCode.Keypad1:
			case KeyCode.Keypad2:
			case KeyCode.Keypad3:
			case KeyCode.Keypad4:
			case KeyCode.Keypad5:
			case KeyCode.Keypad6:
			case KeyCode.Keypad7:
			case KeyCode.Keypad8:
			case KeyCode.Keypad9:
			case KeyCode.KeypadPeriod:
			case KeyCode.KeypadDivide:
			case KeyCode.KeypadMultiply:
			case KeyCode.KeypadMinus:
			case KeyCode.KeypadPlus:
			case KeyCode.KeypadEquals:
			case KeyCode.Insert:
			case KeyCode.PageUp:
			case KeyCode.PageDown:
			case KeyCode.Numlock:
			case KeyCode.ScrollLock:
			case KeyCode.RightAlt:
			case KeyCode.LeftAlt:
			case KeyCode.LeftCommand:
				return this.longKey;
			case KeyCode.Tab:
				isSpecialKey = true;
				return this.tabKey;
			case KeyCode.LeftArrow:
				isSpecialKey = true;
				return this.leftKey;
			case KeyCode.UpArrow:
				isSpecialKey = true;
				return this.upKey;
			case KeyCode.DownArrow:
				isSpecialKey = true;
				return this.downKey;
			case KeyCode.RightArrow:
				isSpecialKey = true;
				return this.rightKey;
			case KeyCode.Return:
			case KeyCode.KeypadEnter:
				isSpecialKey = true;
				return this.enterKey;
			case KeyCode.CapsLock:
				isSpecialKey = true;
				return this.capsLockKey;
			default:
				return this.normalKey;
			}
		}
	}

	/// <summary>
	/// action is an InputType name, optionally followed by '|' and a sign, as in "Name|-" for the
	/// negative-contribution binding. Returns "UNDEFINED" when the player has no keyboard or no
	/// binding; an unknown name makes Enum.Parse throw.
	/// </summary>
	public string GetKeyName(int playerId, string action)
	{
		string result = "UNDEFINED";
		if (!ReInput.players.GetPlayer(playerId).controllers.ContainsController(ControllerType.Keyboard, 0))
		{
			return result;
		}
		Controller controller = ReInput.players.GetPlayer(playerId).controllers.GetController<Keyboard>(0);
		string[] parts = action.Split(new char[]
		{
			'|'
		});
		Pole pole = Pole.Positive;
		if (parts.Length > 1)
		{
			if (parts[1].StartsWith("+"))
			{
				pole = Pole.Positive;
			}
			else if (parts[1].StartsWith("-"))
			{
				pole = Pole.Negative;
			}
		}
		Player player = ReInput.players.GetPlayer(playerId);
		int actionId = (int)Enum.Parse(typeof(InputType), parts[0]);
		// A binding in an enabled map is preferred; disabled maps are searched only when none is
		// found.
		ActionElementMap actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(controller, actionId, true);
		if (actionElementMap == null)
		{
			actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(controller, actionId, false);
		}
		if (parts.Length > 1)
		{
			// With a sign suffix, the first enabled binding with that axis contribution replaces
			// the earlier pick; if none matches, the earlier pick stays.
			List<ActionElementMap> list = new List<ActionElementMap>();
			player.controllers.maps.GetElementMapsWithAction(controller, actionId, true, list);
			if (list != null && list.Count > 0)
			{
				foreach (ActionElementMap elementMap in list)
				{
					if (elementMap.axisContribution == pole)
					{
						actionElementMap = elementMap;
						break;
					}
				}
			}
		}
		if (actionElementMap == null)
		{
			return result;
		}
		return this.GetLocalizedKeyName(actionElementMap);
	}

	/// <summary>
	/// Builds a lowercased localization key from the mouse element name or the keyboard key code,
	/// and falls back to Rewired's element name when no translation exists. For example,
	/// KeyCode.Space gives "misc/ui.menu.keyboard.space".
	/// </summary>
	public string GetLocalizedKeyName(ActionElementMap actionMap)
	{
		string localizedName = "";
		string key = "misc/ui.";
		if (actionMap.controllerMap.controllerType == ControllerType.Mouse)
		{
			key = key + "menu.mouse." + actionMap.elementIdentifierName.Replace(" ", string.Empty);
			key = key.ToLower();
			if (Localization.KeyExists(key))
			{
				localizedName = Localization.Translate(key);
			}
			else if (key.Equals("misc/ui.menu.mouse.MouseButton3+", StringComparison.OrdinalIgnoreCase))
			{
				if (Localization.KeyExists("misc/ui.menu.mouse.middlemousebutton"))
				{
					localizedName = Localization.Translate("misc/ui.menu.mouse.middlemousebutton");
				}
			}
			else if (key.Equals("misc/ui.menu.mouse.MouseWheel-", StringComparison.OrdinalIgnoreCase))
			{
				if (Localization.KeyExists("misc/ui.menu.mouse.mousewheelminus"))
				{
					localizedName = Localization.Translate("misc/ui.menu.mouse.mousewheelminus");
				}
			}
			else if (key.Equals("misc/ui.menu.mouse.MouseWheel+", StringComparison.OrdinalIgnoreCase) && Localization.KeyExists("misc/ui.menu.mouse.mousewheelplus"))
			{
				localizedName = Localization.Translate("misc/ui.menu.mouse.mousewheelplus");
			}
		}
		else if (actionMap.controllerMap.controllerType == ControllerType.Keyboard)
		{
			key = key + "menu.keyboard." + actionMap.keyboardKeyCode.ToString();
			key = key.ToLower();
			if (Localization.KeyExists(key))
			{
				localizedName = Localization.Translate(key);
			}
		}
		// Controllers other than mouse or keyboard, and untranslated names, fall through to the
		// element name.
		if (!string.IsNullOrEmpty(localizedName))
		{
			return localizedName;
		}
		return actionMap.elementIdentifierName;
	}

	/// <summary>
	/// Fallback entry used when no entry in _controllers matches or the entry search throws.
	/// </summary>
	[SerializeField]
	private GlyphsManager.ControllerEntry _default;

	/// <summary>
	/// Per-device glyph sets searched in order, with the first match winning; a null array makes
	/// both lookup methods return null.
	/// </summary>
	[SerializeField]
	private GlyphsManager.ControllerEntry[] _controllers;

	public Sprite normalKey;

	public Sprite longKey;

	public Sprite tabKey;

	public Sprite upKey;

	public Sprite downKey;

	public Sprite rightKey;

	public Sprite leftKey;

	public Sprite ctrlKey;

	public Sprite enterKey;

	public Sprite shiftKey;

	public Sprite capsLockKey;

	public Sprite mouseClickLeft;

	public Sprite mouseClickRight;

	public Sprite mouseClickCenter;

	public Sprite mouseClick4;

	public Sprite mouseClick5;

	/// <summary>
	/// When set, joystick lookups use only the entry with this name, alongside the per-player
	/// forced names from the save options.
	/// </summary>
	[SerializeField]
	private string _forceGlyphUsageByName;

	/// <summary>
	/// Written by each keyboard/mouse lookup and read only within that same call.
	/// </summary>
	private bool _isKeyboardInput;

	private const string _middleMouseButtonLocKey = "misc/ui.menu.mouse.middlemousebutton";

	private const string _mouseWheelPlusLocKey = "misc/ui.menu.mouse.mousewheelplus";

	private const string _mouseWheeMinusLocKey = "misc/ui.menu.mouse.mousewheelminus";

	/// <summary>
	/// Lookup result: either a sprite plus TMP asset reference for controller glyphs, built by the
	/// first constructor, or a key sprite with an optional text label and big-key flag, built by
	/// the second.
	/// </summary>
	[Serializable]
	public class Glyph
	{
		public Glyph(Sprite sprite, TMP_SpriteAsset spriteAsset, int spriteId = -1, string spriteName = "")
		{
			this.sprite = sprite;
			this.spriteAsset = spriteAsset;
			this.spriteId = spriteId;
			this.spriteName = spriteName;
		}

		public Glyph(Sprite sprite, string keyboardLetter, bool bigKeyboardSprite)
		{
			this.sprite = sprite;
			this.keyboardLetter = keyboardLetter;
			this.bigKeyboardSprite = bigKeyboardSprite;
		}

		public Sprite sprite;

		public string keyboardLetter;

		public bool bigKeyboardSprite;

		public TMP_SpriteAsset spriteAsset;

		public int spriteId = -1;

		public string spriteName = "";
	}

	[Serializable]
	private class ControllerEntry
	{
		/// <summary>
		/// Linear scan by element id that skips null entries, with the first match deciding. A miss
		/// returns null, which includes a defaultId of -1 when no entry has that id.
		/// </summary>
		public Sprite GetGlyph(int elementIdentifierId, AxisRange axisRange)
		{
			if (this.glyphs == null)
			{
				return null;
			}
			for (int i = 0; i < this.glyphs.Length; i++)
			{
				if (this.glyphs[i] != null && this.glyphs[i].elementIdentifierId == elementIdentifierId)
				{
					return this.glyphs[i].GetGlyph(axisRange);
				}
			}
			return null;
		}

		public string name;

		/// <summary>
		/// Flags compared with GameUtil.GetPlatformType(false) when no joystick is available.
		/// </summary>
		public PlatformType platform;

		/// <summary>
		/// Hardware GUIDs identifying this entry's devices; also the source of map instances when
		/// no joystick is connected.
		/// </summary>
		public List<HardwareJoystickMap> joysticksGuid;

		public HardwareJoystickTemplateMap defaultGuid;

		public TMP_SpriteAsset spriteAsset;

		public GlyphsManager.GlyphEntry[] glyphs;

		/// <summary>
		/// True by default: glyphs are keyed by template element ids from defaultGuid instead of
		/// the device's own element ids.
		/// </summary>
		public bool useDefaultForGlyphName = true;
	}

	[Serializable]
	private class GlyphEntry
	{
		public Sprite GetGlyph(AxisRange axisRange)
		{
			// Directional ranges prefer their own sprite and fall back to glyph when it is null;
			// any other range gives null.
			switch (axisRange)
			{
			case AxisRange.Full:
				return this.glyph;
			case AxisRange.Positive:
				return this.glyphPos ?? this.glyph;
			case AxisRange.Negative:
				return this.glyphNeg ?? this.glyph;
			default:
				return null;
			}
		}

		public int elementIdentifierId;

		public Sprite glyph;

		public Sprite glyphPos;

		public Sprite glyphNeg;
	}
}
