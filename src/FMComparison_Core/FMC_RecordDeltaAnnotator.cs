/*
 * Turns stored comparison records into lists of per-property change rows.
 * AnnotateRecordsByChangeType loads every record of one change type from databaseStorage and hands
 * them, one at a time, to ChangeElementsForFileElement. That method parses the record's old and
 * new XML according to its change type and then routes on the Category string to a per-category
 * method. Each per-category method passes labelled XPath queries, in titled groups, to
 * ChangeElementsForFileElement_Queries and appends the returned rows to element.Changes.
 * databaseStorage must be assigned before the first call, and an element whose Changes list is
 * already non-empty is left untouched.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Xml;

namespace FMComparison_Core {
    public partial class FMC_RecordDeltaAnnotator {
        /// <summary>
        /// Source of the records to annotate. The constructor does not set it, so callers must
        /// assign it before calling AnnotateRecordsByChangeType, which dereferences it on its first
        /// await.
        /// </summary>
        public FMC_DatabaseStorage databaseStorage;
        public FMC_RecordDeltaAnnotator() {

        }

        #region Annotating by change type

        /// <summary>
        /// Runs the whole pass for one change type: fetch, then annotate, with a log line at the
        /// start and after each stage. The records are changed in place through their Changes
        /// lists, and this method returns nothing.
        /// </summary>
        public async Task AnnotateRecordsByChangeType(ChangeType changeType) {
            
            FMC_Log.WriteLine($"AnnotateRecordsByChangeType - {changeType} - Start");
            // The storage call returns the full set for this change type in one list, so memory
            // grows with the number of matching records.
            List<FMC_FileElement> recordsOfThisChangeType = await databaseStorage.GetAllRecordsByChangeType(changeType);
            FMC_Log.WriteLine($" -- Gathered");
            await ChangeElementsForFileElements(recordsOfThisChangeType);
            FMC_Log.WriteLine($" -- Annotated");
                
            FMC_Log.WriteLine($" -- Injected - DONE");

        }

        /// <summary>
        /// Awaits each element before starting the next, so elements are handled one at a time and
        /// in list order. An exception from one element ends the loop, and later elements stay
        /// unannotated. The list itself must not be null.
        /// </summary>
        public async Task ChangeElementsForFileElements(List<FMC_FileElement> elements) {
            foreach (FMC_FileElement elem in elements) {
                
                await this.ChangeElementsForFileElement(elem);
            }
        }

        /// <summary>
        /// Chooses which stored XML strings stand for the "before" and "after" states and parses
        /// them both. The per-category queries then run against both trees, so a side with no XML
        /// reaches them as whatever XMLParse returns for null. A null element returns (null, null)
        /// without parsing.
        /// </summary>
        private async Task<(XmlNode oldXML, XmlNode newXML)> ParseXMLForQuerying(FMC_FileElement element) {

            if (element==null) {
                return (null, null);
            }

                string oldXMLString;
                string newXMLString;
                // Edit records hold both states: EntireXML is the old one and
                // EntireXML_ModifiedMatching is the new one. Add records keep their only copy in
                // EntireXML as the new side, and Delete records keep theirs as the old side.
                switch (element.ChangeType) {
                
                    case ChangeType.Edit:
                    oldXMLString = element.EntireXML;
                    newXMLString = element.EntireXML_ModifiedMatching;
                    break;
            
                    case ChangeType.Add:
                    oldXMLString = null;
                    newXMLString = element.EntireXML; 
                    break;
                    
                    case ChangeType.Delete:
                    oldXMLString = element.EntireXML;
                    newXMLString = null;
                    break;
            
                    // Any other change type is handled like Delete: EntireXML becomes the old side
                    // and the new side stays empty.
                    default:
                    oldXMLString = element.EntireXML;
                    newXMLString = null;
                    break;
                }

                // The two strings are parsed one after the other, and the null side goes to
                // XMLParse as null, the same as the filled side.
                XmlDocument oldXML = await FMC_XMLManipulation.XMLParse(oldXMLString);
                XmlDocument newXML = await FMC_XMLManipulation.XMLParse(newXMLString);

                return (oldXML, newXML);

            
        }

        /// <summary>
        /// Annotates one element. The element must not be null, because P_ID is read from it first.
        /// The method parses the XML, makes sure Changes exists, and then picks the per-category
        /// builder from Category.
        /// </summary>
        public async Task ChangeElementsForFileElement(FMC_FileElement element) {

            string elemID = element.P_ID;
            (XmlNode oldXML, XmlNode newXML) =  await this.ParseXMLForQuerying(element);

            // An element loaded without a list gets an empty one, so the per-category methods can
            // call AddRange without checking for null.
            if (element.Changes == null) {
                element.Changes = new List<FMC_ChangeElement>();
            }
            // A non-empty Changes list means the element was annotated before, so returning here
            // keeps a second pass from adding the same rows twice. An element whose queries
            // produced no rows still has an empty list, and it is processed again on the next
            // call.
            if (element.Changes.Count > 0) {
                //already had this element changed
                return;
            }
            // Categories are matched as exact, case-sensitive strings. Only Script and
            // CustomFunction are awaited, and every other builder runs synchronously.
            switch (element.Category) {
                                   
                // These three reference categories get no rows, so their Changes list stays empty.
                case "ScriptReference":
                case "CustomFunctionCalc":
                case "CustomFunctionReference":
                    break;
                
                case "BaseTable":
                    this.ChangeElementsForFileElement_BaseTable(element, elemID, oldXML, newXML);
                    break;

                case "TableField":
                    this.ChangeElementsForFileElement_TableField(element, elemID, oldXML, newXML);
                    break;
                    
                case "Layout":
                    this.ChangeElementsForFileElement_Layout(element, elemID, oldXML, newXML);
                    break;
                    
                case "Script":
                    await this.ChangeElementsForFileElement_Script(element, elemID, oldXML, newXML);
                    break;
    
                case "ExternalDataSource":
                    this.ChangeElementsForFileElement_ExternalDataSource(element, elemID, oldXML, newXML);
                    break;
    
                case "BaseDirectory":
                    this.ChangeElementsForFileElement_BaseDirectory(element, elemID, oldXML, newXML);
                    break;
    
                case "Authorization":
                    this.ChangeElementsForFileElement_Authorization(element, elemID, oldXML, newXML);
                    break;
    
                case "TableOccurrenceNote":
                    this.ChangeElementsForFileElement_TableOccurrenceNote(element, elemID, oldXML, newXML);
                    break;
                case "TableOccurrence":
                    this.ChangeElementsForFileElement_TableOccurrence(element, elemID, oldXML, newXML);
                    break;
                    
                case "CustomFunction":
                    await this.ChangeElementsForFileElement_CustomFunction(element, elemID, oldXML, newXML);
                    break;
    
                case "ValueList":
                    this.ChangeElementsForFileElement_ValueList(element, elemID, oldXML, newXML);
                    break;
                                    
                case "Relationship":
                    this.ChangeElementsForFileElement_Relationship(element, elemID, oldXML, newXML);
                    break;
    
                case "ScriptFolder":
                    this.ChangeElementsForFileElement_ScriptFolder(element, elemID, oldXML, newXML);
                    break;
    
                case "ScriptMarker":
                    this.ChangeElementsForFileElement_ScriptMarker(element, elemID, oldXML, newXML);
                    break;
                    
                case "ScriptSeparator":
                    this.ChangeElementsForFileElement_ScriptSeparator(element, elemID, oldXML, newXML);
                    break;
    
                case "Theme":
                    this.ChangeElementsForFileElement_Theme(element, elemID, oldXML, newXML);
                    break;
                    
                case "LayoutFolder":
                    this.ChangeElementsForFileElement_LayoutFolder(element, elemID, oldXML, newXML);
                    break;
    
                
                case "LayoutSeparator":
                    this.ChangeElementsForFileElement_LayoutSeparator(element, elemID, oldXML, newXML);
                    break;
    
                
                case "LayoutMarker":
                    this.ChangeElementsForFileElement_LayoutMarker(element, elemID, oldXML, newXML);
                    break;
    
                
                case "LayoutPart":
                    this.ChangeElementsForFileElement_LayoutPart(element, elemID, oldXML, newXML);
                    break;

                case "PrivilegeSet":
                    this.ChangeElementsForFileElement_PrivilegeSet(element, elemID, oldXML, newXML);
                    break;

                
                case "ExtendedPrivilege":
                    this.ChangeElementsForFileElement_ExtendedPrivilege(element, elemID, oldXML, newXML);
                    break;

                case "Account":
                    this.ChangeElementsForFileElement_Account(element, elemID, oldXML, newXML);
                    break;
    
                
                case "CustomMenuItem":
                    this.ChangeElementsForFileElement_CustomMenuItem(element, elemID, oldXML, newXML);
                    break;
                
                case "CustomMenuItemSeparator":
                    this.ChangeElementsForFileElement_CustomMenuItemSeparator(element, elemID, oldXML, newXML);
                    break;
                    
                case "CustomMenu":
                    this.ChangeElementsForFileElement_CustomMenu(element, elemID, oldXML, newXML);
                    break;
    
                case "CustomMenuSet":
                    this.ChangeElementsForFileElement_CustomMenuSet(element, elemID, oldXML, newXML);
                    break;
    
                case "FileMetadata":
                    this.ChangeElementsForFileElement_FileMetadata(element, elemID, oldXML, newXML);
                    break;
    
                case "LayoutObject":
                    this.ChangeElementsForFileElement_LayoutObject(element, elemID, oldXML, newXML);
                    break;
                    
    
                // An unrecognised category is only logged. Its Changes list stays empty, so later
                // calls run the parse and log again.
                default:
                    FMC_Log.WriteLine("TODO: Not yet handling FMC_FileElements of type " + element.Category);
                  
                break;
            }
        }

        public void ChangeElementsForFileElement_BaseTable(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML) {

            List<FMC_ChangeElement> changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),

            });

            
            // The rows go after anything already in Changes, so the order of the queries sets the
            // order of the rows.
            element.Changes.AddRange(changes);
            
        }

        public void ChangeElementsForFileElement_TableField(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML) {

            // General properties: the shared id, name and UUID set, plus field type, data type,
            // comment and the primary flag read from TagList.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                new FMC_ChangePropertyQuery("Field Type", "/*/@fieldtype", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Data Type", "/*/@datatype", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Field Comment", "/*/@comment", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Primary?", "/*/TagList/@primary", FMC_ChangeDisplayType.Boolean),
                
            }));


            // Reads the table occurrence and the formula text for a calculated field. The text is
            // shown with the Calculation display type and is not treated as plain text.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Calculation Rules", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Base Table Occurrence Name", "/Field/Calculation/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Calculation", "/Field/Calculation/Text", FMC_ChangeDisplayType.Calculation),
                
            }));

            // The fourth query's label states the opposite of the alwaysEvaluate attribute it
            // reads, and it passes PP_ReverseTrueFalse as a fourth argument to post-process that
            // value before display.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Auto-Enter Rules", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Auto-Enter Type", "/Field/AutoEnter/@type", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Prohibit Modification", "/Field/AutoEnter/@prohibitModification", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Overwrite Existing", "/Field/AutoEnter/@overwriteExisting", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Do Not Evaluate If All Fields Empty", "/Field/AutoEnter/@alwaysEvaluate", FMC_ChangeDisplayType.Boolean, PP_ReverseTrueFalse),
                
            }));

            // The auto-enter calculation is nested under AutoEnter/Calculated/Calculation, which
            // is a different path from the field's own Calculation group above.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Auto-Enter Calculation Rules", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Calculation Table Name", "/Field/AutoEnter/Calculated/Calculation/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Auto-Enter Calculation", "/Field/AutoEnter/Calculated/Calculation/Text", FMC_ChangeDisplayType.Calculation),
                
            }));


            // Lookup settings: copy options, the target field reference with its repetition and
            // table occurrence, and the starting table occurrence taken from Context.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Lookup Rules", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Do Not Copy if Empty", "/Field/AutoEnter/Looked_up/@dontCopyIfEmpty", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("On No Match, Copy", "/Field/AutoEnter/Looked_up/@noMatchCopyOption", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Target Field Name", "/Field/AutoEnter/Looked_up/FieldReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Repetition", "/Field/AutoEnter/Looked_up/FieldReference/@repetition", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Table Occurrence", "/Field/AutoEnter/Looked_up/FieldReference/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Starting Table Occurrence Name", "/Field/AutoEnter/Looked_up/Context/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
                
            }));

            // The serial counter values are read as Text and not Number, so nextvalue and
            // increment are shown exactly as they appear in the XML.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Serialization Rules", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Next Serial Value", "/Field/AutoEnter/SerialNumber/@nextvalue", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Increment by", "/Field/AutoEnter/SerialNumber/@increment", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Generated When", "/Field/AutoEnter/SerialNumber/@generate", FMC_ChangeDisplayType.Text),
                
            }));

            // Reads the inner text of the ConstantData element, and not an attribute, as the
            // auto-enter constant.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Auto-Enter Constant", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Constant", "/Field/AutoEnter/ConstantData", FMC_ChangeDisplayType.Text),
                
            }));

            // Validation flags are read as Booleans. The maximum size and the message are read as
            // element text, and a calculated validation has its own table reference and formula.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Validation Rules", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Validation Type", "/Field/Validation/@type", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Allow Override", "/Field/Validation/@allowOverride", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Not Empty", "/Field/Validation/@notEmpty", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Unique", "/Field/Validation/@unique", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Existing", "/Field/Validation/@existing", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Maximum Length", "/Field/Validation/MaximumSize", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Validation Message", "/Field/Validation/Message", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Calculation Table Name", "/Field/Validation/Calculated/Calculation/TableOccurrenceReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Validation Calculation", "/Field/Validation/Calculated/Calculation/Text", FMC_ChangeDisplayType.Calculation),
                
            }));

            // Storage options: global and auto-index flags, the repetition count as a number, the
            // index setting as text, and the indexing language by name and id.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Storage", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Global", "/Field/Storage/@global", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Max Repetitions", "/Field/Storage/@maxRepetitions", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Auto-Index", "/Field/Storage/@autoIndex", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Index", "/Field/Storage/@index", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Index Language Name", "/Field/Storage/LanguageReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Index Language ID", "/Field/Storage/LanguageReference/@id", FMC_ChangeDisplayType.Number),

                
            }));

            // The labels "Repetition" and "Base Table" each appear twice, once under SummaryField
            // and once under AdditionalField. Only the XPath tells those rows apart.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Summary", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Operation", "/Field/SummaryInfo/@operation", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Restart Each Group", "/Field/SummaryInfo/@restartEachGroup", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Summarize Repetitions", "/Field/SummaryInfo/@summarizeRepetition", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Operation", "/Field/SummaryInfo/@operation", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Summary Field Name", "/Field/SummaryInfo/SummaryField/FieldReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Repetition", "/Field/SummaryInfo/SummaryField/FieldReference/@repetition", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Base Table", "/Field/SummaryInfo/SummaryField/FieldReference/BaseTableReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Additional Field Name", "/Field/SummaryInfo/AdditionalField/FieldReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Repetition", "/Field/SummaryInfo/AdditionalField/FieldReference/@repetition", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Base Table", "/Field/SummaryInfo/AdditionalField/FieldReference/BaseTableReference/@name", FMC_ChangeDisplayType.Text),
                
            }));

            // Furigana settings: the input mode and the reference to the field that receives the
            // reading, including its repetition and base table.
            element.Changes.AddRange(this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Furigana", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Type", "/Field/Furigana/@inputMode", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Field Name", "/Field/Furigana/FieldReference/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Repetition", "/Field/Furigana/FieldReference/@repetition", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Base Table", "/Field/Furigana/FieldReference/BaseTableReference/@name", FMC_ChangeDisplayType.Text),
                
            }));

            

        }

        public void ChangeElementsForFileElement_ExternalDataSource(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML) {

            List<FMC_ChangeElement> changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("FileMaker Internal ID", "/ExternalDataSource/@id", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Name", "/ExternalDataSource/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                new FMC_ChangePropertyQuery("Type", "/ExternalDataSource/@type", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Paths", "ExternalDataSource/File/UniversalPathList", FMC_ChangeDisplayType.Calculation),
                

            });
            element.Changes.AddRange(changes);

            // The heading row is added from a fixed title alone, so it is added for every external
            // data source, whether or not it has ODBC settings.
            element.Changes.Add(this.SubcategoryWithTitle("ESS - External SQL Source"));
            // XPath attribute names are case-sensitive, so "@UserName" and "@Password" only match
            // attributes written with exactly that capitalisation.
            changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Data Source", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Name", "/*/ODBC/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Auth Type", "/*/ODBC/Authentication/@type", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Auth Username", "/*/ODBC/Authentication/@UserName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Auth Password", "/*/ODBC/Authentication/@Password", FMC_ChangeDisplayType.Text),
                
                

            });
            element.Changes.AddRange(changes);
            
            // Filter settings for the ODBC source: the catalog, schema and table names, plus
            // Boolean flags for type-based filtering and for which object kinds are shown.
            changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Filter", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Catalog Name", "/*/ODBC/Filter/@catalogName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Schema Name", "/*/ODBC/Filter/@schemaName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Table Name", "/*/ODBC/Filter/@tableName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Type-Based Filter", "/*/ODBC/Filter/@typeBasedFilter", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("View Tables", "/*/ODBC/Filter/@tables", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("View Views", "/*/ODBC/Filter/@views", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("View System Tables", "/*/ODBC/Filter/@systemTable", FMC_ChangeDisplayType.Boolean),
                

            });
            element.Changes.AddRange(changes);
            
        }

        /// <summary>
        /// Builds one group from "/BaseDirectory" paths for the id, name and relativeTo, plus the
        /// shared UUID queries. relativeTo is shown with the Boolean display type.
        /// </summary>
        public void ChangeElementsForFileElement_BaseDirectory(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML) {

            List<FMC_ChangeElement> changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("FileMaker Internal ID", "/BaseDirectory/@id", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Name", "/BaseDirectory/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                new FMC_ChangePropertyQuery("Relative To", "/BaseDirectory/@relativeTo", FMC_ChangeDisplayType.Boolean)
                

            });
            element.Changes.AddRange(changes);
        }

        /// <summary>
        /// Builds two groups. The first holds the id, UUID metadata, type, self flag and the
        /// Display and Authentication element text, with no name query. The second, titled
        /// "Source", holds the creation timestamp and creation account.
        /// </summary>
        public void ChangeElementsForFileElement_Authorization(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML) {

            

            List<FMC_ChangeElement> changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("FileMaker Internal ID", "/Authorization/@id", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                new FMC_ChangePropertyQuery("Type", "/Authorization/@type", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Self", "/Authorization/@self", FMC_ChangeDisplayType.Boolean),
                new FMC_ChangePropertyQuery("Display", "/Authorization/Display", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Authentication", "/Authorization/Authentication", FMC_ChangeDisplayType.Text)
            });
            element.Changes.AddRange(changes);

            changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Source", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Creation Timestamp", "/Authorization/Source/@CreationTimestamp", FMC_ChangeDisplayType.Timestamp),
                new FMC_ChangePropertyQuery("Creation Account Name", "/Authorization/Source/@CreationAccountName", FMC_ChangeDisplayType.Text)
            });
            element.Changes.AddRange(changes);
        }

        /// <summary>
        /// Reads a table occurrence note from a "/LayoutObject" root and splits it into three
        /// groups: general properties, the four Bounds coordinates as numbers, and text. Any XML
        /// without a LayoutObject root yields nothing for those paths.
        /// </summary>
        public void ChangeElementsForFileElement_TableOccurrenceNote(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML) {

            List<FMC_ChangeElement> changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Changes to this {element.Category_Display}", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("FileMaker Internal ID", "/LayoutObject/@id", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Name", "/LayoutObject/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Type", "/LayoutObject/@type", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Kind", "/LayoutObject/@kind", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Options", "/LayoutObject/Options", FMC_ChangeDisplayType.Text)

            });
            element.Changes.AddRange(changes);

            changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Bounds", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Top", "/LayoutObject/Bounds/@top", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Left", "/LayoutObject/Bounds/@left", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Bottom", "/LayoutObject/Bounds/@bottom", FMC_ChangeDisplayType.Number),
                new FMC_ChangePropertyQuery("Right", "/LayoutObject/Bounds/@right", FMC_ChangeDisplayType.Number)
                
            });
            element.Changes.AddRange(changes);

            // The "Text" group also carries the local CSS name and the CSS body, so those rows
            // appear under the Text heading.
            changes = this.ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, $"Text", new List<FMC_ChangePropertyQuery>{
                new FMC_ChangePropertyQuery("Content", "/LayoutObject/Text/StyledText/Data", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("Options", "/LayoutObject/Text/Options", FMC_ChangeDisplayType.Text),
                
                new FMC_ChangePropertyQuery("CSS Name", "/LayoutObject/LocalCSS/@name", FMC_ChangeDisplayType.Text),
                new FMC_ChangePropertyQuery("CSS Code", "/LayoutObject/LocalCSS", FMC_ChangeDisplayType.CSS),
                
            });
            element.Changes.AddRange(changes);
        }

        #endregion

    }
}
