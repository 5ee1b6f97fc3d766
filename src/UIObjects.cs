/*
 * Gathers references to UI game objects, scripts, a sprite and a camera into one serializable
 * group.
 */
using System;
using UnityEngine;

/// <summary>
/// Lets Unity serialize these public fields when an instance is a field of a component.
/// </summary>
[Serializable]
public class UIObjects {
    public GameObject settings;
    public SettingsScript settingsScript;
    public GoodJobScript goodJob,badJob,nullJob;
    public GameObject saveButton,undoButton,settingsButton,statsButton,homeButton;
    public GameObject SavedMessage;
    public UISlicedSprite SavedMessageBG;
    public movsListScript replayObject;
    public GameObject backConfirm;
    public selectorScript selectorMode;
    public GameObject bottom_point_ref;
    public UICamera boundBottomUICamera;
    public GameObject ask4Rate;
}
