/*
 * Extension helpers that read XML attributes and child elements with a fallback value, and that
 * write attributes and elements back. The typed attribute readers go through the string
 * GetAttribute, which yields null for a missing attribute, so their fallback covers both absent
 * and unparsable values. Doubles are read and written with the invariant culture, so decimal
 * points do not depend on the locale.
 */
using System.Globalization;
using System.Xml;

public static class Extensions
{
	public static string GetAttribute(this XmlNode node, string attr)
	{
		XmlAttribute xmlAttribute = node.Attributes[attr];
		if (xmlAttribute != null)
		{
			return xmlAttribute.Value;
		}
		return null;
	}

	public static string GetAttribute(this XmlNode node, string attr, string defValue)
	{
		XmlAttribute xmlAttribute = node.Attributes[attr];
		if (xmlAttribute != null)
		{
			return xmlAttribute.Value;
		}
		return defValue;
	}

	public static int GetAttribute(this XmlNode node, string attr, int defValue)
	{
		string attribute = node.GetAttribute(attr);
		int result = defValue;
		// TryParse overwrites result even when it fails, which is why defValue is returned
		// explicitly on that path.
		if (attribute != null && int.TryParse(attribute, out result))
		{
			return result;
		}
		return defValue;
	}

	public static bool GetAttribute(this XmlNode node, string attr, bool defValue)
	{
		string attribute = node.GetAttribute(attr);
		bool result = defValue;
		if (attribute != null && bool.TryParse(attribute, out result))
		{
			return result;
		}
		return defValue;
	}

	public static double GetAttribute(this XmlNode node, string attr, double defValue)
	{
		string attribute = node.GetAttribute(attr);
		double result = defValue;
		if (attribute != null && double.TryParse(attribute, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defValue;
	}

	public static string GetElement(this XmlNode node, string element, string defValue)
	{
		XmlElement xmlElement = node[element];
		return (xmlElement != null) ? xmlElement.InnerText : defValue;
	}

	public static int GetElement(this XmlNode node, string element, int defValue)
	{
		XmlElement xmlElement = node[element];
		if (xmlElement == null)
		{
			return defValue;
		}
		int result = defValue;
		// Unlike the attribute readers, unparsable element text yields 0 here because TryParse
		// sets result to 0 on failure; only a missing element gives defValue.
		int.TryParse(xmlElement.InnerText, out result);
		return result;
	}

	public static bool GetElement(this XmlNode node, string element, bool defValue)
	{
		XmlElement xmlElement = node[element];
		if (xmlElement == null)
		{
			return defValue;
		}
		bool result = defValue;
		// Likewise, unparsable text yields false here, and only a missing element gives defValue.
		bool.TryParse(xmlElement.InnerText, out result);
		return result;
	}

	public static void AddAttribute(this XmlNode node, string name, string value)
	{
		XmlAttribute xmlAttribute = node.OwnerDocument.CreateAttribute(name);
		xmlAttribute.Value = value;
		node.Attributes.Append(xmlAttribute);
	}

	public static void AddAttribute(this XmlNode node, string name, double value, double @default)
	{
		// A value equal to the default is not written; a reader given the same default restores
		// it. The comparison is exact.
		if (value != @default)
		{
			node.AddAttribute(name, value.ToString(CultureInfo.InvariantCulture));
		}
	}

	public static void AddAttribute<T>(this XmlNode node, string name, T value, T @default)
	{
		// A null value, or one whose Equals matches @default, writes nothing.
		if (value != null && !value.Equals(@default))
		{
			node.AddAttribute(name, value.ToString());
		}
	}

	public static XmlElement AddElement(this XmlNode node, string name)
	{
		// An XmlDocument has no OwnerDocument, so the document itself creates the element when a
		// root is added.
		XmlElement xmlElement = ((node.OwnerDocument != null) ? node.OwnerDocument : (node as XmlDocument)).CreateElement(name);
		node.AppendChild(xmlElement);
		return xmlElement;
	}
}
