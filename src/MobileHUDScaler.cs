using UnityEngine;

/// <summary>
/// Sits on the hardware HUD camera and holds the scale the HUD backgrounds take on this screen.
/// </summary>
public class MobileHUDScaler : MonoBehaviour
{
    public Vector3 BackgroundScale = Vector3.one;
}
