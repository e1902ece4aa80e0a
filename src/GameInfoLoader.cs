/*
 * Describes playable maps and builds lists of them from XML. BaseMapInfo reads id, level, faction
 * list, theme and day/night offset. CampaignMapInfo adds per-faction player types and a points
 * threshold compared against SystemPlayer. MultiMapInfo is built in code from a level name or from
 * a campaign. GameInfoLoader parses an XML string and creates one T for each child of the xml root
 * with the requested name, numbering them in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class BaseMapInfo
{
	public string Id { get; protected set; }

	public string Level { get; protected set; }

	public List<Factions> FactionAssignments { get; protected set; }

	public VisualThemes VisualTheme { get; protected set; }

	public int DayNightCycleOffset { get; protected set; }

	public int Index { get; set; }

	public virtual void LoadFromXml(XmlNode node)
	{
		Id = node.GetAttribute("id", string.Empty);
		Level = node.GetElement("level", string.Empty);
		// Each child element's text is one integer faction value, and int.Parse throws on anything
		// else. A missing list becomes empty rather than null.
		XmlNode xmlNode = node["faction_assignments"];
		if (xmlNode != null)
		{
			FactionAssignments = new List<Factions>(xmlNode.ChildNodes.Count);
			foreach (XmlElement childNode in xmlNode.ChildNodes)
			{
				FactionAssignments.Add((Factions)int.Parse(childNode.InnerXml));
			}
		}
		else
		{
			FactionAssignments = new List<Factions>();
		}
		// A missing or unparsable visual_theme or day_night_cycle_offset reads as 0.
		VisualTheme = (VisualThemes)node.GetElement("visual_theme", 0);
		DayNightCycleOffset = node.GetElement("day_night_cycle_offset", 0);
	}

	public override string ToString()
	{
		return string.Format("[BaseMapInfo: Id={0}, Level={1}, FactionAssignments={2}, VisualTheme={3}]", Id, Level, FactionAssignments, VisualTheme);
	}
}
public sealed class TutorialMapInfo : BaseMapInfo
{
}
public sealed class CampaignMapInfo : BaseMapInfo
{
	public List<DifficultyLevel> PlayerTypes { get; private set; }

	public int EmoRequirements { get; private set; }

	public bool IsUnlocked
	{
		get
		{
			// Unlocked once the player's total points reach the requirement.
			return EmoRequirements <= SystemPlayer.GetEmoPoints();
		}
	}

	public override void LoadFromXml(XmlNode node)
	{
		base.LoadFromXml(node);
		XmlNode xmlNode = node["faction_player_types"];
		if (xmlNode != null)
		{
			PlayerTypes = new List<DifficultyLevel>(xmlNode.ChildNodes.Count);
			foreach (XmlElement childNode in xmlNode.ChildNodes)
			{
				PlayerTypes.Add((DifficultyLevel)int.Parse(childNode.InnerXml));
			}
		}
		else
		{
			PlayerTypes = new List<DifficultyLevel>();
		}
		EmoRequirements = node.GetElement("emo_points_required", 0);
	}

	public override string ToString()
	{
		return string.Format("[{0} PlayerTypes={1}, EmoRequirements={2}, IsUnlocked={3}]", base.ToString(), PlayerTypes, EmoRequirements, IsUnlocked);
	}

	public static CampaignMapInfo GetLastCampaign(List<CampaignMapInfo> campaigns)
	{
		// Scans from the end, so the latest campaign in list order that has any points wins;
		// returns null when none has points.
		for (int i = campaigns.Count - 1; i >= 0; i--)
		{
			CampaignMapInfo campaignMapInfo = campaigns[i];
			if (SystemPlayer.GetEmoPointsForMap(campaignMapInfo.Id) > 0)
			{
				return campaignMapInfo;
			}
		}
		return null;
	}
}
public class MultiMapInfo : BaseMapInfo
{
	public int EmoRequirements { get; private set; }

	public bool IsUnlocked
	{
		get
		{
			return EmoRequirements <= SystemPlayer.GetEmoPoints();
		}
	}

	public MultiMapInfo(string level)
	{
		// The level name doubles as Id; the faction list starts empty and is filled through
		// AddFaction.
		base.Id = (base.Level = level);
		base.FactionAssignments = new List<Factions>();
		EmoRequirements = 0;
		RandomizeTheme();
	}

	public MultiMapInfo(CampaignMapInfo campaign)
	{
		base.Id = (base.Level = campaign.Level);
		base.FactionAssignments = new List<Factions>();
		base.VisualTheme = campaign.VisualTheme;
		base.DayNightCycleOffset = campaign.DayNightCycleOffset;
		// Copies theme and offset instead of randomizing them, so the map keeps the campaign's
		// look.
		EmoRequirements = campaign.EmoRequirements;
	}

	public void AddFaction(Factions faction)
	{
		FactionAssignments.Add(faction);
	}

	public void RandomizeTheme()
	{
		// Range with int arguments excludes the upper bound, giving themes 0 to 2 and offsets 0 to
		// 750.
		base.VisualTheme = (VisualThemes)UnityEngine.Random.Range(0, 3);
		base.DayNightCycleOffset = UnityEngine.Random.Range(0, 751);
	}

	public override string ToString()
	{
		return string.Format("[MultiMapInfo: Emo={0}, IsUnlocked={1}]", EmoRequirements, IsUnlocked);
	}
}
public sealed class GameInfoLoader<T> where T : BaseMapInfo, new()
{
	public List<T> Infos { get; private set; }

	public GameInfoLoader(string infoXml, string infoNodeName)
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.LoadXml(infoXml);
		// The root element must be named xml; any other root leaves xmlDocument["xml"] null.
		LoadFromXml(xmlDocument["xml"], infoNodeName);
	}

	private void LoadFromXml(XmlNode xmlNode, string infoNodeName)
	{
		Infos = new List<T>();
		int index = 0;
		foreach (XmlNode childNode in xmlNode.ChildNodes)
		{
			if (childNode.LocalName == infoNodeName)
			{
				T info = new T();
				info.LoadFromXml(childNode);
				// Index counts only matching nodes. With children a, b, a and name a, the two
				// infos get indexes 0 and 1.
				info.Index = index++;
				Infos.Add(info);
			}
		}
	}
}
