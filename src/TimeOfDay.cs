/*
 * Runs a day–night cycle on the scene's directional light. Start computes a starting hour from the
 * selected map, fills seven lighting keyframes four hours apart and finds the cloud layer
 * renderers. Update advances a 24-hour clock from elapsed time and turns the sun every frame. At
 * most once per updateInterval seconds it blends the two keyframes around the current hour. setToD
 * pushes the blended values to the light, fog, ambient light, camera background, cloud materials
 * and, with detailed fog on, the map's tile shader; Update also starts the ambient sound for day
 * or night.
 */
using UnityEngine;

public class TimeOfDay : MonoBehaviour {

	private Light sun;
	private Transform sunTransform;

	public ToD[] tods;

	/// <summary>
	/// Game hours per real second: a full 24-hour day takes 24 / 0.032 = 750 seconds.
	/// </summary>
	private float timeSpeed = 0.032f;

	private Renderer clouds;
	private Renderer cloudslayer;
	private Renderer cloudslayer2;
	private Renderer cloudslayer3;
	private Renderer cloudslayer4;
	private Renderer cloudslayer5;
	private Renderer cloudslayer6;
	private Renderer cloudslayer7;
	private Renderer tiles;
    private Map map;

	private float startTime;
	private float dayNightCycleOffset;
	
	public Quaternion rotation;
	public Color color;
	public float intensity;
	public Color ambientLight;
	public Color fogColor;
	public Color cloudsColor;

	private Object bloom;

	/// <summary>
	/// Current hour of the cycle, kept in the range [0, 24) and recomputed each frame.
	/// </summary>
	public float debugTime = 0f;
	/// <summary>
	/// Starts at float.MinValue so the first Update performs a full blend.
	/// </summary>
	private float lastUpdate = float.MinValue;
	public float updateInterval = 0.5f;

	public bool dynamicTOD = true;

