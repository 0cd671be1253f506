/*
 * Builds the control-specific rows of a layout-object comparison for web viewers, text objects,
 * field controls and buttons. Each method starts its list with the element SubcategoryWithTitle
 * returns, then calls ChangeElementsForFileElement_Queries once per section and appends each
 * result in call order. Every call passes the element ID, both XML versions, a section title and a
 * list of label, XPath and display-type queries. The three field-control methods share the same
 * Field and Settings queries and end by appending the optional placeholder section, so the order
 * of the returned list follows the order of the calls here.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        #region LayoutObjectParser Methods

        #region Client API

        //-- WebView Control
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_WebViewer(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // The subcategory row goes first, so every row appended below follows it in the
            // returned list; the title is a fixed string here, while the field-control methods
            // take it from layoutObjectType.
            var returnChangeElements = new List<FMC_ChangeElement>() {
                SubcategoryWithTitle("Web Viewer") };

            // The URL query uses a predicate that picks only the Parameter whose id attribute is
            // '0', so no other parameter of the web viewer is compared; both queries share one
            // Settings section.
            var controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("URL Calculation", "/*/External/WebViewer/ParameterValues/Parameter[@id='0']/Calculation/Text", FMC_ChangeDisplayType.Calculation, null),
                 new FMC_ChangePropertyQuery("Options", "/*/External/Options", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);



            return returnChangeElements;
        }

        //-- Text Object
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Text(string elemID, XmlNode oldXML, XmlNode newXML){
            var returnChangeElements = new List<FMC_ChangeElement>() {
                SubcategoryWithTitle("Text Object") };

            var controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Text (Constant)", "/LayoutObject/Text/StyledText/Data", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Options", "/*/Text/Options", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            return returnChangeElements;
        }

        //-- Field Control - Edit Box
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_EditBox(string elemID, XmlNode oldXML, XmlNode newXML, string layoutObjectType)
        {
            // layoutObjectType is the title supplied by the caller, so one method can label
            // several field-control kinds.
            var returnChangeElements = new List<FMC_ChangeElement>() {
                SubcategoryWithTitle(layoutObjectType) };

            // Field identity is split into table occurrence, field name and repetition, so each
            // can show as its own row; all three are compared as Text, including the repetition.
            var controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Field", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Table Occurrence", "/*/Field/FieldReference/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Field Name", "/*/Field/FieldReference/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Repetition", "/*/Field/FieldReference/@repetition", FMC_ChangeDisplayType.Text, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            // The same local variable is reused for each section, and each result is appended
            // before the next call replaces it; moving an AddRange below a later call would drop a
            // section.
            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Options", "/*/Field/Options", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Display Style", "/*/Field/Display/@Style", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Display Show", "/*/Field/Display/@show", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Usage Input Mode", "/*/Field/Usage/@inputMode", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Usage Type", "/*/Field/Usage/@type", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            // Appended last; it returns an empty list when neither version has a Placeholder
            // element, so edit boxes without placeholder text get no extra section.
            returnChangeElements.AddRange(ChangeElementsForLayoutObject_EditBox_PlaceholderText(elemID, oldXML, newXML));

            return returnChangeElements;
        }

        //-- Field Control - Placeholder Text
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_EditBox_PlaceholderText(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // Starts empty with no subcategory row of its own; every caller appends these rows
            // after its own sections, under the subcategory it already added.
            var returnChangeElements = new List<FMC_ChangeElement>();

            // The check covers the Placeholder element in either version, so a placeholder present
            // on only one side still produces rows; when neither has it, the empty list is
            // returned.
            if (IsPathPresentInEitherNode(oldXML, newXML, "/*/Field/Display/Placeholder"))
            {
                // The placeholder itself is compared as a calculation, while the find-mode flag is
                // read from an attribute and shown as a Boolean.
                var placeholderChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Placeholder Text", new List<FMC_ChangePropertyQuery>() {
                     new FMC_ChangePropertyQuery("Placeholder Calculation", "/*/Field/Display/Placeholder/Calculation/Text", FMC_ChangeDisplayType.Calculation, null),
                     new FMC_ChangePropertyQuery("Show in Find Mode", "/*/Field/Display/Placeholder/@findMode", FMC_ChangeDisplayType.Boolean, null),
                     } );
                returnChangeElements.AddRange(placeholderChangeElements);
            }
            return returnChangeElements;
        }

        //-- Field Control - List w/ Field Control
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_EditBox_List(string elemID, XmlNode oldXML, XmlNode newXML, string layoutObjectType)
        {
            // Builds the same Field section as ChangeElementsForLayoutObject_EditBox, then adds a
            // Value List section before Settings, so list-style field controls also report the
            // referenced value list.
            var returnChangeElements = new List<FMC_ChangeElement>() {
                SubcategoryWithTitle(layoutObjectType) };

            var controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Field", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Table Occurrence", "/*/Field/FieldReference/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Field Name", "/*/Field/FieldReference/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Repetition", "/*/Field/FieldReference/@repetition", FMC_ChangeDisplayType.Text, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            // Only the name attribute of the value list reference is queried, so a change to the
            // reference that keeps the same name is not seen by this query.
            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Value List", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Value List", "/*/Field/Display/ValueListReference/@name", FMC_ChangeDisplayType.Text, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);
            
            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Options", "/*/Field/Options", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Display Style", "/*/Field/Display/@Style", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Display Show", "/*/Field/Display/@show", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Usage Input Mode", "/*/Field/Usage/@inputMode", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Usage Type", "/*/Field/Usage/@type", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            returnChangeElements.AddRange(ChangeElementsForLayoutObject_EditBox_PlaceholderText(elemID, oldXML, newXML));

            return returnChangeElements;
        }

        //-- Field Control - Container
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_EditBox_Container(string elemID, XmlNode oldXML, XmlNode newXML, string layoutObjectType)
        {
            // Runs the same Field, Settings and placeholder queries, in the same order, as
            // ChangeElementsForLayoutObject_EditBox; only the title passed in layoutObjectType
            // sets its output apart.
            var returnChangeElements = new List<FMC_ChangeElement>() {
                SubcategoryWithTitle(layoutObjectType) };

            var controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Field", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Table Occurrence", "/*/Field/FieldReference/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Field Name", "/*/Field/FieldReference/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Repetition", "/*/Field/FieldReference/@repetition", FMC_ChangeDisplayType.Text, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Options", "/*/Field/Options", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Display Style", "/*/Field/Display/@Style", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Display Show", "/*/Field/Display/@show", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Usage Input Mode", "/*/Field/Usage/@inputMode", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Usage Type", "/*/Field/Usage/@type", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            returnChangeElements.AddRange(ChangeElementsForLayoutObject_EditBox_PlaceholderText(elemID, oldXML, newXML));

            return returnChangeElements;
        }

        //-- Button Control
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Button(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // Buttons produce four sections in a fixed order: the action's script step, the label,
            // the icon, and the button's own options.
            var returnChangeElements = new List<FMC_ChangeElement>() {
                SubcategoryWithTitle("Button") };

            // The action queries read the Step element under Button/action; name and enable are
            // attributes, and enable is shown as a Boolean.
            var controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Button Action", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Script Step", "/*/Button/action/Step/@name", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Enable?", "/*/Button/action/Step/@enable", FMC_ChangeDisplayType.Boolean, null),
                 new FMC_ChangePropertyQuery("Options", "/*/Button/action/Step/Options", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            // Both the constant label and the calculated label are queried on every call,
            // whichever form the button uses; the Options here belong to the label text, not to
            // the button.
            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Label", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Label Text (Constant)", "/*/Button/Label/Text/StyledText/Data", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Label Text (Calculated)", "/*/Button/Label/Calculation/Text", FMC_ChangeDisplayType.Calculation, null),
                 new FMC_ChangePropertyQuery("Options", "/*/Button/Label/Text/Options", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            // The icon image is the Stream whose type attribute is Base64, passed with the
            // ImageB64 display type; icon type and size are compared separately from the image
            // data.
            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Icon", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Icon Type", "/*/Button/IconData/@type", FMC_ChangeDisplayType.Text, null),
                 new FMC_ChangePropertyQuery("Icon Size", "/*/Button/IconData/@size", FMC_ChangeDisplayType.Number, null),
                 new FMC_ChangePropertyQuery("Icon Image", "/*/Button/IconData/BinaryData/StreamList/Stream[@type=\"Base64\"]", FMC_ChangeDisplayType.ImageB64, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            // Button-level Options come last and are separate from the step Options and label
            // Options queried above.
            controlChangeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>() {
                 new FMC_ChangePropertyQuery("Options", "/*/Button/Options", FMC_ChangeDisplayType.Number, null),
                 } );
            returnChangeElements.AddRange(controlChangeElements);

            return returnChangeElements;
        }

        #endregion
        #endregion
    }
}
