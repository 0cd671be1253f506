/*
 * Builds lists of FMC_ChangeElement rows that show how properties differ between an old and a new
 * XML node. ChangeElementsForFileElement_Queries runs each query through
 * ChangeElementsForSingleProperty. That method reads one XPath value from each side, optionally
 * filters it, and hands it to BuildFinalChangeElements, which classifies it as added, deleted,
 * unchanged or changed. CSS values are split into per-rule dictionaries and compared one rule at a
 * time through DumpSingleCSSChangeRow. The small factory methods create text rows that carry only
 * a title, or a title and one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace FMComparison_Core
{

public partial class FMC_RecordDeltaAnnotator
	{
	/// <summary>
	/// Turns each pair of hex digits into one char, so "41" gives "A". An odd length makes the last
	/// Substring throw ArgumentOutOfRangeException, and a non-hex digit throws FormatException.
	/// </summary>
	private string PP_HexToText(string hexStringVal)
			{
			if (hexStringVal == null) { return "";  }  

			if (hexStringVal == "") { return "";  }

			System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

			for (int i = 0; i < hexStringVal.Length; i += 2)
				{
				string hs = hexStringVal.Substring(i, 2);
				sBuilder.Append(Convert.ToChar(Convert.ToUInt32(hs, 16)));
				}

			return sBuilder.ToString();
			}

	/// <summary>
	/// Each factory makes a Text row that differs only in its row type. ReportWithTitleAndNumber
	/// and ChildButtonWithTitleAndID also carry a second value.
	/// </summary>
	private FMC_ChangeElement CategoryWithTitle(string title)
			{
			return new FMC_ChangeElement(title, null, null, FMC_ChangeRowType.Category, FMC_ChangeDisplayType.Text);
			}

	private FMC_ChangeElement SubcategoryWithTitle(string title)
			{
			return new FMC_ChangeElement(title, null, null, FMC_ChangeRowType.Subcategory, FMC_ChangeDisplayType.Text);
			}
	private FMC_ChangeElement HeaderWithTitle(string title)
			{
			return new FMC_ChangeElement(title, null, null, FMC_ChangeRowType.Header, FMC_ChangeDisplayType.Text);
			}

	private FMC_ChangeElement TitleRowWithTitle(string title)
			{
			return new FMC_ChangeElement(title, null, null, FMC_ChangeRowType.Title, FMC_ChangeDisplayType.Text);
			}

	private FMC_ChangeElement MessageWithTitle(string title) 
			{
			return new FMC_ChangeElement(title, null, null, FMC_ChangeRowType.Message, FMC_ChangeDisplayType.Text);
			}

	private FMC_ChangeElement NoteWithTitle(string title) 
			{
			return new FMC_ChangeElement(title, null, null, FMC_ChangeRowType.Note, FMC_ChangeDisplayType.Text);
			}

	private FMC_ChangeElement ReportWithTitleAndNumber(string title, string value)
			{
			return new FMC_ChangeElement(title, value, null, FMC_ChangeRowType.NoChange, FMC_ChangeDisplayType.Text);
			}


	private FMC_ChangeElement ChildButtonWithTitleAndID(string title, string id)
			{
			return new FMC_ChangeElement(title, id, null, FMC_ChangeRowType.ChildButton, FMC_ChangeDisplayType.Text);
			}

	/// <summary>
	/// Adds the header only when at least one row came back. With no queries, or no rows, the
	/// result is an empty list with no header.
	/// </summary>
	public List<FMC_ChangeElement> ChangeElementsForFileElement_Queries(
		string elemID, 
		XmlNode oldXML, 
		XmlNode newXML, 
		string sectionHeader, 
		List<FMC_ChangePropertyQuery> queries)
			{

			List<FMC_ChangeElement> queryResults = new List<FMC_ChangeElement>();

			queries.ForEach(query => {
				List<FMC_ChangeElement> res = ChangeElementsForSingleProperty(
					elemID,
					oldXML,
					newXML,
					query.description,
					query.xPath,
					query.displayTypeEnumerated,
					query.postProcessFilter);
				queryResults.AddRange(res);
			});
        
			List<FMC_ChangeElement> properties = new List<FMC_ChangeElement>();
			// No rows are filtered out by type, so NoChange rows count here. A section where
			// nothing differs still gets its header row.
			List<FMC_ChangeElement> realChanges = queryResults.FindAll(x => x != null);

			if (realChanges.Count > 0)
				{
				if ((sectionHeader != null) && (sectionHeader != ""))
					{
					properties.Add(HeaderWithTitle(sectionHeader));
					}
				properties.AddRange(realChanges);
				}

			return properties; 
			}

	public List<FMC_ChangeElement> ChangeElementsForSingleProperty(
			string elemID, 
			XmlNode oldXML, 
			XmlNode newXML, 
			string desc, 
			string xpath, 
			FMC_ChangeDisplayType displayType, 
			Func<string, string> postProcessFilter = null)
			{
			// stringForPath gives "" for a null node. A side that is missing therefore arrives as
			// "", and its node's nullness, not its value, marks it as added or deleted.
			string oldResult = oldXML.stringForPath(xpath);  
			string newResult = newXML.stringForPath(xpath);

			// The filter runs on both sides, so the comparison below uses the filtered values. It
			// also receives "" for a missing node.
			if (postProcessFilter != null)
				{
				oldResult = postProcessFilter(oldResult);  
				newResult = postProcessFilter(newResult);
				}

			return BuildFinalChangeElements(desc, 
				oldResult, 
				newResult, 
				displayType, 
				oldXML, 
				newXML );
			}

	public List<FMC_ChangeElement> BuildFinalChangeElements(string desc,
				string oldVal,
				string newVal,
				FMC_ChangeDisplayType displayType,
				XmlNode oldXML, 
				XmlNode newXML)
			{
			List<FMC_ChangeElement> result = new List<FMC_ChangeElement>();  

			// Multi-line display types get a title row first, so their bodies appear under a
			// heading. The CSS branch adds its per-rule rows after that title.
			if ((displayType == FMC_ChangeDisplayType.Calculation ) 
				|| (displayType == FMC_ChangeDisplayType.CSS) 
				|| (displayType == FMC_ChangeDisplayType.List) 
				|| (displayType == FMC_ChangeDisplayType.ImageB64)) 
				{
				if ((desc != null) && (desc != ""))
					{
					result.Add(TitleRowWithTitle(desc));
					}
				}

			// Node presence is checked before values. When both nodes are null, both values are
			// "", which falls through to the equality branch and gives NoChange.
			if (oldXML != null && newXML == null)
				{
				if (displayType == FMC_ChangeDisplayType.Boolean)
					{
					oldVal = ApplyTruthiness(oldVal);
					}
				else if (displayType == FMC_ChangeDisplayType.Number)
					{
					oldVal = ApplyNonNull(oldVal);
					}
				result.Add(new FMC_ChangeElement(desc, oldVal, /*modVal*/null, FMC_ChangeRowType.Deleted, displayType));
				}
			else if (oldXML == null && newXML != null)
				{
				if (displayType == FMC_ChangeDisplayType.Boolean)
					{
					newVal = ApplyTruthiness(newVal);
					}
				else if (displayType == FMC_ChangeDisplayType.Number)
					{
					newVal = ApplyNonNull(newVal);
					}
				result.Add(new FMC_ChangeElement(desc, newVal, /*modVal */null, FMC_ChangeRowType.Added, displayType));
				}
			else if ((oldVal == newVal))
				{
				//  none of these things are true, so conclude that there is "no change"
				if (displayType == FMC_ChangeDisplayType.Boolean)
					{
					oldVal = ApplyTruthiness(oldVal);
					}
				else if (displayType == FMC_ChangeDisplayType.Number)
					{
					oldVal = ApplyNonNull(oldVal);
					}
				// Equal values give one NoChange row holding the old value. For CSS this means an
				// unchanged stylesheet yields a single whole-text row rather than one row per
				// rule.
				result.Add(new FMC_ChangeElement(desc, oldVal, /*modVal*/null, FMC_ChangeRowType.NoChange, displayType));
				}
			else if (displayType == FMC_ChangeDisplayType.Boolean)
				{
				//  if the boolean values were not equal, then this was a change 
				//   and we just need to show new and old values 
				oldVal = ApplyTruthiness(oldVal);
				// Only the exact string "True" shows as True. For example, old "true" and new ""
				// differ as strings, but both display as False in this Change row.
				newVal = ApplyTruthiness(newVal);
				result.Add(new FMC_ChangeElement(desc, oldVal, newVal, FMC_ChangeRowType.Change, displayType));
				}
			else if (displayType == FMC_ChangeDisplayType.Number)
				{
				// Numbers are compared as strings, so "1" and "1.0" count as a change.
				oldVal = ApplyNonNull(oldVal);
				newVal = ApplyNonNull(newVal);
				result.Add(new FMC_ChangeElement(desc, oldVal, newVal, FMC_ChangeRowType.Change, displayType));
				}
			else if (displayType == FMC_ChangeDisplayType.CSS) 
				{
				//    For CSS, the old & new vals contain all the CSS from layout and object styles
				List<FMC_ChangeElement> changes = BreakCSSIntoChangesByCSSNode(oldVal, newVal);
				result.AddRange(changes);
				}
			else 
				{
				//  is this a change of some kind?- at this point we can only assume so and report it
				result.Add(new FMC_ChangeElement(desc, oldVal, newVal, FMC_ChangeRowType.Change, displayType));
				}

			return result; 
			}
           
		//  this function takes the CSS and breaks it up by individual 
		//  CSS class or element entries so that we can compare them one by one and show 
		//  the changes 
	private List<FMC_ChangeElement> BreakCSSIntoChangesByCSSNode(string oldVal, string newVal)
			{
			// Each key found on either side produces exactly one row, in the order set below.
			List<FMC_ChangeElement> results = new List<FMC_ChangeElement>();

			//  first thing is to get the CSS broken into dictionaries by css class
			Dictionary<string, string> oldCSS = CSSToCSSDictionary(oldVal);
			Dictionary<string, string> newCSS = CSSToCSSDictionary(newVal);

			//  now we need to iterate through all the keys and find any that are present in one but not the other!
			Dictionary<string, string>.KeyCollection oldKeys = oldCSS.Keys;
			Dictionary<string, string>.KeyCollection newKeys = newCSS.Keys;

			// Union removes only exact duplicates, so "Body" and "body" stay as two keys. The
			// lower-case ordering places them next to each other.
			IEnumerable<string> keys = oldKeys.Union(newKeys).OrderBy(key=>key.ToLower());
			
			foreach (var key in keys)
				{
				// Trimming before the comparison means whitespace differences at a rule's ends
				// count as no change. A key missing on one side gives null there.
				string oldString = oldCSS.ContainsKey(key) ? oldCSS[key].Trim() : null;
				string modString = newCSS.ContainsKey(key) ? newCSS[key].Trim() : null;

				results.Add(DumpSingleCSSChangeRow(key, oldString, modString, FMC_ChangeDisplayType.CSS ));
				}

			return results;
			}

	/// <summary>
	/// The checks run in order. Equal strings, including both null, give NoChange. Two non-empty
	/// strings give Change. Otherwise an empty side means Added or Deleted. Null and "" are unequal
	/// yet both count as empty: old "" with new null becomes Added holding a null value.
	/// </summary>
	public FMC_ChangeElement DumpSingleCSSChangeRow(
			string description, 
			string oldString, 
			string modString,
			FMC_ChangeDisplayType displayType)
			{
			if (oldString == modString)
				{
				return new FMC_ChangeElement(description, oldString, /*modVal:*/ null, FMC_ChangeRowType.NoChange, displayType);
				}

			if ( !string.IsNullOrEmpty(oldString) && !string.IsNullOrEmpty(modString))
				{
				return new FMC_ChangeElement(description, oldString, modString, FMC_ChangeRowType.Change, displayType );
				}

			if (string.IsNullOrEmpty(oldString))
				{
				return new FMC_ChangeElement(description, modString, /*modVal:*/ null, FMC_ChangeRowType.Added, displayType );
				}

			if (string.IsNullOrEmpty(modString))
				{
				return new FMC_ChangeElement(description, oldString, /*modVal:*/ null, FMC_ChangeRowType.Deleted, displayType );
				}

			return new FMC_ChangeElement(description, oldString, modString, FMC_ChangeRowType.UNKNOWN, displayType ); 
			}

	/// <summary>
	/// Splits the text at each '}', keyed by the text before the first newline, or before the '{'
	/// when the whole rule sits on one line. A repeated selector keeps only its last rule.
	/// </summary>
	private Dictionary<string, string> CSSToCSSDictionary(string css)
			{
			// A null stylesheet gives an empty dictionary, so the other side's rules all show as
			// Added or Deleted.
			Dictionary<string, string> results = new Dictionary<string, string>();
			if (css == null)
				{
				return results;
				}

			//  remove the comments that FMP adds for object styles!
			css = css.Replace("/* Object Styles */", "");
			css = css.Replace("/* Custom Styles */", "");

			// Splitting removes each '}', so one is appended back to every piece. The trailing
			// piece after the last '}' becomes just "}", which has no '{', gets an empty key and
			// is skipped.
			List<string> elements = (new List<string>(css.Split('}')));

			elements.ConvertAll(node => node + "}").ForEach(node =>
				{
				// The value stored is the untrimmed piece, so leading newlines stay in it until
				// the caller trims. Trimming the key removes a trailing '\r' left by CRLF line
				// endings.
				string elementKey = node.Trim().GetUntilOrEmpty("\n").Trim();
				if (elementKey == "")
					{
					elementKey = node.Trim().GetUntilOrEmpty("{").Trim();
					}

				if (elementKey != "")
					{
					results[elementKey] = node;
					}
				});

			return results;
			}

	/// <summary>
	/// The check is case-sensitive, so null, "", "true" and "1" all become "False".
	/// </summary>
	private string ApplyTruthiness(string val)
			{
			if (val != "True")
				{
				return "False";
				}
			return "True";
			}

	/// <summary>
	/// Leaves "" and every non-null string unchanged.
	/// </summary>
	private string ApplyNonNull(string val)
			{
			if (val == null)
				{
				return "";
				}
			return val;
			}

	/// <summary>
	/// nodeFirstForPath returns null for a null node, so either argument may be null. When both are
	/// null the result is false.
	/// </summary>
	private bool IsPathPresentInEitherNode(XmlNode oldXML, XmlNode newXML, string query)
			{
			if (oldXML.nodeFirstForPath(query) != null)
				{
				return true;
				}
			if (newXML.nodeFirstForPath(query) != null)
				{
				return true;
				}
			return false;
			}
	}
}