	void Start(){
		sun = gameObject.GetComponent<Light>();
		sunTransform = gameObject.transform;

        // Converts the map's offset to hours on the same 750-second day, then shifts it by 12
        // hours. An offset of 0 starts at noon; an offset of 500 gives 16 + 12 = 28, which wraps
        // to 4.
        dayNightCycleOffset = TileLoader.SelectedMapInfo.DayNightCycleOffset / 750f * 24f + 12f;
        if (dayNightCycleOffset > 24f)
        {
            dayNightCycleOffset -= 24f;
        }
        startTime = Time.time;

		// Seven keyframes from 0 to 24 hours. The last repeats the first, so blending between 20
		// and 24 returns smoothly to the midnight values. Update reads time from each keyframe;
		// setToD reads intensity, background, directional, xclouds and ambient.
		tods = new ToD[7];
		
		tods[0].time = 0f;
		tods[0].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[0].color = new Color(0.148f, 0.291f, 0.502f, 1.0f);
		tods[0].intensity = 1f;
		tods[0].bloomintensity = 8f;
		tods[0].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[0].fogColor = new Color (0.01f, 0.01f, 0.01f);
		tods[0].directional = new Color (52.0f/256.0f, 182.0f/256.0f, 193.0f/256.0f, 1.0f);
		tods[0].ambient = new Color (59.0f/256.0f, 78.0f/256.0f, 72.0f/256.0f, 1.0f);
		tods[0].xclouds = new Color (68.0f/256.0f, 104.0f/256.0f, 124.0f/256.0f, 1.0f);
		tods[0].background = new Color (21.0f/256.0f, 30.0f/256.0f, 36.0f/256.0f, 1.0f);
		
		tods[1].time = 4f;
		tods[1].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[1].color = new Color(131.0f/256.0f, 105.0f/256.0f, 131.0f/256.0f, 1.0f);
		tods[1].intensity = 1f;
		tods[1].bloomintensity = 1f;
		tods[1].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[1].fogColor = new Color (22.0f/256.0f, 20.0f/256.0f, 31.0f/256.0f);
		tods[1].directional = new Color (158.0f/256.0f, 173.0f/256.0f, 171.0f/256.0f, 1.0f);
		tods[1].ambient = new Color (81.0f/256.0f, 65.0f/256.0f, 70.0f/256.0f, 1.0f);
		tods[1].xclouds = new Color (166.0f/256.0f, 117.0f/256.0f, 96.0f/256.0f, 1.0f);
		tods[1].background = new Color (64.0f/256.0f, 71.0f/256.0f, 78.0f/256.0f, 1.0f);

		tods[2].time = 8f;
		tods[2].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[2].color = new Color (85.0f/256.0f, 78.0f/256.0f, 111.0f/256.0f, 1.0f);
		tods[2].intensity = 1f;
		tods[2].bloomintensity = 0.5f;
		tods[2].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[2].fogColor = new Color (146.0f/256.0f, 108.0f/256.0f, 87.0f/256.0f);
		tods[2].directional = new Color (237.0f/256.0f, 190.0f/256.0f, 136.0f/256.0f, 1.0f);
		tods[2].ambient = new Color (82.0f/256.0f, 69.0f/256.0f, 82.0f/256.0f, 1.0f);
		tods[2].xclouds = new Color (236.0f/256.0f, 191.0f/256.0f, 168.0f/256.0f, 1.0f);
		tods[2].background = new Color (79.0f/256.0f, 129.0f/256.0f, 170.0f/256.0f, 1.0f);
		
		tods[3].time = 12f;
		tods[3].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[3].color = new Color (139.0f/256.0f, 98.0f/256.0f, 125.0f/256.0f, 1.0f);
		tods[3].intensity = 1f;
		tods[3].bloomintensity = 1f;
		tods[3].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[3].fogColor = new Color (185.0f/256.0f, 154.0f/256.0f, 170.0f/256.0f);
		tods[3].directional = new Color (226.0f/256.0f, 227.0f/256.0f, 225.0f/256.0f, 1.0f);
		tods[3].ambient = new Color (64.0f/256.0f, 66.0f/256.0f, 88.0f/256.0f, 1.0f);
		tods[3].xclouds = new Color (236.0f/256.0f, 236.0f/256.0f, 236.0f/256.0f, 1.0f);
		tods[3].background = new Color (65.0f/256.0f, 151.0f/256.0f, 217.0f/256.0f, 1.0f);
		
		tods[4].time = 16f;
		tods[4].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[4].color = new Color (219.0f/256.0f, 180.0f/256.0f, 151.0f/256.0f, 1.0f);
		tods[4].intensity = 1f;
		tods[4].bloomintensity = 0.15f;
		tods[4].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[4].fogColor = new Color (190.0f/256.0f, 139.0f/256.0f, 159.0f/256.0f);
		tods[4].directional = new Color (236.0f/256.0f, 160.0f/256.0f, 73.0f/256.0f, 1.0f);
		tods[4].ambient = new Color (77.0f/256.0f, 71.0f/256.0f, 100.0f/256.0f, 1.0f);
		tods[4].xclouds = new Color (237.0f/256.0f, 146.0f/256.0f, 113.0f/256.0f, 1.0f);
		tods[4].background = new Color (73.0f/256.0f, 103.0f/256.0f, 136.0f/256.0f, 1.0f);
		
		tods[5].time = 20f;
		tods[5].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[5].color = new Color (0.148f, 0.291f, 0.502f, 1.0f);
		tods[5].intensity = 1f;
		tods[5].bloomintensity = 3f;
		tods[5].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[5].fogColor = new Color (0.248f, 0.291f, 0.502f);
		tods[5].directional = new Color (140.0f/256.0f, 153.0f/256.0f, 119.0f/256.0f, 1.0f);
		tods[5].ambient = new Color (70.0f/256.0f, 65.0f/256.0f, 88.0f/256.0f, 1.0f);
		tods[5].xclouds = new Color (154.0f/256.0f, 90.0f/256.0f, 65.0f/256.0f, 1.0f);
		tods[5].background = new Color (44.0f/256.0f, 44.0f/256.0f, 55.0f/256.0f, 1.0f);
		
		tods[6].time = 24f;
		tods[6].rotation = Quaternion.Euler(59.28946f,229.6778f,239.1348f);
		tods[6].color = new Color(0.148f, 0.291f, 0.502f, 1.0f);
		tods[6].intensity = 1f;
		tods[6].bloomintensity = 8f;
		tods[6].ambientLight = new Color (150.0f/256.0f, 150.0f/256.0f, 150.0f/256.0f, 1.0f);
		tods[6].fogColor = new Color (0.01f, 0.01f, 0.01f);
		tods[6].directional = new Color (52.0f/256.0f, 182.0f/256.0f, 193.0f/256.0f, 1.0f);
		tods[6].ambient = new Color (59.0f/256.0f, 78.0f/256.0f, 72.0f/256.0f, 1.0f);
		tods[6].xclouds = new Color (68.0f/256.0f, 104.0f/256.0f, 124.0f/256.0f, 1.0f);
		tods[6].background = new Color (21.0f/256.0f, 30.0f/256.0f, 36.0f/256.0f, 1.0f);

        cloudslayer = GameObject.Find("Clouds_layer_l1").renderer;
        cloudslayer2 = GameObject.Find("Clouds_layer_l2").renderer;
        cloudslayer3 = GameObject.Find("Clouds_layer_l3").renderer;
        cloudslayer4 = GameObject.Find("Clouds_layer_l4").renderer;
        cloudslayer5 = GameObject.Find("Clouds_layer_l5").renderer;
        cloudslayer6 = GameObject.Find("Clouds_layer_middle1").renderer;
        
        // Applies the shadow setting before the first blend; setToD adjusts shadowStrength only
        // while shadows are enabled.
        SetShadow(GfxSettings.Shadows);

        Map.TOD = this;
	}
	
