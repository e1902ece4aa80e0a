/*
 * Reads a saved level record from XML into a fixed 11 by 11 grid of tiles. LevelInfo takes the
 * Record root, reads the level name and tile spacing, then reads map state from the Map child. It
 * creates a TileProperty for each Tile with at least one layer and stores it at the row and column
 * derived from its Province_ name. Cells of tiles without layers stay null, and VisibleTileCount
 * counts the filled ones. TileProperty reads position, faction, and per-building totals and active
 * counts from its child elements.
 */
using UnityEngine;
using System.Xml;

public class LevelInfo
{
	public static readonly int MaxRows = 11;

	public static readonly int MaxColumns = 11;

	public string Name { get; private set; }

	public double TileDistance { get; private set; }

	public float TimeElapsed { get; private set; }

	public int Number { get; private set; }

	public string Action { get; private set; }

	public int Round { get; private set; }

	public TileProperty[,] TileProperties { get; private set; }

	public int VisibleTileCount { get; private set; }

	public int Columns { get; private set; }

	public int Rows { get; private set; }

	public LevelInfo(string xml)
	{
		// Set before loading; GetTile uses these to split a flat index.
		Columns = MaxColumns;
		Rows = MaxRows;
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.LoadXml(xml);
		LoadFromXml(xmlDocument["Record"]);
	}

		public void LoadFromXml(XmlNode node)
	{
		Name = node.GetAttribute("LevelFilename", string.Empty);
		TileDistance = node.GetAttribute("TileDistance", 27.5);
		// Map must be present; the reads below go through this node.
		XmlNode xmlNode = node["Map"];
		// Read through the integer overload, so only whole-number text is accepted and anything
		// else gives 0.
		TimeElapsed = xmlNode.GetAttribute("TimeElapsed", 0);
		Number = xmlNode.GetAttribute("Number", 1);
		Action = xmlNode.GetAttribute("Action", "Start");
		Round = xmlNode.GetAttribute("Round", 0);
		TileProperties = new TileProperty[MaxRows, MaxColumns];
		VisibleTileCount = 0;
		foreach (XmlNode childNode in xmlNode.ChildNodes)
		{
			if (childNode.LocalName != "Tile")
			{
				continue;
			}
			// Tiles whose NrLayers value is 0 or missing are skipped and leave their cell null;
			// the NrLayers element itself must exist.
			int layers = childNode["NrLayers"].GetAttribute("Value", 0);
			if (layers > 0)
			{
				TileProperty tileProperty = new TileProperty(childNode);
				TileProperties[tileProperty.Row, tileProperty.Column] = tileProperty;
				VisibleTileCount++;
			}
		}
	}

		public void SaveToXml(XmlNode node)
    {
    }

		public TileProperty GetTile(int idx)
	{
		// Flat index to cell; for example, idx 25 gives row 2, column 3.
		int row = idx / Rows;
		int column = idx % Columns;
		return TileProperties[row, column];
	}
}

public class TileProperty
{
	public string Name { get; private set; }

	public int TileIndex { get; private set; }

	public int Row { get; private set; }

	public int Column { get; private set; }

	public Vector3 Position { get; private set; }

	public int Layers { get; set; }

	public int Faction { get; private set; }

	public string FactionName { get; private set; }

	public int TotalSoldiers { get; set; }

	public int ActiveSoldiers { get; private set; }

	public int TotalHarvesters { get; set; }

	public int ActiveHarvesters { get; private set; }

	public int TotalBaracks { get; set; }

	public int ActiveBaracks { get; private set; }

	public int TotalCannons { get; set; }

	public int ActiveCannons { get; private set; }

	public int TotalShells { get; set; }

	public int ActiveShells { get; private set; }

	public TileProperty(XmlNode node)
	{
		LoadFromXml(node);
	}

	public void LoadFromXml(XmlNode node)
	{
		Name = node.GetAttribute("Name", string.Empty);
		Layers = node["NrLayers"].GetAttribute("Value", 0);
		// Names have the form Province_N with N starting at 1, so Province_14 gives TileIndex 13,
		// row 1, column 2. int.Parse throws if the rest is not a number.
		TileIndex = int.Parse(Name.Replace("Province_", string.Empty)) - 1;
		Row = TileIndex / LevelInfo.MaxRows;
		Column = TileIndex % LevelInfo.MaxColumns;
		XmlNode xmlNode = node["Position"];
		// Missing coordinates default to 0; values are read as invariant-culture doubles and
		// narrowed to float.
		Position = new Vector3((float)xmlNode.GetAttribute("X", 0.0), (float)xmlNode.GetAttribute("Y", 0.0), (float)xmlNode.GetAttribute("Z", 0.0));
		Faction = node["Faction"].GetAttribute("Id", 0);
		// A missing Name falls back to Neutral.
		FactionName = Extensions.GetAttribute(node["Faction"], "Name", "Neutral");
		// Each counter element must exist; a missing attribute on it reads as 0.
		TotalSoldiers = node["NrUnits"].GetAttribute("Value", 0);
		ActiveSoldiers = node["NrUnits"].GetAttribute("Active", 0);
		TotalHarvesters = node["NrRefineries"].GetAttribute("Value", 0);
		ActiveHarvesters = node["NrRefineries"].GetAttribute("Active", 0);
		TotalBaracks = node["NrBarracks"].GetAttribute("Value", 0);
		ActiveBaracks = node["NrBarracks"].GetAttribute("Active", 0);
		TotalCannons = node["NrCannons"].GetAttribute("Value", 0);
		ActiveCannons = node["NrCannons"].GetAttribute("Active", 0);
		TotalShells = node["NrShells"].GetAttribute("Value", 0);
		ActiveShells = node["NrShells"].GetAttribute("Active", 0);
	}

	public void SaveToXml(XmlNode node)
	{
	}
}
