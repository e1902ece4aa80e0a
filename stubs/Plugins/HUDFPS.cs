// Stand-in for the HUDFPS script (a frames-per-second counter shown in a GUIText): it counts the
// frames of the host's loop and writes the rate into the GUIText on its object, if any.
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5f;

    private float accum;
    private int frames;
    private float timeleft;

    private void Update()
    {
        if (Time.deltaTime <= 0f)
        {
            return;
        }
        timeleft -= Time.deltaTime;
        accum += Time.timeScale / Time.deltaTime;
        frames++;
        if (timeleft <= 0f)
        {
            GUIText label = GetComponent<GUIText>();
            if (label != null)
            {
                label.text = (accum / frames).ToString("F2") + " FPS";
            }
            timeleft = updateInterval;
            accum = 0f;
            frames = 0;
        }
    }
}
