/*
 * Groups two AudioSource references so they serialize as one field.
 */
using System;
using UnityEngine;

[Serializable]
public class Sounds {
    public AudioSource move;
    public AudioSource pris;
}
