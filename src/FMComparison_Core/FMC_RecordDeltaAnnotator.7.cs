/*
 * Builds, for each kind of layout object, the list of change entries that describes how its XML
 * differs between an old and a new version. Most methods start the list with a subcategory entry
 * titled for the object kind. They then call ChangeElementsForFileElement_Queries once per named
 * group, such as Label, Icon or Settings, passing XPath queries that are each paired with a
 * display type. Each returned list is appended in call order. The element ID and the old and new
 * nodes are passed unchanged to every query call. The panel method picks its subcategory and
 * queries from the element's layout object kind, and reports an unknown kind on the element itself
 * rather than in the returned list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        #region Layout Objects Change Elements



        #region Controls

        /// <summary>
        /// The result order is the Popover Button subcategory, then the Label, Icon and Settings
        /// groups, each holding whatever entries the query call returns for it.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_PopoverButton(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // The subcategory entry is created as the list's first item, so it comes before every
            // group the queries produce.
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Popover Button") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Label", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Label Text (Constant)", "/*/PopoverButton/Label/Text/StyledText/Data", FMC_ChangeDisplayType.Text, null),
                new FMC_ChangePropertyQuery("Label Text (Calculated)", "/*/PopoverButton/Label/Calculation/Text", FMC_ChangeDisplayType.Calculation, null),
                new FMC_ChangePropertyQuery("Options", "/*/PopoverButton/Label/Text/Options", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            // Type and size are read from attributes of IconData. The image query's predicate
            // [@type="Base64"] keeps only streams whose type attribute equals Base64, and those
            // are shown with the ImageB64 display type.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Icon", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Icon Type", "/*/PopoverButton/IconData/@type", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Icon Size", "/*/PopoverButton/IconData/@size", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Icon Image", "/*/PopoverButton/IconData/BinaryData/StreamList/Stream[@type=\"Base64\"]", FMC_ChangeDisplayType.ImageB64, null)
            });
            changeElems.AddRange(localChangeElems);

            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Options", "/*/PopoverButton/Options", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        /// <summary>
        /// Unlike the fixed-title methods, the subcategory title is the caller's layoutObjectType
        /// string, so several object kinds can share these GroupedButton queries while showing
        /// their own name.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_GroupedButton(string elemID, XmlNode oldXML, XmlNode newXML, string layoutObjectType)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle(layoutObjectType) };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            // Three properties of the action step are queried: its name attribute as text, its
            // enable attribute with the Boolean display type, and its Options child as a number.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Button Action", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Script Step", "/*/GroupedButton/action/Step/@name", FMC_ChangeDisplayType.Text, null),
                new FMC_ChangePropertyQuery("Enable?", "/*/GroupedButton/action/Step/@enable", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("Options", "/*/GroupedButton/action/Step/Options", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        /// <summary>
        /// The result is the Button Bar subcategory plus one Settings group.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_ButtonBar(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Button Bar") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            // The selected button is read from the id child of Select and shown as a number.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Selected Button", "/*/ButtonBar/Select/id", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Options", "/*/ButtonBar/Options", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_TabControl(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Tab Control") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            // All six properties use the Number display type. Five are attributes of TabControl
            // and the last is its Options child. XPath attribute names are case-sensitive, so each
            // @ name must match the attribute spelling in the XML exactly.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Default", "/*/TabControl/@default", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Visible", "/*/TabControl/@visible", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Height", "/*/TabControl/@height", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Modifier", "/*/TabControl/@modifier", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Location", "/*/TabControl/@Location", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Options", "/*/TabControl/Options", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        /// <summary>
        /// Only the Options child of SlideControl is compared, under a single Settings group.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_SlideControl(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Slide Control") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Options", "/*/SlideControl/Options", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        /// <summary>
        /// There are two groups: the table occurrence the portal targets, read from its name
        /// attribute, then settings read from the Options node and from its index and show
        /// attributes.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Portal(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Portal") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Table Occurrence", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Target Table Occurence", "/*/Portal/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text, null)
            });
            changeElems.AddRange(localChangeElems);

            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Options", "/*/Portal/Options", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Index", "/*/Portal/Options/@index", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Show", "/*/Portal/Options/@show", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        #endregion

        #region Graphics and Containers

        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Graphic(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Graphic") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            // Graphic settings come from two query calls, both grouped under the title Settings.
            // The first reads formatting options and the library reference key; the second reads
            // the binary stream list.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Options", "/*/Graphic/Formatting/Options", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Library Reference", "/*/Graphic/BinaryData/LibraryReference/@key", FMC_ChangeDisplayType.Text, null)
            });
            changeElems.AddRange(localChangeElems);

            // Streams are picked out by name: MAIN, FNAM, SIZE and DPI_. Size and DPI pass
            // PP_HexToDecimal as the fourth argument, where every other query in this document
            // passes null. The Image predicate keeps any stream whose name is none of those four.
            // For a list holding MAIN, FNAM, SIZE, DPI_ and one more stream, only that extra
            // stream is compared as an image.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Type", "/*/Graphic/BinaryData/StreamList/Stream[@name=\"MAIN\"]", FMC_ChangeDisplayType.Text, null),
                new FMC_ChangePropertyQuery("Name", "/*/Graphic/BinaryData/StreamList/Stream[@name=\"FNAM\"]", FMC_ChangeDisplayType.Text, null),
                new FMC_ChangePropertyQuery("Size", "/*/Graphic/BinaryData/StreamList/Stream[@name=\"SIZE\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),
                new FMC_ChangePropertyQuery("DPI", "/*/Graphic/BinaryData/StreamList/Stream[@name=\"DPI_\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),
                new FMC_ChangePropertyQuery("Image", $"/*/Graphic/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\" and @name!=\"FNAM\"]", FMC_ChangeDisplayType.ImageB64, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        /// <summary>
        /// The subcategory is not added up front here because its title depends on the panel kind
        /// returned by element.GetLayoutObjectKind(). The element is also the place where an error
        /// message is recorded.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Panel(string elemID, XmlNode oldXML, XmlNode newXML, FMC_FileElement element)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement>();
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            string flavor = element.GetLayoutObjectKind();
            // A kind of "12" yields the Tab Panel subcategory with Label and Settings groups. A
            // kind of "17" yields Slide Panel with one Settings group. Any other value, for
            // example "5", goes to the default branch.
            switch (flavor)
            {
                case "12":
                    changeElems.Add(SubcategoryWithTitle("Tab Panel"));

                    // The calculated label is shown with the Text display type rather than
                    // Calculation.
                    localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Label", new List<FMC_ChangePropertyQuery>
                    {
                        new FMC_ChangePropertyQuery("Label (Calculated)", "/*/TabPanel/Calculation/Text", FMC_ChangeDisplayType.Text, null)
                    });
                    changeElems.AddRange(localChangeElems);

                    // Options is a child node of TabPanel, while size and absolute are attributes
                    // of it.
                    localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
                    {
                        new FMC_ChangePropertyQuery("Options", "/*/TabPanel/Options", FMC_ChangeDisplayType.Number, null),
                        new FMC_ChangePropertyQuery("Size", "/*/TabPanel/@size", FMC_ChangeDisplayType.Number, null),
                        new FMC_ChangePropertyQuery("Show", "/*/TabPanel/@absolute", FMC_ChangeDisplayType.Number, null)
                    });
                    changeElems.AddRange(localChangeElems);
                    break;
                case "17":
                    changeElems.Add(SubcategoryWithTitle("Slide Panel"));

                    localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
                    {
                        new FMC_ChangePropertyQuery("Options", "/*/SlidePanel/Options", FMC_ChangeDisplayType.Number, null)
                    });
                    changeElems.AddRange(localChangeElems);
                    break;
                default:
                    // For an unknown kind nothing is added to changeElems, so the caller receives
                    // an empty list. The error is written to the log and also added directly to
                    // element.Changes.
                    FMC_Log.WriteLine($"ERROR: UNANTICIPATED LAYOUT PANEL KIND -({flavor})");
                    element.Changes.Add(MessageWithTitle($"ERROR: UNANTICIPATED PANEL KIND -({flavor})"));
                    break;
            }

            return changeElems;
        }

        /// <summary>
        /// The Popover Panel subcategory is followed by a Title group and a Settings group.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_PopoverPanel(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Popover Panel") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            // This path addresses Title directly under the root element rather than under a named
            // child element.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Title", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Title (Calculated)", "/*/Title/Text", FMC_ChangeDisplayType.Text, null)
            });
            changeElems.AddRange(localChangeElems);

            // Options and position are both read as attributes of the root element itself.
            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Options", "/*/@Options", FMC_ChangeDisplayType.Number, null),
                new FMC_ChangePropertyQuery("Position", "/*/@position", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        #endregion

        #region Other
        /// <summary>
        /// Only the renderFormat attribute of Rectangle is compared, under one Settings group.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_Rectangle(string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElems = new List<FMC_ChangeElement> { SubcategoryWithTitle("Rectangle") };
            List<FMC_ChangeElement> localChangeElems = new List<FMC_ChangeElement>();

            localChangeElems = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Settings", new List<FMC_ChangePropertyQuery>
            {
                new FMC_ChangePropertyQuery("Render Format", "/*/Rectangle/@renderFormat", FMC_ChangeDisplayType.Number, null)
            });
            changeElems.AddRange(localChangeElems);

            return changeElems;
        }

        /// <summary>
        /// Returns a new empty list with no subcategory entry, so appending it to a caller's list
        /// adds nothing. Neither the old nor the new node is read.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForLayoutObject_OtherShapes(string elemID, XmlNode oldXML, XmlNode newXML, string layoutObjectType)
        {
            //Currently there's no detail to compare...
            return new List<FMC_ChangeElement>();
        }



        #endregion



        #endregion
    }
}
