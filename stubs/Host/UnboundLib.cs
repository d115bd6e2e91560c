// Stand-in for UnboundLib, the game's modding library: the mod options menu (registering a menu, and
// opening one as the game does) and MenuHandler, which builds a menu's widgets.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnboundLib
{
    public static class Unbound
    {
        private static readonly Dictionary<string, (UnityAction Button, Action<GameObject> Gui)> menus = new Dictionary<string, (UnityAction, Action<GameObject>)>();

        /// <summary>
        /// parent and showInPauseMenu are ignored in this stub; in UnboundLib, showInPauseMenu also
        /// lists the menu in the pause menu.
        /// </summary>
        public static void RegisterMenu(string name, UnityAction buttonAction, Action<GameObject> guiAction, GameObject parent, bool showInPauseMenu)
        {
            menus[name] = (buttonAction, guiAction);
        }

        /// <summary>The host's part: the mod options menu opening a menu, built anew; null when none has that name.</summary>
        public static GameObject OpenMenu(string name)
        {
            if (!menus.TryGetValue(name, out (UnityAction Button, Action<GameObject> Gui) menu))
            {
                return null;
            }
            GameObject root = new GameObject(name);
            menu.Button();
            menu.Gui(root);
            return root;
        }
    }
}

namespace UnboundLib.Utils.UI
{
    /// <summary>Each widget is an object under the menu, holding its label and its control.</summary>
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uiText, int fontSize)
        {
            return Widget(text, parent, fontSize, true, out uiText);
        }

        public static GameObject CreateButton(string text, GameObject parent, UnityAction onClickAction, int fontSize = 30, bool forceUpper = true)
        {
            GameObject widget = Widget(text, parent, fontSize, forceUpper, out _);
            widget.AddComponent<Button>().onClick.AddListener(onClickAction);
            return widget;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, UnityAction<bool> onValueChangedAction)
        {
            GameObject widget = Widget(text, parent, 30, true, out _);
            Toggle toggle = widget.AddComponent<Toggle>();
            toggle.isOn = value;
            toggle.onValueChanged.AddListener(onValueChangedAction);
            return widget;
        }

        public static GameObject CreateSlider(string text, GameObject parent, int fontSize, float minValue, float maxValue, float defaultValue, UnityAction<float> onValueChangedAction, out Slider slider)
        {
            GameObject widget = Widget(text, parent, fontSize, true, out _);
            slider = widget.AddComponent<Slider>();
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.value = defaultValue;
            slider.onValueChanged.AddListener(onValueChangedAction);
            return widget;
        }

        private static GameObject Widget(string text, GameObject parent, int fontSize, bool forceUpper, out TextMeshProUGUI label)
        {
            GameObject widget = new GameObject(text);
            widget.transform.SetParent(parent.transform);
            label = widget.AddComponent<TextMeshProUGUI>();
            label.text = forceUpper ? text.ToUpperInvariant() : text;
            label.fontSize = fontSize;
            return widget;
        }
    }
}
