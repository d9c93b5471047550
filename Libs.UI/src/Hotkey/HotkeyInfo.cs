/*
 * Holds one hotkey as a ReactiveUI object: its id, group, name, description, a user gesture with a
 * default to fall back on, an enabled flag and the callback to run. Every setter raises change
 * notification so bound views update, and setting KeyGesture also notifies KeyGestureDisplayText,
 * which is computed from it. For JSON, both gestures go through KeyGestureJsonConverter, while the
 * display text and Action are skipped, so a deserialized hotkey has no Action until one is
 * assigned.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls.Primitives;
using ReactiveUI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using DynamicData;
using DynamicData.Kernel;
using Avalonia.Controls.Converters;
using Utils;
using System.Text.Json.Serialization;

namespace Libs.UI.Hotkey;

public class HotkeyInfo : ReactiveObject
{
	private string _id = string.Empty;

	private string _hotkeyGroupId = string.Empty;

	private string _name = string.Empty;

	private string _description = string.Empty;

	private KeyGesture? _keyGesture;

	private KeyGesture? _keyGestureDefault;

	private bool _isEnabled = true;

	private Action? _action;

	public string Id
	{
		get
		{
			return _id;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _id, value, "Id");
		}
	}

	public string HotkeyGroupId
	{
		get
		{
			return _hotkeyGroupId;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _hotkeyGroupId, value, "HotkeyGroupId");
		}
	}

	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _name, value, "Name");
		}
	}

	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _description, value, "Description");
		}
	}

	[JsonConverter(typeof(KeyGestureJsonConverter))]
	public KeyGesture KeyGesture
	{
		get
		{
			// Returns the user gesture, or the default when no user gesture is set; with neither,
			// the result is null.
			return _keyGesture ?? _keyGestureDefault;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _keyGesture, value, "KeyGesture");
			this.RaisePropertyChanged("KeyGestureDisplayText");
		}
	}

	[JsonConverter(typeof(KeyGestureJsonConverter))]
	public KeyGesture? KeyGestureDefault
	{
		get
		{
			return _keyGestureDefault;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _keyGestureDefault, value, "KeyGestureDefault");
		}
	}

	[JsonIgnore]
	public string KeyGestureDisplayText
	{
		get
		{
			if (!(KeyGesture == null))
			{
				return PlatformKeyGestureConverter.ToPlatformString(KeyGesture);
			}
			return "";
		}
	}

	public bool IsEnabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _isEnabled, value, "IsEnabled");
		}
	}

	[JsonIgnore]
	public Action? Action
	{
		get
		{
			return _action;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _action, value, "Action");
		}
	}

	public HotkeyInfo Clone()
	{
		// The copy gets the effective gesture (user or default) as its user gesture. HotkeyGroupId
		// and KeyGestureDefault are not copied, and Action is the same delegate.
		return new HotkeyInfo
		{
			Id = Id,
			Name = Name,
			Description = Description,
			KeyGesture = KeyGesture,
			IsEnabled = IsEnabled,
			Action = Action
		};
	}

	public bool Equals(HotkeyInfo? other)
	{
		// Gestures are compared through the KeyGesture getter, so a hotkey using its default and
		// one with the same gesture set explicitly compare equal.
		return other != null && Id == other.Id && Name == other.Name && Description == other.Description && KeyGesture == other.KeyGesture && IsEnabled == other.IsEnabled && Action == other.Action;
	}
}
