/*
 * Builds an ordered, flat list of change rows that compare a chart layout object's old XML with
 * its new XML. Each group of settings is described as a list of label, XPath query and display
 * type, and is handed to ChangeElementsForFileElement_Queries, which returns the rows for that
 * group. Header rows from SubcategoryWithTitle and TitleRowWithTitle are placed between the
 * groups, so the order of appends is the display order. The chart-wide groups come first, followed
 * by one repeated block per series list that appears under ChartSeries in either version. Two
 * small string helpers convert boolean and hexadecimal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
#nullable enable

namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Chart(string elemID, XmlNode? oldXML, XmlNode newXML)
        {
            // Single accumulator for the result; every group and header below is appended to it,
            // so nothing is sorted or regrouped later.
            List<FMC_ChangeElement> returnChangeElements = [];

            // The "Chart" subcategory row is added before any property rows, so all of the fixed
            // groups that follow appear beneath it.
            returnChangeElements.Add(SubcategoryWithTitle("Chart"));

            // One reusable holder for each group's result; the per-axis lambda further down also
            // assigns to this captured local.
            List<FMC_ChangeElement> tempChangeElements;

            // Each tuple is (label, XPath, display type), and the group title given here
            // ("Settings") is passed along with the queries to
            // ChangeElementsForFileElement_Queries.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", [
                new("Options", "/*/External/Options", FMC_ChangeDisplayType.Number),
            ]);
            // AddRange appends a group's rows right after the previous group's rows, keeping the
            // order in which the calls are made.
            returnChangeElements.AddRange(tempChangeElements);

            // The Title group reads the title text and its character style. The size and face are
            // compared as numbers and the family and colour as text.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Title", [
                new("Text", "/*/External/Chart/Title/Text", FMC_ChangeDisplayType.Text),
                new("Font Family", "/*/External/Chart/Title/CharacterStyle/font-family", FMC_ChangeDisplayType.Text),
                new("Font Size", "/*/External/Chart/Title/CharacterStyle/Font-size", FMC_ChangeDisplayType.Number),
                new("Font Face", "/*/External/Chart/Title/CharacterStyle/Face", FMC_ChangeDisplayType.Number),
                new("Font Color", "/*/External/Chart/Title/CharacterStyle/Color", FMC_ChangeDisplayType.Text),
            ]);
            returnChangeElements.AddRange(tempChangeElements);

            // "@source" selects an attribute of SeriesSource, whereas the other entry selects a
            // child element; both forms are passed to the same query helper.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Source", [
                new("Source", "/*/External/Chart/SeriesSource/@source", FMC_ChangeDisplayType.Text),
                new("Show Record Group Data When Sorted", "/*/External/Chart/SeriesSource/ShowRecordGroupDataWhenSorted", FMC_ChangeDisplayType.Boolean),
            ]);
            returnChangeElements.AddRange(tempChangeElements);

            // Color[1] and Color[2] use XPath positional predicates, which start at 1, so they
            // select the first and second Color children of ColorList.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Visual", [
                new("Type", "/*/External/Chart/Visual/Type", FMC_ChangeDisplayType.Text),
                new("Style", "/*/External/Chart/Visual/Style", FMC_ChangeDisplayType.Text),
                new("Appearance", "/*/External/Chart/Visual/Appearance", FMC_ChangeDisplayType.Text),
                new("Scheme", "/*/External/Chart/Visual/Scheme", FMC_ChangeDisplayType.Text),
                new("Background Style", "/*/External/Chart/Visual/Background/Style", FMC_ChangeDisplayType.Text),
                new("Background Gradient Type", "/*/External/Chart/Visual/Background/GradientType", FMC_ChangeDisplayType.Text),
                new("Background Gradient Direction", "/*/External/Chart/Visual/Background/GradientProperty", FMC_ChangeDisplayType.Text),
                new("Background Color 1", "/*/External/Chart/Visual/Background/ColorList/Color[1]", FMC_ChangeDisplayType.Text),
                new("Background Color 2", "/*/External/Chart/Visual/Background/ColorList/Color[2]", FMC_ChangeDisplayType.Text),
            ]);
            returnChangeElements.AddRange(tempChangeElements);

            // All three entries read attributes of the single ShowDataPoints element; the value is
            // shown as a boolean.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Data Points", [
                new("Show Data Points", "/*/External/Chart/Visual/ShowDataPoints/@value", FMC_ChangeDisplayType.Boolean),
                new("Show Percent", "/*/External/Chart/Visual/ShowDataPoints/@pieShowPercent", FMC_ChangeDisplayType.Boolean),
                new("Show Actual", "/*/External/Chart/Visual/ShowDataPoints/@pieShowActual", FMC_ChangeDisplayType.Boolean),
            ]);
            returnChangeElements.AddRange(tempChangeElements);

            // Grid lines, transparency and data-label font all sit under VisualExtension. The two
            // grid-line kinds each pair an "@value" flag with a Color child element.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Visual Extension", [
                new("Major Grid Lines", "/*/External/Chart/VisualExtension/MajorGridLines/@value", FMC_ChangeDisplayType.Boolean),
                new("Major Grid Lines Color", "/*/External/Chart/VisualExtension/MajorGridLines/Color", FMC_ChangeDisplayType.Text),
                new("Minor Grid Lines", "/*/External/Chart/VisualExtension/MinorGridLines/@value", FMC_ChangeDisplayType.Boolean),
                new("Minor Grid Lines Color", "/*/External/Chart/VisualExtension/MinorGridLines/Color", FMC_ChangeDisplayType.Text),
                new("Scheme Color Transparency", "/*/External/Chart/VisualExtension/SchemeColorTransparency/@value", FMC_ChangeDisplayType.Number),
                new("Font Family", "/*/External/Chart/VisualExtension/DataLabel/font-family", FMC_ChangeDisplayType.Text),
                new("Font Size", "/*/External/Chart/VisualExtension/DataLabel/Font-size", FMC_ChangeDisplayType.Number),
                new("Font Face", "/*/External/Chart/VisualExtension/DataLabel/Face", FMC_ChangeDisplayType.Number),
                new("Font Color", "/*/External/Chart/VisualExtension/DataLabel/Color", FMC_ChangeDisplayType.Text),
            ]);
            returnChangeElements.AddRange(tempChangeElements);

            // The Legend group follows the same pattern as the title and background groups, adding
            // the position and border settings.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Legend", [
                new("Position", "/*/External/Chart/Legend/LegendPosition", FMC_ChangeDisplayType.Text),
                new("Font Family", "/*/External/Chart/Legend/CharacterStyle/font-family", FMC_ChangeDisplayType.Text),
                new("Font Size", "/*/External/Chart/Legend/CharacterStyle/Font-size", FMC_ChangeDisplayType.Number),
                new("Font Face", "/*/External/Chart/Legend/CharacterStyle/Face", FMC_ChangeDisplayType.Number),
                new("Font Color", "/*/External/Chart/Legend/CharacterStyle/Color", FMC_ChangeDisplayType.Text),
                new("Border Style", "/*/External/Chart/Legend/Border/Style", FMC_ChangeDisplayType.Text),
                new("Border Width", "/*/External/Chart/Legend/Border/Width", FMC_ChangeDisplayType.Number),
                new("Border Color", "/*/External/Chart/Legend/Border/Color", FMC_ChangeDisplayType.Text),
                new("Background Style", "/*/External/Chart/Legend/Background/Style", FMC_ChangeDisplayType.Text),
                new("Background Gradient Type", "/*/External/Chart/Legend/Background/GradientType", FMC_ChangeDisplayType.Text),
                new("Background Gradient Direction", "/*/External/Chart/Legend/Background/GradientProperty", FMC_ChangeDisplayType.Text),
                new("Background Color 1", "/*/External/Chart/Legend/Background/ColorList/Color[1]", FMC_ChangeDisplayType.Text),
                new("Background Color 2", "/*/External/Chart/Legend/Background/ColorList/Color[2]", FMC_ChangeDisplayType.Text),
            ]);
            returnChangeElements.AddRange(tempChangeElements);

            // Only the format type itself gets a titled group. The number, date and time details
            // that follow are introduced by title rows instead of group titles.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Data Label Format", [
                new("Format Type", "/*/External/Chart/DataLabelFormat/FormatType/@value", FMC_ChangeDisplayType.Text),
            ]);

            returnChangeElements.AddRange(tempChangeElements);
            // This title row must come after the Format Type rows and before the NumFormat query
            // call, because the following group passes an empty title and relies on this row as
            // its heading.
            returnChangeElements.Add(TitleRowWithTitle("Number Format"));

            // An empty group title is passed here, so the preceding TitleRowWithTitle row is the
            // only heading these NumFormat attribute rows get.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                new("False String", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@falseString", FMC_ChangeDisplayType.Text),
                new("True String", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@trueString", FMC_ChangeDisplayType.Text),
                new("Decimal Digits", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@decimalDigits", FMC_ChangeDisplayType.Number),
                new("Negative Color", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@negativeColor", FMC_ChangeDisplayType.Number),
                new("Decimal Point", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@decimalPoint", FMC_ChangeDisplayType.Number),
                new("Thousands Separator", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@thousandsSep", FMC_ChangeDisplayType.Number),
                new("Currency Symbol", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@currencySymbol", FMC_ChangeDisplayType.Text),
                new("Negative Style", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@negativeStyle", FMC_ChangeDisplayType.Number),
                new("Character Style", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@charStyle", FMC_ChangeDisplayType.Number),
                new("Flags", "/*/External/Chart/DataLabelFormat/FormatType/NumFormat/@flags", FMC_ChangeDisplayType.Number),
            ]);
            returnChangeElements.AddRange(tempChangeElements);
            // The heading for the DateFormat attribute group that follows, which is placed in the
            // same way as the Number Format heading.
            returnChangeElements.Add(TitleRowWithTitle("Date Format"));

            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/@separator", FMC_ChangeDisplayType.Number),
                new("Day Style", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/@dayStyle", FMC_ChangeDisplayType.Number),
                new("Month Style", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/@monthStyle", FMC_ChangeDisplayType.Number),
                new("Character Style", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/@charStyle", FMC_ChangeDisplayType.Number),
                new("Format", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/@format", FMC_ChangeDisplayType.Number),
            ]);
            returnChangeElements.AddRange(tempChangeElements);
            returnChangeElements.Add(TitleRowWithTitle("Date Format Elements"));

            // Separators and elements are listed alternately, using five DateElementSep positions
            // and four DateElement positions (sep1, elem1, sep2, elem2 … sep4, elem4, sep5), so
            // the rows follow the order of the date pattern. Labels repeat, so only the order
            // tells the rows apart.
            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElementSep[1]", FMC_ChangeDisplayType.Text),
                new("Element", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElement[1]", FMC_ChangeDisplayType.Number),
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElementSep[2]", FMC_ChangeDisplayType.Text),
                new("Element", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElement[2]", FMC_ChangeDisplayType.Number),
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElementSep[3]", FMC_ChangeDisplayType.Text),
                new("Element", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElement[3]", FMC_ChangeDisplayType.Number),
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElementSep[4]", FMC_ChangeDisplayType.Text),
                new("Element", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElement[4]", FMC_ChangeDisplayType.Number),
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/DateFormat/DateElementSep[5]", FMC_ChangeDisplayType.Text),
            ]);
            returnChangeElements.AddRange(tempChangeElements);
            // The heading for the TimeFormat attribute group, again preceding an untitled query
            // call.
            returnChangeElements.Add(TitleRowWithTitle("Time Format"));

            tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                new("AM/PM String", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@ampmString", FMC_ChangeDisplayType.Text),
                new("PM String", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@pmString", FMC_ChangeDisplayType.Text),
                new("AM String", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@amString", FMC_ChangeDisplayType.Text),
                new("Separator", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@separator", FMC_ChangeDisplayType.Number),
                new("Minute/Second Style", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@minsecStyle", FMC_ChangeDisplayType.Number),
                new("Hour Style", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@hourStyle", FMC_ChangeDisplayType.Number),
                new("Character Style", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@charStyle", FMC_ChangeDisplayType.Number),
                new("Flags", "/*/External/Chart/DataLabelFormat/FormatType/TimeFormat/@flags", FMC_ChangeDisplayType.Number),
            ]);
            returnChangeElements.AddRange(tempChangeElements);


            // Everything below is driven by the child elements of ChartSeries rather than by a
            // fixed list, because the set of series lists can differ between the two versions.
            var baseQuery = "/*/External/Chart/ChartSeries";
            // Collects the local name of each child of ChartSeries in the old XML; the same is
            // done for the new XML on the next line.
            var bValNames = FMC_Extensions.nodeArrayForPath(oldXML, baseQuery + "/*").ConvertAll(node => node.LocalName);
            var  vNames = FMC_Extensions.nodeArrayForPath(newXML, baseQuery + "/*").ConvertAll(node => node.LocalName);
            // Union removes duplicates and keeps the order of first appearance: the old names come
            // first, then any names that exist only in the new XML. For example, old [A, B] and
            // new [B, C] give [A, B, C], so each series list is processed once.
            var allNames = bValNames.Union(vNames).ToList();


            // The lambda appends to the outer returnChangeElements and reassigns the captured
            // tempChangeElements. The loop runs in the order of allNames, so each series list's
            // block is contiguous in the output.
            allNames.ForEach(name =>
            {
                // Replace removes every occurrence of "SeriesList" anywhere in the name; a name
                // without it is used unchanged. For example, "FooSeriesList" becomes "Foo", and
                // that shortened name is used to build the axis paths and headings.
                var shortenedName = name.Replace("SeriesList", "");
                // Each series list starts a new subcategory, so its series, axes and formats are
                // grouped under "<name> Axis".
                returnChangeElements.Add(SubcategoryWithTitle($"{shortenedName} Axis"));

                // The series are the Series children of this particular list, and they are counted
                // separately in the old and the new XML.
                var path = baseQuery + "/" + name + "/Series";
                var bCount = FMC_Extensions.nodeArrayForPath(oldXML, path).Count();
                var vCount = FMC_Extensions.nodeArrayForPath(newXML, path).Count();
                // Using the larger count means that series present in only one version are still
                // compared. For example, with 2 old and 3 new, i runs from 1 to 3, and Series[3]
                // exists only on the new side.
                var count = Math.Max(bCount, vCount);

                var axisPath = "/*/External/Chart/ChartAxis";
                // i starts at 1 and includes count because it is used directly as an XPath
                // position, and XPath positions are 1-based.
                for (int i = 1; i <= count; i++)
                {
                    var seriesQuery = $"{baseQuery}/{name}/Series[{i}]";
                    // Axis i is paired with Series i by position. The axis list is found under
                    // ChartAxis by appending "AxisList" to the shortened name, so the ChartAxis
                    // element names must match the stripped series-list name for these queries to
                    // find anything.
                    var axisQuery = $"{axisPath}/{shortenedName}AxisList/Axis[{i}]";


                    // The rows for one series are titled "Series i". Its title is compared as a
                    // Calculation, whereas its font size and face are compared as text here, not
                    // as numbers.
                    tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Series {i}", [
                        new($"Value", seriesQuery + "/Value", FMC_ChangeDisplayType.Text),
                        new($"Title", seriesQuery + "/Title/Text/Calculation", FMC_ChangeDisplayType.Calculation),
                        new($"Title Font", seriesQuery + "/Title/CharacterStyle/font-family", FMC_ChangeDisplayType.Text),
                        new($"Title Font Size", seriesQuery + "/Title/CharacterStyle/Font-size", FMC_ChangeDisplayType.Text),
                        new($"Title Font Face", seriesQuery + "/Title/CharacterStyle/Face", FMC_ChangeDisplayType.Text),
                        new($"Title Font Color", seriesQuery + "/Title/CharacterStyle/Color", FMC_ChangeDisplayType.Text),
                        new($"Data Symbol", seriesQuery + "/DataSymbol", FMC_ChangeDisplayType.Text),
                    ]);
                    returnChangeElements.AddRange(tempChangeElements);


                    // The rows for the axis at the same position come right after that series'
                    // rows, so each series and its axis appear together.
                    tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Axis {i}", [
                        new($"Title", axisQuery + "/Title/Text/Calculation", FMC_ChangeDisplayType.Calculation),
                        new($"Title Font", axisQuery + "/Title/CharacterStyle/font-family", FMC_ChangeDisplayType.Text),
                        new($"Title Font Size", axisQuery + "/Title/CharacterStyle/Font-size", FMC_ChangeDisplayType.Text),
                        new($"Title Font Face", axisQuery + "/Title/CharacterStyle/Face", FMC_ChangeDisplayType.Text),
                        new($"Title Font Color", axisQuery + "/Title/CharacterStyle/Color", FMC_ChangeDisplayType.Text),
                        new($"Label Font", axisQuery + "/Label/CharacterStyle/font-family", FMC_ChangeDisplayType.Text),
                        new($"Label Font Size", axisQuery + "/Label/CharacterStyle/Font-size", FMC_ChangeDisplayType.Text),
                        new($"Label Font Face", axisQuery + "/Label/CharacterStyle/Face", FMC_ChangeDisplayType.Text),
                        new($"Label Font Color", axisQuery + "/Label/CharacterStyle/Color", FMC_ChangeDisplayType.Text),
                        new($"Label Angle", axisQuery + "/Label/Angle", FMC_ChangeDisplayType.Number),
                        new($"Constrain Axis", axisQuery + "/ConstrainAxis/@enable", FMC_ChangeDisplayType.Boolean),
                        new($"Constrain Min", axisQuery + "/ConstrainAxis/Min", FMC_ChangeDisplayType.Boolean),
                        new($"Constrain Max", axisQuery + "/ConstrainAxis/Max", FMC_ChangeDisplayType.Boolean),
                    ]);
                    returnChangeElements.AddRange(tempChangeElements);
                }

                // The axis extension is queried once per series list, after the loop, not once per
                // axis. Its path repeats the shortened name, for example
                // "FooAxisList/FooAxisExtension".
                var axisExtensionQuery = axisPath + "/" + shortenedName + "AxisList/" + shortenedName + "AxisExtension";
                // Each optional bound or midpoint pairs a boolean "@value" flag with its
                // Calculation, and each tick setting pairs a "@show" flag with its increment.
                tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"{shortenedName} Axis Extension", [
                    new($"Min?", axisExtensionQuery + "/MinCalc/@value", FMC_ChangeDisplayType.Boolean),
                    new($"Min Calculation", axisExtensionQuery + "/MinCalc/Calculation", FMC_ChangeDisplayType.Calculation),
                    new($"Max?", axisExtensionQuery + "/MaxCalc/@value", FMC_ChangeDisplayType.Boolean),
                    new($"Max Calculation", axisExtensionQuery + "/MaxCalc/Calculation", FMC_ChangeDisplayType.Calculation),
                    new($"Midpoint?", axisExtensionQuery + "/MidPointCalc/@value", FMC_ChangeDisplayType.Boolean),
                    new($"Midpoint Calculation", axisExtensionQuery + "/MidPointCalc/Calculation", FMC_ChangeDisplayType.Calculation),
                    new($"Major Ticks?", axisExtensionQuery + "/MajorTickIncrement/@show", FMC_ChangeDisplayType.Boolean),
                    new($"Major Tick Increment", axisExtensionQuery + "/MajorTickIncrement/@value", FMC_ChangeDisplayType.Text),
                    new($"Minor Ticks?", axisExtensionQuery + "/MinorTickIncrement/@show", FMC_ChangeDisplayType.Boolean),
                    new($"Minor Tick Increment", axisExtensionQuery + "/MinorTickIncrement/@value", FMC_ChangeDisplayType.Text),
                    new($"Scale", axisExtensionQuery + "/Scale/@value", FMC_ChangeDisplayType.Text),
                ]);
                returnChangeElements.AddRange(tempChangeElements);

                // The per-axis format block is found by the same naming rule as the extension, as
                // a sibling element named with the "AxisFormat" suffix.
                var axisFormatQuery = axisPath + "/" + shortenedName + "AxisList/" + shortenedName + "AxisFormat";
                // This heading carries the axis name because the queries below use an empty title.
                // The same four untitled groups used for the chart's data labels are then repeated
                // for this axis's format.
                returnChangeElements.Add(TitleRowWithTitle($"{shortenedName} Axis Number Format"));

                tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                    new("False String", axisFormatQuery + "/FormatType/NumFormat/@falseString", FMC_ChangeDisplayType.Text),
                    new("True String", axisFormatQuery + "/FormatType/NumFormat/@trueString", FMC_ChangeDisplayType.Text),
                    new("Decimal Digits", axisFormatQuery + "/FormatType/NumFormat/@decimalDigits", FMC_ChangeDisplayType.Number),
                    new("Negative Color", axisFormatQuery + "/FormatType/NumFormat/@negativeColor", FMC_ChangeDisplayType.Number),
                    new("Decimal Point", axisFormatQuery + "/FormatType/NumFormat/@decimalPoint", FMC_ChangeDisplayType.Number),
                    new("Thousands Separator", axisFormatQuery + "/FormatType/NumFormat/@thousandsSep", FMC_ChangeDisplayType.Number),
                    new("Currency Symbol", axisFormatQuery + "/FormatType/NumFormat/@currencySymbol", FMC_ChangeDisplayType.Text),
                    new("Negative Style", axisFormatQuery + "/FormatType/NumFormat/@negativeStyle", FMC_ChangeDisplayType.Number),
                    new("Character Style", axisFormatQuery + "/FormatType/NumFormat/@charStyle", FMC_ChangeDisplayType.Number),
                    new("Flags", axisFormatQuery + "/FormatType/NumFormat/@flags", FMC_ChangeDisplayType.Number),
                ]);
                returnChangeElements.AddRange(tempChangeElements);



                // This date heading, like the Date Format Elements and Time Format headings that
                // follow, is added immediately before the query call it labels.
                returnChangeElements.Add(TitleRowWithTitle($"{shortenedName} Axis Date Format"));

                tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                    new("Separator", axisFormatQuery + "/FormatType/DateFormat/@separator", FMC_ChangeDisplayType.Number),
                    new("Day Style", axisFormatQuery + "/FormatType/DateFormat/@dayStyle", FMC_ChangeDisplayType.Number),
                    new("Month Style", axisFormatQuery + "/FormatType/DateFormat/@monthStyle", FMC_ChangeDisplayType.Number),
                    new("Character Style", axisFormatQuery + "/FormatType/DateFormat/@charStyle", FMC_ChangeDisplayType.Number),
                    new("Format", axisFormatQuery + "/FormatType/DateFormat/@format", FMC_ChangeDisplayType.Number),
                ]);
                returnChangeElements.AddRange(tempChangeElements);
                returnChangeElements.Add(TitleRowWithTitle($"{shortenedName} Axis Date Format Elements"));

                // This uses the same five-separator, four-element alternating layout as the
                // data-label date elements, applied under this axis's format path.
                tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                    new("Separator", axisFormatQuery + "/FormatType/DateFormat/DateElementSep[1]", FMC_ChangeDisplayType.Text),
                    new("Element", axisFormatQuery + "/FormatType/DateFormat/DateElement[1]", FMC_ChangeDisplayType.Number),
                    new("Separator", axisFormatQuery + "/FormatType/DateFormat/DateElementSep[2]", FMC_ChangeDisplayType.Text),
                    new("Element", axisFormatQuery + "/FormatType/DateFormat/DateElement[2]", FMC_ChangeDisplayType.Number),
                    new("Separator", axisFormatQuery + "/FormatType/DateFormat/DateElementSep[3]", FMC_ChangeDisplayType.Text),
                    new("Element", axisFormatQuery + "/FormatType/DateFormat/DateElement[3]", FMC_ChangeDisplayType.Number),
                    new("Separator", axisFormatQuery + "/FormatType/DateFormat/DateElementSep[4]", FMC_ChangeDisplayType.Text),
                    new("Element", axisFormatQuery + "/FormatType/DateFormat/DateElement[4]", FMC_ChangeDisplayType.Number),
                    new("Separator", axisFormatQuery + "/FormatType/DateFormat/DateElementSep[5]", FMC_ChangeDisplayType.Text),
                ]);
                returnChangeElements.AddRange(tempChangeElements);


                returnChangeElements.Add(TitleRowWithTitle($"{shortenedName} Axis Time Format"));

                // The time-format attributes are read from this axis's format element; the strings
                // are shown as text and the styles and flags as numbers.
                tempChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "", [
                    new("AM/PM String", axisFormatQuery + "/FormatType/TimeFormat/@ampmString", FMC_ChangeDisplayType.Text),
                    new("PM String", axisFormatQuery + "/FormatType/TimeFormat/@pmString", FMC_ChangeDisplayType.Text),
                    new("AM String", axisFormatQuery + "/FormatType/TimeFormat/@amString", FMC_ChangeDisplayType.Text),
                    new("Separator", axisFormatQuery + "/FormatType/TimeFormat/@separator", FMC_ChangeDisplayType.Number),
                    new("Minute/Second Style", axisFormatQuery + "/FormatType/TimeFormat/@minsecStyle", FMC_ChangeDisplayType.Number),
                    new("Hour Style", axisFormatQuery + "/FormatType/TimeFormat/@hourStyle", FMC_ChangeDisplayType.Number),
                    new("Character Style", axisFormatQuery + "/FormatType/TimeFormat/@charStyle", FMC_ChangeDisplayType.Number),
                    new("Flags", axisFormatQuery + "/FormatType/TimeFormat/@flags", FMC_ChangeDisplayType.Number),
                ]);
                returnChangeElements.AddRange(tempChangeElements);

            });
            // The result order is: the Chart header, then the fixed chart groups, then one block
            // for each name in allNames, each block holding its series and axes, its axis
            // extension and its axis formats.
            return returnChangeElements;
        }

        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_BOILERPLATE(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> returnChangeElements = [];
            return returnChangeElements;
        }

        public void ChangeElementsForFileElement_BOILERPLATE(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
        }

        /// <summary>
        /// The comparison is exact and case-sensitive: only "True" becomes "False". Every other
        /// input, including "true", "" and null, returns "True".
        /// </summary>
        private string PP_ReverseTrueFalse(string trueFalse)
        {
            if (trueFalse == "True")
            {
                return "False";
            }
            else
            {
                return "True";
            }
        }

        /// <summary>
        /// Returns the decimal text of a hexadecimal string, for example "1A" gives "26". Null and
        /// empty input both return "" before any parsing takes place.
        /// </summary>
        private string PP_HexToDecimal(string hexStringVal)
        {
            if (hexStringVal == null)
            {
                return "";
            }
            if (hexStringVal == "")
            {
                return "";
            }
            // Convert.ToInt32 with base 16 throws FormatException for non-hex characters and
            // OverflowException for more than eight digits. With exactly eight digits the value is
            // read as a 32-bit two's-complement number, so "FFFFFFFF" gives "-1".
            var dec = Convert.ToInt32(hexStringVal, 16).ToString();
            return dec;
        }
        
    }

}
