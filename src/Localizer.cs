/*
 * Loads translated strings for the chosen language into a static key-to-text map and answers
 * lookups from it. The language is kept in PlayerPrefs, and setting it reloads the map from each
 * TextAsset under the Resources path named after that language. The static constructor either
 * picks a language from the system setting, which also loads the map, or reloads the saved one. A
 * missed lookup yields a "not found" message, which the replacing overloads still edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public static class Localizer {
  //
  // Enums
  //
  public enum Locals {
    English,
    French,
    German,
    Spanish
  };


  //
  // Constants
  //
  private static readonly Locals Default = Locals.English;
  private const string Key = "Local";


  //
  // Static
  //
  private static Dictionary<string, string> Container = new Dictionary<string, string>();

  public static Locals Current {
    get {
      // With nothing saved this returns English's index.
      return (Locals) PlayerPrefs.GetInt(Key, (int) Default);
    }
    set {
      PlayerPrefs.SetInt(Key, (int) value);
      // Reloading here keeps Container matched to the stored language after every assignment.
      Switch();
    }
  }

  static Localizer() {
    // Assigning Current stores the choice and runs Switch, so the first run loads strings too.
    if (!PlayerPrefs.HasKey(Key)) {
      switch (Application.systemLanguage) {
      case SystemLanguage.French:
        Current = Locals.French;
        break;
      case SystemLanguage.German:
        Current = Locals.German;
        break;
      case SystemLanguage.Spanish:
        Current = Locals.Spanish;
        break;
      default:
        Current = Locals.English;
        break;
      }
    }
    else {
      Switch();
    }
  }

  private static void Switch() {
    // Clearing drops the previous language; otherwise its keys would win over the new ones as
    // duplicates.
    Container.Clear();
    // The folder name is the enum name, e.g. French loads "French".
    var lang = Resources.LoadAll(Current.ToString());
    foreach (TextAsset textAsset in lang) {
      AddFrom(textAsset);
    }
  }

  private static void AddFrom(TextAsset asset) {
    var xml = new XmlDocument();
    // Ignore encoding
    var text = new StringReader(asset.text);
    // Exactly one character is discarded, so each asset must start with the one to skip.
    text.Read();
    xml.LoadXml(text.ReadToEnd());

    foreach (XmlNode element in xml["D"].ChildNodes) {
      string key = element.GetElement("L", string.Empty), value = element.GetElement("S", string.Empty);
      // The first value for a key wins; later duplicates are only logged.
      if (Container.ContainsKey(key))
        Debug.Log(string.Format("Key \"{0}\" already in with value: \"{1}\". New Value: \"{2}\".", key, Container[key], value));
      else
        Container.Add(key, value);
    }
  }

  public static string Localize(string str) {
    string returnStr;
    if (!Container.TryGetValue(str, out returnStr)) {
      returnStr = string.Format("Localization not found: {0}", str);
      Debug.Log(returnStr);
    }

    return returnStr;
  }

  public static string Localize(string str, string oldVal, string newVal) {
    string returnStr;
    if (!Container.TryGetValue(str, out returnStr)) {
      returnStr = string.Format("Localization not found: {0}", str);
      Debug.Log(returnStr);
    }

    // On a miss, the replacement runs on the message text.
    return returnStr.Replace(oldVal, newVal);
  }

  public static string Localize(string str, string[] oldVals, string[] newVals) {
    string returnStr;
    if (!Container.TryGetValue(str, out returnStr)) {
      returnStr = string.Format("Localization not found: {0}", str);
      Debug.Log(returnStr);
    }

    // Pairs apply in order, so later replacements see earlier results; with three old and two new
    // values, only two replacements run.
    for (int i = 0; i < oldVals.Length && i < newVals.Length; i++) {
      returnStr = returnStr.Replace(oldVals[i], newVals[i]);
    }

    return returnStr;
  }
}