	/// <summary>
	/// Soft shadows get a fixed bias and softness. The strength set here is a starting value that
	/// each blend in setToD overwrites.
	/// </summary>
	public void SetShadow(bool shadow)
	{
	    if(shadow)
	    {  
	        sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 1.0f;
            sun.shadowBias = 0.05f;
            sun.shadowSoftness = 8.0f;
            sun.shadowSoftnessFade = 1.75f;
        }
        else
        {
            sun.shadows = LightShadows.None;
        }
    }
	
	void Update () {
			// Elapsed seconds times timeSpeed, plus the start hour, wrapped into [0, 24) by
			// Mathf.Repeat.
			debugTime = (Time.time-startTime) * timeSpeed + dayNightCycleOffset;
			debugTime = Mathf.Repeat(debugTime, 24);

        // The sun turns every frame for smooth motion, while the color blend below is throttled.
        SetSunRotation();

		if (Time.time < lastUpdate + updateInterval) {
			return;
		}

		lastUpdate = Time.time;
		ToD tod1 = tods[0];
		ToD tod2 = tods[1];
		
		// Finds the keyframe pair around the hour. At hour 10, index 2 (hour 8) qualifies because
		// 10 is below index 3's hour of 12, giving tod1 at 8 and tod2 at 12. If no pair matches,
		// the first two keyframes stay selected.
		for (int i=0; i<tods.Length; i++) {
			if (debugTime > tods[i].time) {
				if (i==tods.Length-1 || debugTime < tods[i+1].time) {
					tod1 = tods[i];
					tod2 = tods[(i+1)%tods.Length];
					break;
				}
			}
		}
		
		// Fraction of the way between the two keyframes; at hour 10 this is (10 - 8) / (12 - 8) =
		// 0.5.
		float t = (debugTime-tod1.time)/(tod2.time-tod1.time);

		setToD(tod1, tod2, t);
	
		if (!IngameSoundManager.Instance.IsPlayingAmbient()) {
			// A track is chosen only when no ambient sound is playing. The flag is true between
			// hours 6 and 18, so the day or night variant depends on the hour at that moment.
			IngameSoundManager.Instance.PlayAmbient(
                TileLoader.SelectedMapInfo.VisualTheme, 
				debugTime > 6 && debugTime < 18);
		}
	}
	
