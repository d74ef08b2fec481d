using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// What the scene builders share: making objects as the editor makes them, and filling fields as
/// the inspector fills them.
/// </summary>
public static class Ui
{
    public static GameObject Make(string name, GameObject parent = null)
    {
        GameObject g = new GameObject(name);
        g.AddComponent<RectTransform>();
        g.transform.SetParent(parent?.transform, false);
        return g;
    }

    public static TMP_Text Text(string name, GameObject parent, string text = "")
    {
        TMP_Text t = Make(name, parent).AddComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// A button with an Image, and its label in its first child.
    /// </summary>
    public static Button Button(string name, GameObject parent, string label, UnityAction onClick)
    {
        GameObject g = Make(name, parent);
        g.AddComponent<Image>();
        Text(name + "Label", g, label);
        Button b = g.AddComponent<Button>();
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// A slider whose last child holds its value label.
    /// </summary>
    public static Slider Slider(string name, GameObject parent, float min, float max, float value)
    {
        GameObject g = Make(name, parent);
        Text(name + "Value", Make(name + "Handle", g));
        Slider s = g.AddComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        s.value = value;
        return s;
    }

    public static T Asset<T>(string name) where T : UnityEngine.Object, new() => new T { name = name };

    /// <summary>
    /// Sets the named fields, private ones too, as the inspector does: name, value, name, value...
    /// </summary>
    public static void Wire(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo f = null;
            for (Type t = target.GetType(); f == null; t = t.BaseType)
                f = t.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, fields[i + 1]);
        }
    }
}
