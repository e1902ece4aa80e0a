using UnityEngine;

/// <summary>
/// One pointer press for the pc action buttons: where the mouse was.
/// </summary>
public class TouchHandler
{
    public Vector3 mouse;
}
