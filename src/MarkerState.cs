/*
 * String names of marker states, kept in static fields that are not readonly.
 */
using UnityEngine;

public class MarkerState : object
{
    public static string Idle = "Idle";
    public static string Waiting = "Waiting";
    public static string Movement = "Movement";
    public static string Rotate = "Rotate";
    public static string Release = "Release";
}
