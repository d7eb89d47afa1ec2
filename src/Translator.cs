/*
 * Loads translations from the language XML resource, picks the language from Steam when it is
 * running, then rewrites every label and tooltip under /UIRoot whose name or tooltip starts with
 * '@'. Translate looks up one key in the current language.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Random = UnityEngine.Random;
public class Translator : MonoBehaviour
{
	public enum Lang
	{
		en,
		cn,
		cnt,
		tr,
		pol,
		End,
	}


	public static Translator Instance { get; private set;} 

	public Lang language = Lang.en;
	private Dictionary<string, string>[] langs;

	IEnumerator Start()
	{
		Instance = this;
		// One dictionary per language, sized by the End marker, so each enum value before End gets
		// a table.
		langs = new Dictionary<string, string>[(int)Lang.End];
		for(int i = 0 ; i < langs.Length ; ++i)
			langs[i] = new Dictionary<string, string>();
		var xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		var asset = Resources.Load("language") as TextAsset;
		using(var stream = new MemoryStream(asset.bytes))
		{
			xmlDoc.Load(stream);
			var lang = xmlDoc.SelectSingleNode("root");
			foreach(XmlNode group in lang.ChildNodes)
			{
				foreach(XmlNode n in group.ChildNodes)
				{
					try
					{
						var attributes = n.Attributes;
						// Each element's name is the key and its en, cn, cnt, tr and pol
						// attributes are the texts. A repeated key or a missing attribute is
						// logged and the entry skipped, though languages written before the
						// missing attribute keep their text.
						if(langs[(int)Lang.en].ContainsKey(n.Name))
							throw new System.Exception("same trans name:" + n.Name);
						langs[(int)Lang.en][n.Name] = attributes["en"].Value;
						langs[(int)Lang.cn][n.Name] = attributes["cn"].Value;
						langs[(int)Lang.cnt][n.Name] = attributes["cnt"].Value;
						langs[(int)Lang.tr][n.Name] = attributes["tr"].Value;
						langs[(int)Lang.pol][n.Name] = attributes["pol"].Value;
					}
					catch(Exception e)
					{
						Debug.LogError(e.Message + ":"+ e.StackTrace );
					}
				}
			}
		}
		if(SteamManager.Initialized)
		{
			var lang = Steamworks.SteamApps.GetCurrentGameLanguage();
			Debug.Log("language set to:" + lang);
			// A Steam language not listed here keeps the inspector value.
			switch(lang)
			{
			case "english":
				language = Lang.en;
				break;
			case "schinese":
				language = Lang.cn;
				break;
			case "tchinese":
				language = Lang.cnt;
				break;
			case "turkish":
				language = Lang.tr;
				break;
			case "polish":
				language = Lang.pol;
				break;
			}
		}
		yield return new WaitForFixedUpdate();
		Refresh();
	}
	
	void OnValidate()
	{
		if(langs == null)
			return;
		Refresh();
	}

	void Refresh()
	{
		var rt = GameObject.Find("/UIRoot");
		if(rt)
		{
			var labels = rt.GetComponentsInChildren<dfLabel>(true);
			var lang = langs[(int)language];
			foreach(var l in labels)
			{
				if(l.name[0] == '@')
				{
					var name = l.name.Substring(1);
					if(lang.ContainsKey(name))
						l.Text = lang[name];
				}
			}
			
			var controls = rt.GetComponentsInChildren<dfControl>(true);
			foreach(var c in controls)
			{
				// Only the first word after '@' is the key: '@buy now' looks up 'buy' and replaces
				// '@buy', keeping ' now'.
				if(!string.IsNullOrEmpty(c.Tooltip) && c.Tooltip[0] == '@')
				{
					var str = c.Tooltip.Substring(1);
					if(str.IndexOf(' ') != -1)
						str = str.Substring(0, str.IndexOf(' '));
					if(lang.ContainsKey(str))
					{
						c.Tooltip = c.Tooltip.Replace("@" + str, lang[str]);
					}
				}
			}
		}
	}
	
	public string Translate(string name)
	{
		var lang = langs[(int)language];
		if(lang.ContainsKey(name))
		{
			return lang[name];
		}
		// A missing key returns a marked placeholder instead of throwing.
		return "forget translate:" + name;
	}
}