	private void SetSunRotation()
	{
        // Yaw drops 15 degrees per hour, one full turn per 24 hours, at a fixed 40-degree pitch:
        // at hour 12 the yaw is 12 * -15 - 45 = -225.
        Quaternion newRotation = Quaternion.Euler(40, debugTime * -15 - 45, 0);
        sunTransform.rotation = newRotation;
        rotation = newRotation;
    }
	
	private void setToD(ToD tod1, ToD tod2, float t){
		// Both color and fogColor come from the keyframes' background colors, so sky, fog and
		// camera background share one tint.
		color = Color.Lerp(tod1.background, tod2.background, t);

        // Every keyframe has intensity 1, so the light currently stays at 0.7.
        intensity = Mathf.Lerp(tod1.intensity, tod2.intensity, t) * 0.7f;
        sun.intensity = intensity;

		fogColor = Color.Lerp(tod1.background, tod2.background, t);
		RenderSettings.fogColor = fogColor;
		
		sun.color = Color.Lerp(tod1.directional, tod2.directional, t) * 0.9f;
		
		cloudsColor = Color.Lerp(tod1.xclouds, tod2.xclouds, t);
		
		ambientLight = Color.Lerp (tod1.ambient, tod2.ambient, t) * 1.3f;
		RenderSettings.ambientLight = ambientLight;
		
		Camera.mainCamera.backgroundColor = fogColor;
		
		// With intensity 0.7 this is 0.7 * color + ambientLight * 0.15; a lower intensity would
		// give the ambient light more weight.
		Color tileColor = intensity * color + ambientLight * (0.5f - intensity/2f);
		if(GfxSettings.DetailedFog)
		    Map.actualMap.SetTileShaderColor(tileColor, sun.color, fogColor);

		// Each cloud renderer found in Start gets the blended color on its _EmisColor property;
		// missing layers or materials are skipped.
		if (cloudslayer != null && cloudslayer.material != null) {
			cloudslayer.material.SetColor("_EmisColor", cloudsColor);
		}	
		if (cloudslayer2 != null && cloudslayer2.material != null) {
			cloudslayer2.material.SetColor("_EmisColor", cloudsColor);
		}	
		if (cloudslayer3 != null && cloudslayer3.material != null) {
			cloudslayer3.material.SetColor("_EmisColor", cloudsColor);
		}	
		if (cloudslayer4 != null && cloudslayer4.material != null) {
			cloudslayer4.material.SetColor("_EmisColor", cloudsColor);
		}	
		if (cloudslayer5 != null && cloudslayer5.material != null) {
			cloudslayer5.material.SetColor("_EmisColor", cloudsColor);
		}
		if (cloudslayer6 != null && cloudslayer6.material != null) {
			cloudslayer6.material.SetColor("_EmisColor", cloudsColor);
		}
		// Shadow strength peaks at 0.9 at noon and fades linearly to 0 at midnight: at hour 6 it
		// is Mathf.Lerp(0.9, 0, 0.5) = 0.45.
		if(GfxSettings.Shadows)
            sun.shadowStrength = Mathf.Lerp(0.9f, 0f, Mathf.Abs(12f - debugTime) / 12f);

        if(GfxSettings.PostEffects)
        {
        }
	}
	
	/// <summary>
	/// One lighting keyframe; time is its hour in the 0–24 cycle.
	/// </summary>
	public struct ToD{
		public float time;
		public Quaternion rotation;
		public Color color;
		public float intensity;
		public float bloomintensity;

		public Color ambientLight;
		public Color fogColor;
		public Color directional;
		public Color ambient;
		public Color xclouds;
		public Color background;
	}
}
