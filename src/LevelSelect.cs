using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level picker drawn with OnGUI; kept across scene loads so the chosen TextAsset stays readable in
/// the loaded scene.
/// </summary>
public class LevelSelect : MonoBehaviour
{
    public List<TextAsset> Levels;   //Files from set Levels
    
    private string[] levelText;      //Levels converted to a String Array for the Grid
    public TextAsset level;          //Only Set to the really choosed level

    private bool show = true;

    void Start()
    {
        levelText = new string[Levels.Count];      //Better than Levels.ToString()

        for(int i=0; i<Levels.Count; i++)
        {
            levelText[i]=Levels[i].name;    //.name to get the actual filename                  
        }

        DontDestroyOnLoad(gameObject);
    }

    void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			show = !show;   //Toggle Button
		}
	}

	void OnGUI()
	{
		// Draw button in the top right corner of the screen.
	    if (GUI.Button(new Rect(Screen.width - 70, 20, 50, 50), "Esc"))
			show = !show;
		
		if (!show)
			return;
		
		GUI.Label(new Rect(350, 50, 200, 50), "SELECT LEVEL");
		
		
		// Passing -1 selects nothing, so a return of 0 or more means a cell was clicked this
		// frame.
		int value = GUI.SelectionGrid(new Rect(100,100,600,300), -1, levelText, 6);
		
		if (value >= 0) //Value >= 0 for Clicked //-1 Ignored //<0 Error!
		{
			level = Levels[value];
			// The level's seats (factions, the human seat, computer levels) are those of its first campaign map.
			CampaignMapInfo seats = new GameInfoLoader<CampaignMapInfo>(((TextAsset)Resources.Load("campaign_info")).text, "campaign_map").Infos.Find(m => m.Level == level.name);
			TileLoader.SelectedMapInfo = seats;
			PlayerInfos.SetupForCampaign(seats);
			TurnTimer.TargetTime = TimeLimits.Unlimited;
			Application.LoadLevel("CampaignInGame");
			// Hides the grid after loading, since this object survives the scene change.
			show = false;
		}
	}
	
}
