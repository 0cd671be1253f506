/*
 * Builds the change rows that describe how one file element differs between an old and a new XML
 * snapshot, for file metadata, themes, extended privileges, accounts and layout objects. Each
 * public builder appends rows to element.Changes in a fixed order. Most sections are produced by
 * handing a title and a list of label, XPath and display-type queries to
 * ChangeElementsForFileElement_Queries, which reads both snapshots. Script triggers are located
 * one action at a time, and the trigger node, not the whole document, becomes the query context;
 * privilege set references are flattened into one string per side. Layout objects get common rows
 * first, then rows chosen by change type and object type string, then conditional formatting and
 * extended attribute rows.
 */
using CsvHelper.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;


namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        // /Metadata
        // /Metadata/AddAction/Login
        // /Metadata/AddAction/SavePassword
        // /Metadata/AddAction/Minimum
        // /Metadata/AddAction/IconData
        // /Metadata/AddAction/Defaults/LayoutReference
        // /Metadata/AddAction/Text/Handle
        public void ChangeElementsForFileElement_FileMetadata( FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML )
        {

            // Login
            List<FMC_ChangeElement> rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Login",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Type", "/Metadata/AddAction/Login/@type", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("User Name", "/Metadata/AddAction/Login/UserName/INSECURE_TEXT", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Password", "/Metadata/AddAction/Login/INSECURE_PASSWORD/INSECURE_TEXT", FMC_ChangeDisplayType.Text ),
                }
             );
            // Rows are appended rather than assigned, so the sections land in element.Changes in
            // the order these calls run; the same rows variable is reused for every section that
            // follows.
            element.Changes.AddRange( rows );

            // Save Password
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Allow Stored Credentials",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("In Keychain", "/Metadata/AddAction/SavePassword/@keychain", FMC_ChangeDisplayType.Boolean ),
                    new FMC_ChangePropertyQuery("Require Mobile", "/Metadata/AddAction/SavePassword/@requireMobile", FMC_ChangeDisplayType.Boolean ),
                }
             );
            // Both attributes sit on the same SavePassword node and are shown as Boolean rows
            // under one title.
            element.Changes.AddRange( rows );

            // Minimum
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Minimum Version",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Version", "/Metadata/AddAction/Minimum/@version", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Value", "/Metadata/AddAction/IconData/@value", FMC_ChangeDisplayType.Number ),
                }
             );
            // This section reads @version from Minimum and @value from IconData, and shows both as
            // Number rows.
            element.Changes.AddRange( rows );

            // Default Layout
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Default Layout",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Layout Name", "/Metadata/AddAction/Defaults/LayoutReference/@name", FMC_ChangeDisplayType.Text ),
                }
             );
            // Only the @name of the LayoutReference is queried, so a different default layout
            // shows up as a change of that name.
            element.Changes.AddRange( rows );

            // Text Handle
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Text",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Smart Quotes", "/Metadata/AddAction/Text/Handle/@smartQuotes", FMC_ChangeDisplayType.Boolean ),
                    new FMC_ChangePropertyQuery("Asian Language Line Breaks", "/Metadata/AddAction/Text/Handle/@asian", FMC_ChangeDisplayType.Boolean, PP_ReverseTrueFalse),
                    new FMC_ChangePropertyQuery("Roman Language Line Breaks", "/Metadata/AddAction/Text/Handle/@roman", FMC_ChangeDisplayType.Boolean, PP_ReverseTrueFalse),
                }
             );
            // The asian and roman queries pass PP_ReverseTrueFalse as a fourth argument while
            // smartQuotes passes none, so the three Boolean attributes are not all handled alike
            // before display.
            element.Changes.AddRange( rows );

            // Icon
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Icon",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Icon Type", "/Metadata/AddAction/IconData/@type", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Icon Scale", "/Metadata/AddAction/IconData/@scale", FMC_ChangeDisplayType.Number ),
                }
             );
            // IconData's own @type and @scale form a section separate from the per-size image
            // sections that follow.
            element.Changes.AddRange( rows );

            // Icon
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Icon: Original",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Library ID", "/Metadata/AddAction/IconData/Original/BinaryData/LibraryReference/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Library Key", "/Metadata/AddAction/IconData/Original/BinaryData/LibraryReference/@key", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("Type", "/Metadata/AddAction/IconData/Original/BinaryData/StreamList/Stream[@name=\"MAIN\"]", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Size", "/Metadata/AddAction/IconData/Original/BinaryData/StreamList/Stream[@name=\"SIZE\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),
                    new FMC_ChangePropertyQuery("DPI", "/Metadata/AddAction/IconData/Original/BinaryData/StreamList/Stream[@name=\"DPI_\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),

                    new FMC_ChangePropertyQuery("Size (Alt?)", "/Metadata/AddAction/IconData/Original/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]/@size", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Image", "/Metadata/AddAction/IconData/Original/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]", FMC_ChangeDisplayType.ImageB64 ),
                }
             );
            // The MAIN, SIZE and DPI_ streams are picked by name, SIZE and DPI_ with
            // PP_HexToDecimal passed along. The last two queries select whichever Stream in the
            // same StreamList has a name other than those three, reading its @size attribute as a
            // number and its content with the ImageB64 display type.
            element.Changes.AddRange( rows );

            // Icon
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Icon: Large",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Library ID", "/Metadata/AddAction/IconData/Large/BinaryData/LibraryReference/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Library Key", "/Metadata/AddAction/IconData/Large/BinaryData/LibraryReference/@key", FMC_ChangeDisplayType.Text ),
                    
                    new FMC_ChangePropertyQuery("Type", "/Metadata/AddAction/IconData/Large/BinaryData/StreamList/Stream[@name=\"MAIN\"]", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Size", "/Metadata/AddAction/IconData/Large/BinaryData/StreamList/Stream[@name=\"SIZE\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),

                    new FMC_ChangePropertyQuery("Size (Alt?)", "/Metadata/AddAction/IconData/Large/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]/@size", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Image", "/Metadata/AddAction/IconData/Large/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]", FMC_ChangeDisplayType.ImageB64 ),
                }
             );
            // Large repeats the Original query set with the size element swapped into each path,
            // but has no DPI_ query.
            element.Changes.AddRange( rows );

            // Icon
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Icon: Small",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Library ID", "/Metadata/AddAction/IconData/Small/BinaryData/LibraryReference/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Library Key", "/Metadata/AddAction/IconData/Small/BinaryData/LibraryReference/@key", FMC_ChangeDisplayType.Text ),
                    
                    new FMC_ChangePropertyQuery("Type", "/Metadata/AddAction/IconData/Small/BinaryData/StreamList/Stream[@name=\"MAIN\"]", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Size", "/Metadata/AddAction/IconData/Small/BinaryData/StreamList/Stream[@name=\"SIZE\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),

                    new FMC_ChangePropertyQuery("Size (Alt?)", "/Metadata/AddAction/IconData/Small/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]/@size", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Image", "/Metadata/AddAction/IconData/Small/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]", FMC_ChangeDisplayType.ImageB64 ),
                }
             );
            // Same query set as Large, pointed at the Small icon element.
            element.Changes.AddRange( rows );

            // Icon
            rows = ChangeElementsForFileElement_Queries( elemID, oldXML, newXML, "Icon: Mini",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Library ID", "/Metadata/AddAction/IconData/Mini/BinaryData/LibraryReference/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Library Key", "/Metadata/AddAction/IconData/Mini/BinaryData/LibraryReference/@key", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("Type", "/Metadata/AddAction/IconData/Mini/BinaryData/StreamList/Stream[@name=\"MAIN\"]", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Size", "/Metadata/AddAction/IconData/Mini/BinaryData/StreamList/Stream[@name=\"SIZE\"]", FMC_ChangeDisplayType.Number, PP_HexToDecimal),

                    new FMC_ChangePropertyQuery("Size (Alt?)", "/Metadata/AddAction/IconData/Mini/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]/@size", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Image", "/Metadata/AddAction/IconData/Mini/BinaryData/StreamList/Stream[@name!=\"MAIN\" and @name!=\"SIZE\" and @name!=\"DPI_\"]", FMC_ChangeDisplayType.ImageB64 ),
                }
             );
            // Same query set again for Mini; this is the last icon section, and script trigger
            // rows follow.
            element.Changes.AddRange( rows );

            // ScriptTriggers
            element.Changes.AddRange( RowsForScriptTrigger(elemID, oldXML, newXML, "OnFirstWindowOpen") );
            // Each trigger action is looked up separately. An action missing from both snapshots
            // yields an empty list, so only actions present on at least one side add a section.
            element.Changes.AddRange( RowsForScriptTrigger(elemID, oldXML, newXML, "OnLastWindowClose") );
            element.Changes.AddRange( RowsForScriptTrigger(elemID, oldXML, newXML, "OnWindowOpen") );
            element.Changes.AddRange( RowsForScriptTrigger(elemID, oldXML, newXML, "OnWindowClose") );
            // These five actions are the only ones compared here; a ScriptTrigger with any other
            // @action value is not reported by this method.
            element.Changes.AddRange( RowsForScriptTrigger(elemID, oldXML, newXML, "OnFileAVPlayerChange") );

        }
        private List<FMC_ChangeElement> RowsForScriptTrigger( string elemID, XmlNode oldXML, XmlNode newXML, string triggerAction )
        {
            // Either lookup can come back null: a trigger that exists only in the new file has no
            // old node, and one that exists only in the old file has no new node.
            XmlNode? oldScriptTrigger = oldXML.nodeFirstForPath("/Metadata/AddAction/ScriptTriggers/ScriptTrigger[@action=\"" + triggerAction + "\"]");
            XmlNode? newScriptTrigger = newXML.nodeFirstForPath("/Metadata/AddAction/ScriptTriggers/ScriptTrigger[@action=\"" + triggerAction + "\"]");
            // Returning early here means the query builder is never handed two null nodes.
            if (oldScriptTrigger == null && newScriptTrigger == null)
            {
                return new List<FMC_ChangeElement>();
            }

            // When only one side has the trigger, the null node for the other side is passed
            // through as is. The section title carries the action, so OnWindowOpen gives "Script
            // Trigger: OnWindowOpen".
            List<FMC_ChangeElement> rows = ChangeElementsForFileElement_Queries(elemID, oldScriptTrigger, newScriptTrigger, "Script Trigger: " + triggerAction,
            new List<FMC_ChangePropertyQuery>()
            {
                new FMC_ChangePropertyQuery("Script Name", "./ScriptReference/@name", FMC_ChangeDisplayType.Text ),
                new FMC_ChangePropertyQuery("Browse Mode?", "./@browseMode", FMC_ChangeDisplayType.Boolean ),
            }
            );
            return rows;
        }


        // /*
        // /*/Image
        // /*/CSS
        public void ChangeElementsForFileElement_Theme(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            // Common
            List<FMC_ChangeElement> rows = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Name", "/*/@Display", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Internal Name", "/*/@name", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                }
             );
            element.Changes.AddRange( rows );

            // Options
            rows = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Group", "/*/@Group", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Version", "/*/@version", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Locale", "/*/@locale", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Platform", "/*/@platform", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("Image Type", "/*/Image/@type", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Image", "/*/Image", FMC_ChangeDisplayType.ImageB64 ),

                    new FMC_ChangePropertyQuery("CSS", "/*/CSS", FMC_ChangeDisplayType.CSS ),
                }
             );
            // Options compares the root's Group, version, locale and platform attributes, the
            // Image's @type, the Image content as base64 image data, and the CSS text with the CSS
            // display type.
            element.Changes.AddRange( rows );
        }



        // /*
        // /*/ObjectList/PrivilegeSetReference
        public void ChangeElementsForFileElement_ExtendedPrivilege(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {

            // Common
            List<FMC_ChangeElement> rows = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Name", "/*/@type", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp ),
                }
             );
            // In this common section the Name row reads the root's @type attribute, not @name.
            element.Changes.AddRange( rows );

            // Options
            rows = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Description", "/*/Description", FMC_ChangeDisplayType.Text ),
                }
             );
            // Description is the only Options row; the privilege set references are compared below
            // as a single list rather than through query rows.
            element.Changes.AddRange(rows);

            // PrivilegeSetReferences
            List<XmlNode> oldPrivilegeSetReferences = oldXML.nodeArrayForPath("/ExtendedPrivilege/ObjectList/PrivilegeSetReference");
            List<XmlNode> newPrivilegeSetReferences = newXML.nodeArrayForPath("/ExtendedPrivilege/ObjectList/PrivilegeSetReference");

            // A reference with no @name maps to an empty string instead of being dropped, so each
            // list keeps one entry per PrivilegeSetReference node.
            List<string> oldPrivilegeSetReferenceStrings = oldPrivilegeSetReferences.ConvertAll<string>( (node) => (FMC_Extensions.stringForPath(node, "./@name") ?? "") );
            List<string> newPrivilegeSetReferenceStrings = newPrivilegeSetReferences.ConvertAll<string>( (node) => (FMC_Extensions.stringForPath(node, "./@name") ?? "") );
        
            // Joining with carriage returns turns each side into one string. Names Full Access and
            // Data Entry give "Full Access\rData Entry", and the same names in reverse order give
            // a different string.
            string oldPrivilegeSetReferenceStringsJoined = string.Join("\r", oldPrivilegeSetReferenceStrings);
            string newPrivilegeSetReferenceStringsJoined = string.Join("\r", newPrivilegeSetReferenceStrings);
            // BuildFinalChangeElements receives the two joined strings with the List display type
            // plus both root nodes, and its rows come after the Options section.
            element.Changes.AddRange( BuildFinalChangeElements("Privilege Sets (w/ IDs)", oldPrivilegeSetReferenceStringsJoined, newPrivilegeSetReferenceStringsJoined, FMC_ChangeDisplayType.List, oldXML, newXML ) );

        }


        // /*
        // /*/Authentication/AccountName
        // /*/Authentication/INSECURE_PASSWORD
        public void ChangeElementsForFileElement_Account(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {

            // Common
            List<FMC_ChangeElement> rows = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Name", "/*/Authentication/AccountName/INSECURE_TEXT", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number ),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp ),
                }
             );
            // Name is read from the text under Authentication/AccountName rather than from an
            // attribute of the root element.
            element.Changes.AddRange( rows );

            // Options
            rows = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Name", "/*/Authentication/AccountName/INSECURE_TEXT", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Type", "/*/@type", FMC_ChangeDisplayType.Text ),
                    new FMC_ChangePropertyQuery("Enabled", "/*/@enable", FMC_ChangeDisplayType.Boolean ),
                    new FMC_ChangePropertyQuery("Description", "/*/Description", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("Hashed Password", "/*/Authentication/INSECURE_PASSWORD/Context", FMC_ChangeDisplayType.Text ),

                    new FMC_ChangePropertyQuery("Privilege Set", "/*/PrivilegeSetReference/@name", FMC_ChangeDisplayType.Text ),
                }
             );
            // Options reads the account name again, so a renamed account shows in both this
            // section and the common one, along with type, enabled flag, description, the password
            // Context node and the referenced privilege set's name.
            element.Changes.AddRange( rows );
        }



        // /LayoutObject
        public void ChangeElementsForFileElement_LayoutObject_TypeSpecificRouter( FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML )
        {
            // Each type is read only when its snapshot is present. For an added object the old
            // type stays null, and for a deleted one the new type stays null.
            string? layoutObjectTypeOld = (oldXML != null ? oldXML.stringForPath("/*/@type") : null);
            string? layoutObjectTypeNew = (newXML != null ? newXML.stringForPath("/*/@type") : null);

            // The change type decides which type string picks the builder: the old type for
            // unchanged, not-edited and deleted objects, and the new type for added ones.
            switch (element.ChangeType)
            {
                case ChangeType.NoChange:
                case ChangeType.NotEdited:
                    {
                        List<FMC_ChangeElement> rows_typeSpecific = ChangeElementsForFileElement_LayoutObject_TypeSpecific(element, elemID, oldXML, newXML, layoutObjectTypeOld);
                        element.Changes.AddRange(rows_typeSpecific);
                    }
                    break;

                case ChangeType.Edit:
                    // When the type itself changed, for example a Button became a Popover Button,
                    // one builder cannot describe both sides, so the builders for both types are
                    // run.
                    if (layoutObjectTypeOld != layoutObjectTypeNew)
                    {
                        // String concatenation turns a null type into an empty string, so the
                        // heading still forms if one type attribute is missing.
                        element.Changes.Add(CategoryWithTitle("Layout object type changed from " + layoutObjectTypeOld + " to " + layoutObjectTypeNew));

                        // The subheading comes before the rows it introduces, so the old-type rows
                        // follow it directly in element.Changes.
                        element.Changes.Add(SubcategoryWithTitle("Original Element - " + layoutObjectTypeOld));
                        // Both passes receive oldXML and newXML; only the type string differs, and
                        // here it selects the builder for the old type.
                        List<FMC_ChangeElement> rows_typeSpecific_old = ChangeElementsForFileElement_LayoutObject_TypeSpecific(element, elemID, oldXML, newXML, layoutObjectTypeOld);
                        element.Changes.AddRange(rows_typeSpecific_old);

                        // The second subheading separates the new-type rows from the old-type
                        // ones.
                        element.Changes.Add(SubcategoryWithTitle("Modified Element - " + layoutObjectTypeNew));
                        List<FMC_ChangeElement> rows_typeSpecific_new = ChangeElementsForFileElement_LayoutObject_TypeSpecific(element, elemID, oldXML, newXML, layoutObjectTypeNew);
                        element.Changes.AddRange(rows_typeSpecific_new);
                    }
                    else
                    {
                        // Both sides have the same type, so one builder covers the edit.
                        List<FMC_ChangeElement> rows_typeSpecific = ChangeElementsForFileElement_LayoutObject_TypeSpecific(element, elemID, oldXML, newXML, layoutObjectTypeOld);
                        element.Changes.AddRange(rows_typeSpecific);
                    }
                    break;
                case ChangeType.Add:
                    {
                        // An added object has no old snapshot, so the new type selects the
                        // builder.
                        List<FMC_ChangeElement> rows_typeSpecific = ChangeElementsForFileElement_LayoutObject_TypeSpecific(element, elemID, oldXML, newXML, layoutObjectTypeNew);
                        element.Changes.AddRange(rows_typeSpecific);
                    }
                    break;

                case ChangeType.Delete:
                    {
                        // A deleted object has only an old snapshot, so the old type selects the
                        // builder.
                        List<FMC_ChangeElement> rows_typeSpecific = ChangeElementsForFileElement_LayoutObject_TypeSpecific(element, elemID, oldXML, newXML, layoutObjectTypeOld);
                        element.Changes.AddRange(rows_typeSpecific);
                    }
                    break;

                // Any other ChangeType value is logged and then thrown, which stops row building
                // for this element and leaves any rows already appended in place.
                default:
                    FMC_Log.WriteLine("-- THROW - This should not happen! old:" + layoutObjectTypeOld + " -> new:" + layoutObjectTypeNew);
                    throw new Exception("THIS SHOULD NOT HAPPEN - " + layoutObjectTypeOld + " -> " + layoutObjectTypeNew);
            }

        }
        /// <summary>
        /// Entry point for a layout object. Rows are appended in this order: common properties,
        /// type-specific rows through the router, conditional formatting, then extended attributes,
        /// with log lines marking the start and end.
        /// </summary>
        public void ChangeElementsForFileElement_LayoutObject(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            FMC_Log.WriteLine("ChangeElementsForFileElement_LayoutObject - START **********************************");
            // Called before any rows are built; its return value is not kept here.
            element.GetLayoutObjectType();

            // Common
            List<FMC_ChangeElement> rows = ChangeElementsForLayoutObject_COMMON( element, elemID, oldXML, newXML );
            element.Changes.AddRange( rows );


            // The router appends to element.Changes itself rather than returning rows, so it runs
            // between the common AddRange and the conditional formatting step to keep
            // type-specific rows in the middle.
            ChangeElementsForFileElement_LayoutObject_TypeSpecificRouter( element, elemID, oldXML, newXML );
            

            // Conditional formatting rows follow the type-specific rows and come before extended
            // attributes.
            rows = ChangeElementsForLayoutObject_COMMON_ConditionalFormatting( element, elemID, oldXML, newXML );
            element.Changes.AddRange( rows );

            rows = ChangeElementsForLayoutObject_COMMON_ExtendedAttributes( element, elemID, oldXML, newXML );
            element.Changes.AddRange( rows );

            FMC_Log.WriteLine("ChangeElementsForFileElement_LayoutObject - END *******************************************");

        }



        /// <summary>
        /// Maps a layout object type string to its builder and returns that builder's rows without
        /// adding them to element.Changes, except for the unknown-type message. Several type names
        /// share one builder, and some builders also receive the type string or the element.
        /// </summary>
        public List<FMC_ChangeElement> ChangeElementsForFileElement_LayoutObject_TypeSpecific(FMC_FileElement element, string elemID, XmlNode? oldXML, XmlNode? newXML, string? layoutObjectType)
        {
            FMC_Log.WriteLine("ChangeElementsForFileElement_LayoutObject_TypeSpecific - START - " + layoutObjectType);

            // Starts as an empty list, so an unmatched type returns an empty list.
            List<FMC_ChangeElement> rows = new List<FMC_ChangeElement>();
            // The match is on exact strings, including case and spacing, so a type spelled any
            // other way falls to the default case.
            switch (layoutObjectType)
            {
                case "Text":
                    rows = ChangeElementsForLayoutObject_Text( elemID, oldXML, newXML );
                    break;
                case "Button":
                    rows = ChangeElementsForLayoutObject_Button( elemID, oldXML, newXML );
                    break;
                case "Popover Button":
                    rows = ChangeElementsForLayoutObject_PopoverButton( elemID, oldXML, newXML );
                    break;
                // Grouped Button and Group share one builder, which receives the type string.
                case "Grouped Button":
                    rows = ChangeElementsForLayoutObject_GroupedButton( elemID, oldXML, newXML, layoutObjectType );
                    break;
                case "Group":
                    rows = ChangeElementsForLayoutObject_GroupedButton( elemID, oldXML, newXML, layoutObjectType );
                    break;
                case "Button Bar":
                    rows = ChangeElementsForLayoutObject_ButtonBar( elemID, oldXML, newXML );
                    break;
                // These three field styles share the edit box builder, which receives the type
                // name.
                case "Concealed Edit Box":
                case "Drop-down Calendar":
                case "Edit Box":
                    rows = ChangeElementsForLayoutObject_EditBox( elemID, oldXML, newXML, layoutObjectType );
                    break;
                // The four list-style field types share one builder and pass the type name along.
                case "Drop-down List":
                case "Pop-up Menu":
                case "Checkbox Set":
                case "Radio Button Set":
                    rows = ChangeElementsForLayoutObject_EditBox_List( elemID, oldXML, newXML, layoutObjectType );
                    break;
                // Container has its own edit box variant, and the type name is passed along.
                case "Container":
                    rows = ChangeElementsForLayoutObject_EditBox_Container( elemID, oldXML, newXML, layoutObjectType );
                    break;
                case "Web Viewer":
                    rows = ChangeElementsForLayoutObject_WebViewer( elemID, oldXML, newXML );
                    break;
                case "Slide Control":
                    rows = ChangeElementsForLayoutObject_SlideControl( elemID, oldXML, newXML );
                    break;
                case "Tab Control":
                    rows = ChangeElementsForLayoutObject_TabControl( elemID, oldXML, newXML );
                    break;
                case "Graphic":
                    rows = ChangeElementsForLayoutObject_Graphic(elemID, oldXML, newXML);
                    break;
                // PopoverPanel is matched with no space, unlike "Popover Button" above.
                case "PopoverPanel":
                    rows = ChangeElementsForLayoutObject_PopoverPanel(elemID, oldXML, newXML);
                    break;
                // Panel is the only case that also passes the FMC_FileElement to its builder.
                case "Panel":
                    rows = ChangeElementsForLayoutObject_Panel(elemID, oldXML, newXML, element);
                    break;
                case "Portal":
                    rows = ChangeElementsForLayoutObject_Portal(elemID, oldXML, newXML);
                    break;
                case "Chart":
                    rows = ChangeElementsForLayoutObject_Chart( elemID, oldXML, newXML );
                    break;
                case "Rectangle":
                    rows = ChangeElementsForLayoutObject_Rectangle(elemID, oldXML, newXML);
                    break;
                // Line, Oval and Rounded Rectangle share one builder, while Rectangle has its own.
                case "Line":
                case "Oval":
                case "Rounded Rectangle":
                    rows = ChangeElementsForLayoutObject_OtherShapes( elemID, oldXML, newXML, layoutObjectType );
                    break;
                // A null type also lands here, because a C# switch on a null string matches no
                // case label.
                default:
                    FMC_Log.WriteLine("ERROR: UNANTICIPATED LAYOUT OBJECT TYPE -(" + layoutObjectType + ")");
                    // The message row goes straight into element.Changes instead of into rows, so
                    // it appears even though the caller receives an empty list.
                    element.Changes.Add(MessageWithTitle("ERROR: UNANTICIPATED OBJECT TYPE -(" + layoutObjectType + ")"));
                    break;
            }


            FMC_Log.WriteLine("ChangeElementsForFileElement_LayoutObject_TypeSpecific - END");
            // The caller appends this list; after a type change during an edit this method runs
            // twice, once for each type.
            return rows;
        }
    }
}
