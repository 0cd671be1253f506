/*
 * Builds the change rows shown for one FileMaker catalog entry by comparing its old and new XML,
 * for table occurrences, value lists, relationships, custom functions and scripts. Each public
 * method declares groups of labelled XPath queries, hands each group and a section title to
 * ChangeElementsForFileElement_Queries, and appends the returned rows to element.Changes, so the
 * order of the groups is the order of the rows. Parts that are not plain attributes, such as sort
 * orders, join predicates and parameter lists, are flattened into one "\r"-joined string per side
 * and passed to BuildFinalChangeElements. Custom functions and scripts first process their
 * DetailElement, awaiting it, and then copy its rows onto the parent element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace FMComparison_Core
{
	public partial class FMC_RecordDeltaAnnotator
	{

		/// <summary>
		/// Compares a table occurrence in five titled groups: identity and modification data,
		/// options, base table, the CoordRect bounds and the color channels. The same elemID,
		/// oldXML and newXML go to every group call; only the query list and the section title
		/// change.
		/// </summary>
		public void ChangeElementsForFileElement_TableOccurrence(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
		{
			// Reused for each group's result; every result is appended right away, so overwriting
			// it for the next group loses nothing.
			List<FMC_ChangeElement> changeElements;

			List<FMC_ChangePropertyQuery> generalQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("FileMaker Internal ID", "/TableOccurrence/@id", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Name", "/TableOccurrence/@name", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
			};
			// The general section title is built from the element's display category, e.g. a
			// Category_Display of "Table Occurrence" gives "Changes to this Table Occurrence".
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display, generalQueries);
			element.Changes.AddRange(changeElements);

			List<FMC_ChangePropertyQuery> optionsQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Type", "/TableOccurrence/@type", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Height", "/TableOccurrence/@height", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("View State", "/TableOccurrence/@viewState", FMC_ChangeDisplayType.Text),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options", optionsQueries);
			element.Changes.AddRange(changeElements);

			List<FMC_ChangePropertyQuery> baseTableQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Name", "/TableOccurrence/BaseTableSourceReference/@name", FMC_ChangeDisplayType.Text),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Base Table", baseTableQueries);
			element.Changes.AddRange(changeElements);

			List<FMC_ChangePropertyQuery> boundsQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Top", "/TableOccurrence/CoordRect/@top", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Left", "/TableOccurrence/CoordRect/@left", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Bottom", "/TableOccurrence/CoordRect/@bottom", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Right", "/TableOccurrence/CoordRect/@right", FMC_ChangeDisplayType.Number),
			};
			// Each of the four CoordRect edge attributes is its own numeric query, so a change to
			// one edge yields its own row apart from the other three.
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Bounds", boundsQueries);
			element.Changes.AddRange(changeElements);

			List<FMC_ChangePropertyQuery> colorQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Red", "/TableOccurrence/Color/@red", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Green", "/TableOccurrence/Color/@green", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Blue", "/TableOccurrence/Color/@blue", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Alpha", "/TableOccurrence/Color/@alpha", FMC_ChangeDisplayType.Number),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Color", colorQueries);
			element.Changes.AddRange(changeElements);

			return;
		}

		public void ChangeElementsForFileElement_ValueList(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
		{
			List<FMC_ChangeElement> changeElements;

			List<FMC_ChangePropertyQuery> generalQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("FileMaker Internal ID", "/ValueList/@id", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Name", "/ValueList/@name", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
				new FMC_ChangePropertyQuery("Type", "/ValueList/Source/@value", FMC_ChangeDisplayType.Text),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display, generalQueries);
			element.Changes.AddRange(changeElements);

			// Read again here, apart from the query above, so the branches below can test it; a
			// missing XML side yields null, which matches none of the source names.
			string? oldSource = (oldXML != null ? oldXML.stringForPath("/ValueList/Source/@value") : null);
			string? newSource = (newXML != null ? newXML.stringForPath("/ValueList/Source/@value") : null);

			// The checks are not exclusive across sides: when the old source is "Custom" and the
			// new one "FromField", both the Content row and the field sections are built, so a
			// switch of source shows what each side held.
			if (oldSource == "Custom" || newSource == "Custom")
			{
				// The whole CustomValues node is compared as one List-type property rather than
				// value by value.
				var customChange = this.ChangeElementsForSingleProperty(elemID, oldXML, newXML, "Content", "/ValueList/CustomValues", FMC_ChangeDisplayType.List);
				element.Changes.AddRange(customChange);
			}

			if (oldSource == "FromField" || newSource == "FromField")
			{
				// Each field sub-section is built only when its node exists on at least one side,
				// so a value list without a secondary field gets no "Secondary Field" section.
				if (oldXML?.SelectSingleNode("/ValueList/Field/PrimaryField") != null
					|| newXML?.SelectSingleNode("/ValueList/Field/PrimaryField") != null)
				{
					List<FMC_ChangePropertyQuery> baseTableQueries = new List<FMC_ChangePropertyQuery>()
					{
						new FMC_ChangePropertyQuery("Table Occurrence", "/ValueList/Field/PrimaryField/FieldReference/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
						new FMC_ChangePropertyQuery("Field Name", "/ValueList/Field/PrimaryField/FieldReference/@name", FMC_ChangeDisplayType.Text),
						new FMC_ChangePropertyQuery("Show", "/ValueList/Field/PrimaryField/@show", FMC_ChangeDisplayType.Boolean),
						new FMC_ChangePropertyQuery("Sort", "/ValueList/Field/PrimaryField/@sort", FMC_ChangeDisplayType.Boolean),
					};
					changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Primary Field", baseTableQueries);
					element.Changes.AddRange(changeElements);
				}
				if (oldXML?.SelectSingleNode("/ValueList/Field/SecondaryField") != null
					|| newXML?.SelectSingleNode("/ValueList/Field/SecondaryField") != null)
				{
					List<FMC_ChangePropertyQuery> baseTableQueries = new List<FMC_ChangePropertyQuery>()
					{
						new FMC_ChangePropertyQuery("Table Occurrence", "/ValueList/Field/SecondaryField/FieldReference/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
						new FMC_ChangePropertyQuery("Field Name", "/ValueList/Field/SecondaryField/FieldReference/@name", FMC_ChangeDisplayType.Text),
						new FMC_ChangePropertyQuery("Show", "/ValueList/Field/SecondaryField/@show", FMC_ChangeDisplayType.Boolean),
						new FMC_ChangePropertyQuery("Sort", "/ValueList/Field/SecondaryField/@sort", FMC_ChangeDisplayType.Boolean),
					};
					changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Secondary Field", baseTableQueries);
					element.Changes.AddRange(changeElements);
				}
				// Show Related takes its table occurrence from a TableOccurrenceReference directly
				// under ShowRelated, not from a FieldReference as the two field sections do.
				if (oldXML?.SelectSingleNode("/ValueList/Field/ShowRelated") != null
					|| newXML?.SelectSingleNode("/ValueList/Field/ShowRelated") != null)
				{
					List<FMC_ChangePropertyQuery> baseTableQueries = new List<FMC_ChangePropertyQuery>()
					{
						new FMC_ChangePropertyQuery("Table Occurrence", "/ValueList/Field/ShowRelated/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
						new FMC_ChangePropertyQuery("Value", "/ValueList/Field/ShowRelated/@value", FMC_ChangeDisplayType.Boolean),
					};
					changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Show Related", baseTableQueries);
					element.Changes.AddRange(changeElements);
				}
			}

			if (oldSource == "External" || newSource == "External")
			{
				// An external list is described by the remote value list name, the file reference
				// name and its UniversalPathList, the last compared with the Calculation display
				// type.
				List<FMC_ChangePropertyQuery> remoteFileQueries = new List<FMC_ChangePropertyQuery>()
				{
					new FMC_ChangePropertyQuery("Remote Value List Name", "/ValueList/External/ValueListReference/@name", FMC_ChangeDisplayType.Text),
					new FMC_ChangePropertyQuery("Remote File Reference", "/ValueList/External/FileReference/@name", FMC_ChangeDisplayType.Text),
					new FMC_ChangePropertyQuery("Paths", "/ValueList/External/FileReference/UniversalPathList", FMC_ChangeDisplayType.Calculation),
				};
				changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "From Remote File", remoteFileQueries);
				element.Changes.AddRange(changeElements);
			}

			return;
		}



		/// <summary>
		/// Compares a relationship: general rows, then three headed sections. The heading rows from
		/// CategoryWithTitle are added before each section's rows and unconditionally, so all three
		/// headings are added even when a section yields no rows.
		/// </summary>
		public void ChangeElementsForFileElement_Relationship(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
		{
			List<FMC_ChangeElement> changeElements;

			List<FMC_ChangePropertyQuery> generalQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display, generalQueries);
			element.Changes.AddRange(changeElements);

			element.Changes.Add(this.CategoryWithTitle("Left Table Occurrence"));
			element.Changes.AddRange(this.RelationshipPropertiesForLeftRightTable(elemID, oldXML, newXML, "Left"));

			element.Changes.Add(this.CategoryWithTitle("Right Table Occurrence"));
			element.Changes.AddRange(this.RelationshipPropertiesForLeftRightTable(elemID, oldXML, newXML, "Right"));

			element.Changes.Add(this.CategoryWithTitle("Predicates"));
			element.Changes.AddRange(this.RelationshipPropertiesForPredicates(elemID, oldXML, newXML));

			return;
		}

		/// <summary>
		/// Builds the rows for one side of a relationship. The group call gets an empty title
		/// because the caller has already added a heading row. Sort rows follow when a sort
		/// specification value is present, and the sort order list only when sorting reads "True"
		/// on either version.
		/// </summary>
		private List<FMC_ChangeElement> RelationshipPropertiesForLeftRightTable(string elemID, XmlNode oldXML, XmlNode newXML, string LeftRight)
		{
			List<FMC_ChangeElement> changeElements;
			List<FMC_ChangeElement> returnElements = new List<FMC_ChangeElement>();

			List<FMC_ChangePropertyQuery> generalQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Type", "/*/" + LeftRight + "Table/@local", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Cascade Delete", "/*/" + LeftRight + "Table/@cascadeDelete", FMC_ChangeDisplayType.Boolean),
				new FMC_ChangePropertyQuery("Cascade Create", "/*/" + LeftRight + "Table/@cascadeCreate", FMC_ChangeDisplayType.Boolean),
				new FMC_ChangePropertyQuery("Table Occurrence", "/*/" + LeftRight + "Table/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", generalQueries);
			returnElements.AddRange(changeElements);


			var oldSortValue = oldXML != null ? oldXML.stringForPath("/*/" + LeftRight + "Table/SortSpecification/@value") : null;
			var newSortValue = newXML != null ? newXML.stringForPath("/*/" + LeftRight + "Table/SortSpecification/@value") : null;
			// The block is skipped only when both sides return exactly ""; a null side compares
			// unequal to "" and so enters the block.
			if (oldSortValue != "" || newSortValue != "")
			{
				List<FMC_ChangePropertyQuery> sortQueries = new List<FMC_ChangePropertyQuery>()
				{
					new FMC_ChangePropertyQuery("Apply Sort", "/*/" + LeftRight + "Table/SortSpecification/@value", FMC_ChangeDisplayType.Boolean),
					new FMC_ChangePropertyQuery("Maintain Sort", "/*/" + LeftRight + "Table/SortSpecification/@maintain", FMC_ChangeDisplayType.Boolean),
				};
				// The sort section title names the side, e.g. "Left Table Occurrence Sort", since
				// both sides' rows end up in the same relationship's list.
				changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, LeftRight + " Table Occurrence Sort", sortQueries);
				returnElements.AddRange(changeElements);

				// Sort order lines are built when Apply Sort reads "True" on at least one side;
				// the other side may then give an empty or missing list.
				if (oldSortValue == "True" || newSortValue == "True")
				{
					var oldSortArray = oldXML != null ? oldXML.nodeArrayForPath("/*/" + LeftRight + "Table/SortSpecification/SortList/Sort") : null;
					var newSortArray = newXML != null ? newXML.nodeArrayForPath("/*/" + LeftRight + "Table/SortSpecification/SortList/Sort") : null;
					// Each Sort node becomes one display line via SortLine; the two ConvertAll
					// calls differ only in delegate syntax.
					List<string?>? oldSortDetails = oldSortArray?.ConvertAll<string?>(delegate (XmlNode sort)
					{
						return SortLine(sort);
					});
					List<string?>? newSortDetails = newSortArray?.ConvertAll<string?>((sort) =>
					{
						return SortLine(sort);
					});
					// An empty list and a missing list both become null; otherwise lines are
					// joined with "\r", e.g. the lines "A::x (Ascending)" and "A::y (Descending)"
					// give "A::x (Ascending)\rA::y (Descending)".
					string? oldValue = (oldSortDetails?.Count == 0 ? null : oldSortDetails != null ? FMC_Extensions.joinWithSeparator(oldSortDetails, "\r") : null);
					string? newValue = (newSortDetails?.Count == 0 ? null : newSortDetails != null ? FMC_Extensions.joinWithSeparator(newSortDetails, "\r") : null);
					// The label carries the side, e.g. "Left Sort Order", and the whole joined
					// string is compared as one List property.
					changeElements = this.BuildFinalChangeElements(LeftRight + " Sort Order", oldValue, newValue, FMC_ChangeDisplayType.List, oldXML, newXML);
					returnElements.AddRange(changeElements);
				}

			}

			return returnElements;
		}

		/// <summary>
		/// Formats one sort entry as TO::field (type [by Value List: name]) [reordered by Summary
		/// Field: TO::field] [(Language: name)], each bracketed part present only when its child
		/// node exists. Example: type "Ascending", TO "Orders", field "Date" and value list
		/// "Months" give "Orders::Date (Ascending by Value List: Months)".
		/// </summary>
		private string? SortLine(XmlNode? sort)
		{
			if (sort == null)
			{
				return null;
			}

			string? sortType = sort.stringForPath("./@type");

			string? sortToName = sort.stringForPath("./PrimaryField/FieldReference/TableOccurrenceReference/@name");
			string? sortPrimName = sort.stringForPath("./PrimaryField/FieldReference/@name");

			XmlNode? summaryField = sort.nodeFirstForPath("./SummaryField");
			// These strings are read before the null test; only the test on the next line decides
			// whether they appear in the output.
			string? summaryTO = summaryField.stringForPath("./FieldReference/TableOccurrenceReference/@name");
			string? summaryField2 = summaryField.stringForPath("./FieldReference/@name");
			string summaryFieldString = (summaryField == null ? "" : " reordered by Summary Field: " + summaryTO + "::" + summaryField2);

			XmlNode? valueList = sort.nodeFirstForPath("./ValueListReference");
			string? valueListName = valueList.stringForPath("./@name");
			string valueListString = (valueList == null ? "" : " by Value List: " + valueListName);

			XmlNode? language = sort.nodeFirstForPath("./LanguageReference");
			string? languageName = language.stringForPath("./@name");
			string languageString = (language == null ? "" : " (Language: " + languageName + ")");
			// The value list text sits inside the parentheses after the sort type, while the
			// summary field and language parts follow the closing parenthesis.
			return sortToName + "::" + sortPrimName + " (" + sortType + valueListString + ")" + summaryFieldString + languageString;
		}

		/// <summary>
		/// Turns each side's join predicates into one "\r"-joined list and compares the two lists
		/// as a single List property with an empty title, since the caller supplies the
		/// "Predicates" heading.
		/// </summary>
		private List<FMC_ChangeElement> RelationshipPropertiesForPredicates(string elemID, XmlNode oldXML, XmlNode newXML)
		{
			List<FMC_ChangeElement> returnElements = new List<FMC_ChangeElement>();

			// The table occurrence names come from the relationship's LeftTable and RightTable,
			// not from each predicate, and are kept per side so old predicates get old names and
			// new ones get new names.
			var predicateLeftTO_Old = oldXML.stringForPath("/*/LeftTable/TableOccurrenceReference/@name");
			var predicateRightTO_Old = oldXML.stringForPath("/*/RightTable/TableOccurrenceReference/@name");
			var predicateLeftTO_New = newXML.stringForPath("/*/LeftTable/TableOccurrenceReference/@name");
			var predicateRightTO_New = newXML.stringForPath("/*/RightTable/TableOccurrenceReference/@name");

			var oldPredicates = oldXML.nodeArrayForPath("/*/JoinPredicateList/JoinPredicate");
			var newPredicates = newXML.nodeArrayForPath("/*/JoinPredicateList/JoinPredicate");
			List<string?>? oldPredicateStrings = oldPredicates?.ConvertAll<string?>((pred) =>
			{
				return PredicateLine(pred, predicateLeftTO_Old, predicateRightTO_Old);
			});
			List<string?>? newPredicateStrings = newPredicates?.ConvertAll<string?>((pred) =>
			{
				return PredicateLine(pred, predicateLeftTO_New, predicateRightTO_New);
			});
			// Same rule as for sort orders: no predicates or no list gives null, so
			// BuildFinalChangeElements gets null rather than an empty string.
			string? oldValue = (oldPredicateStrings?.Count == 0 ? null : oldPredicateStrings != null ? FMC_Extensions.joinWithSeparator(oldPredicateStrings, "\r") : null);
			string? newValue = (newPredicateStrings?.Count == 0 ? null : newPredicateStrings != null ? FMC_Extensions.joinWithSeparator(newPredicateStrings, "\r") : null);
			List<FMC_ChangeElement> changeElements;
			changeElements = this.BuildFinalChangeElements("", oldValue, newValue, FMC_ChangeDisplayType.List, oldXML, newXML);
			returnElements.AddRange(changeElements);

			return returnElements;
		}

		/// <summary>
		/// Renders one predicate as left TO::field, operator symbol, right TO::field. Example: type
		/// "Equal", field names "CustomerID" and "ID", with TO names "Orders" and "Customers",
		/// gives "Orders::CustomerID = Customers::ID".
		/// </summary>
		private string? PredicateLine(XmlNode pred, string toNameLeft, string toNameRight)
		{
			if (pred == null)
			{
				return null;
			}

			var predicateType = pred.stringForPath("./@type");

			string predicateDisplayString;
			// Any unlisted or missing type value falls to "[UNDEFINED]" instead of failing, so
			// such a predicate still yields a line.
			switch (predicateType)
			{
				case "Equal":
					predicateDisplayString = "=";
					break;
				case "NotEqual":
					predicateDisplayString = "≠";
					break;
				case "Greater":
					predicateDisplayString = ">";
					break;
				case "GreaterOrEqual":
					predicateDisplayString = "≥";
					break;
				case "Less":
					predicateDisplayString = "<";
					break;
				case "LessOrEqual":
					predicateDisplayString = "≤";
					break;
				case "CartesianProduct":
					predicateDisplayString = "×";
					break;
				default:
					predicateDisplayString = "[UNDEFINED]";
					break;
			}

			// These read the field names from the predicate's LeftField and RightField references;
			// the table occurrence part of each side comes from the parameters.
			var leftTableName = pred.stringForPath("./LeftField/FieldReference/@name");
			var rightTableName = pred.stringForPath("./RightField/FieldReference/@name");

			string predicateString = toNameLeft + "::" + leftTableName + " " + predicateDisplayString + " " + toNameRight + "::" + rightTableName;

			return predicateString;
		}



		/// <summary>
		/// Compares a custom function: general rows, the Access and Display options, the parameter
		/// list, then the calculation, which is held in a separate DetailElement. The detail
		/// element is processed and awaited before its rows are copied, so they land after the
		/// parameter rows.
		/// </summary>
		public async Task ChangeElementsForFileElement_CustomFunction(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
		{
			List<FMC_ChangeElement> changeElements;

			List<FMC_ChangePropertyQuery> generalQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("FileMaker Internal ID", "/CustomFunction/@id", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Name", "/CustomFunction/@name", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display, generalQueries);
			element.Changes.AddRange(changeElements);

			List<FMC_ChangePropertyQuery> optionsQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Access", "/CustomFunction/@access", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Display", "/CustomFunction/Display", FMC_ChangeDisplayType.Text),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options", optionsQueries);
			element.Changes.AddRange(changeElements);

			var oldParams = oldXML.nodeArrayForPath("/CustomFunction/ObjectList/Parameter");
			var newParams = newXML.nodeArrayForPath("/CustomFunction/ObjectList/Parameter");
			// Each Parameter node is reduced to its name attribute, in document order.
			List<string?>? oldParamNames = oldParams.ConvertAll<string>((node) =>
			{
				return node.stringForPath("./@name");
			});
			List<string?>? newParamNames = newParams.ConvertAll<string>((node) =>
			{
				return node.stringForPath("./@name");
			});
			// string.Join makes one "\r"-separated string, e.g. names "a" and "b" give "a\rb";
			// unlike the sort and predicate lists, no parameters gives an empty string, not null.
			string? oldValue = string.Join("\r", oldParamNames);
			string? newValue = string.Join("\r", newParamNames);
			changeElements = this.BuildFinalChangeElements("Parameters", oldValue, newValue, FMC_ChangeDisplayType.List, oldXML, newXML);
			element.Changes.AddRange(changeElements);

			if (element.DetailElement != null)
			{
				// Has to finish before the copy below, since it fills DetailElement.Changes.
				await this.ChangeElementsForFileElement_CustomFunctionCalc(element.DetailElement, elemID);
			}
			if (element.DetailElement?.Changes != null)
			{
				// AddRange copies the detail rows into the parent's list; the detail element keeps
				// its own list as well.
				element.Changes.AddRange((List<FMC_ChangeElement>)element.DetailElement?.Changes);
			}

			return;
		}

		/// <summary>
		/// Compares the custom function's calculation text. The element carries its own XML, which
		/// ParseXMLForQuerying loads asynchronously and returns as an old/new tuple; a null element
		/// returns with no rows.
		/// </summary>
		public async Task ChangeElementsForFileElement_CustomFunctionCalc(FMC_FileElement element, string elemID)
		{
			if (element == null)
			{
				return;
			}

			var tuple = await ParseXMLForQuerying(element);
			// Item1 is used as the old XML and Item2 as the new, in the argument order
			// ChangeElementsForSingleProperty expects.
			XmlNode? oldXML_ZIP = tuple.Item1;
			XmlNode? newXML_ZIP = tuple.Item2;

			// The calculation text is compared as one Calculation-type property under the label
			// "Custom Function Calculation".
			List<FMC_ChangeElement> changeElements = this.ChangeElementsForSingleProperty(elemID, oldXML_ZIP, newXML_ZIP, "Custom Function Calculation", "/CustomFunctionCalc/Calculation/Text", FMC_ChangeDisplayType.Calculation);
			element.Changes.AddRange(changeElements);

			return;
		}



		/// <summary>
		/// Compares a script: general rows, options, then the rows and script step changes gathered
		/// on the DetailElement by ChangeElementsForFileElement_ScriptReference, which is awaited
		/// before either is read.
		/// </summary>
		public async Task ChangeElementsForFileElement_Script(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
		{
			List<FMC_ChangeElement> changeElements;

			List<FMC_ChangePropertyQuery> generalQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
				new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display, generalQueries);
			element.Changes.AddRange(changeElements);

			List<FMC_ChangePropertyQuery> optionsQueries = new List<FMC_ChangePropertyQuery>()
			{
				new FMC_ChangePropertyQuery("Include in Scripts Menu", "/*/Options/@hidden", FMC_ChangeDisplayType.Boolean, PP_ReverseTrueFalse),
				new FMC_ChangePropertyQuery("Siri Shortcut Visible", "/*/Options/@SiriShortcutVisible", FMC_ChangeDisplayType.Boolean),
				new FMC_ChangePropertyQuery("Run with Full Access", "/*/Options/@runwithfullaccess", FMC_ChangeDisplayType.Boolean),
				new FMC_ChangePropertyQuery("Access", "/*/Options/@access", FMC_ChangeDisplayType.Text),
				new FMC_ChangePropertyQuery("Compatibility", "/*/Options/@compatibility", FMC_ChangeDisplayType.Text),
			};
			changeElements = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options", optionsQueries);
			element.Changes.AddRange(changeElements);

			if (element.DetailElement != null)
			{
				await this.ChangeElementsForFileElement_ScriptReference(element.DetailElement, elemID);
			}
			if (element.DetailElement?.Changes != null)
			{
				element.Changes.AddRange((List<FMC_ChangeElement>)element.DetailElement?.Changes);
			}

			// After this step ScriptChanges is not null: an empty list when the detail element or
			// its ScriptChanges is missing, otherwise the same list object the detail element
			// holds, so additions to one are seen through the other.
			if (element?.DetailElement?.ScriptChanges == null)
			{
				element.ScriptChanges = new List<FMC_ScriptChangeRow>();
			}
			else
			{
				element.ScriptChanges = element?.DetailElement?.ScriptChanges;
			}

			return;
		}

		/// <summary>
		/// Tests whether bit digitTotest of IntegerToSearch is set by building 2 to that power and
		/// ANDing. Example: 5 (binary 101) with digit 2 gives mask 4 and 5 &amp; 4 = 4, so true;
		/// with digit 1 the mask is 2 and 5 &amp; 2 = 0, so false.
		/// </summary>
		private static bool isBitSet(int IntegerToSearch, int digitTotest)
		{
			double singleBit = Math.Pow(2, Convert.ToDouble(digitTotest));

			if ((Convert.ToInt64(IntegerToSearch) & Convert.ToInt64(singleBit)) == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
