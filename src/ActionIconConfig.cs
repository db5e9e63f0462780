// How one binding path is drawn as an action icon: a sprite, and/or a text.
using System;
using UnityEngine;

[Serializable]
public class ActionIconConfig
{
    public string BindingPath;
    public Sprite Image;
    public bool IsTextVisible;
    public string TextFallback;
}
