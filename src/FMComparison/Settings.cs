/*
 * Holds the app's font size and comparison preferences as static properties backed by the
 * application's Properties.Settings store. SetupByPreferences loads the values at startup and puts
 * a default in for an empty preset name. It also runs each details JSON through a repair step;
 * when the repair changes the text, the repaired form is written back through the matching
 * PreferenceUpdate method. Those update methods are also the path for later changes: each sets the
 * property, stores it, saves the whole store and then logs. UI strings for the page live in a
 * separate setting as one JSON object keyed by name.
 */
using System;
using System.Collections.Generic;
using FMComparison_Core;

namespace FMComparison {
    class Settings {

        // Window properties

        const string fontSizeKey = "fontSizeKey";


        // Preferences

        const string settingCategoryPresetKey = "settingCategoryPresetKey";
        const string settingLinkingPresetKey = "settingLinkingPresetKey";
        const string settingChangesPresetKey = "settingChangesPresetKey";
        const string settingCategoryDetailsKey = "settingCategoryDetailsKey";
        const string settingLinkingDetailsKey = "settingLinkingDetailsKey";
        const string settingChangesDetailsKey = "settingChangesDetailsKey";

        static int kINITIAL_FONT_SIZE = 16;

        public static int FontSize { get; private set; }

        /// <summary>
        /// The preset and details properties have private setters, so they change only through
        /// SetupByPreferences and the PreferenceUpdate methods, which keep them in step with the
        /// stored value.
        /// </summary>
        public static string CategoryPreset { get; private set; }
        public static string LinkingPreset { get; private set; }
        public static string ChangesPreset { get; private set; }

        public static string CategoryDetails { get; private set; }
        public static string LinkingDetails { get; private set; }
        public static string ChangesDetails { get; private set; }


        /// <summary>
        /// Run this before anything reads these properties. The details repair can save the store
        /// as a side effect, so this call also rewrites stored details that were empty, incomplete,
        /// carried extra keys or were spaced differently.
        /// </summary>
        public static void SetupByPreferences() {
            FontSize = FMComparison_Windows.Properties.Settings.Default.fontSizeKey;

            CategoryPreset = FMComparison_Windows.Properties.Settings.Default.settingCategoryPresetKey;
            // Only null and the empty string get the default; a value made of spaces is kept as
            // is.
            CategoryPreset = (CategoryPreset == null || CategoryPreset == "") ? "Application Default" : CategoryPreset;

            LinkingPreset = FMComparison_Windows.Properties.Settings.Default.settingLinkingPresetKey;
            // The linking preset falls back to Sequential rather than Application Default.
            LinkingPreset = (LinkingPreset == null || LinkingPreset == "") ? "Sequential" : LinkingPreset;

            ChangesPreset = FMComparison_Windows.Properties.Settings.Default.settingChangesPresetKey;
            ChangesPreset = (ChangesPreset == null || ChangesPreset == "") ? "Application Default" : ChangesPreset;

            CategoryDetails = FMComparison_Windows.Properties.Settings.Default.settingCategoryDetailsKey;
            // The property first holds the raw stored text and is then replaced by its repaired
            // form. For an empty stored value that form is the marker UNDEFINED, which the repair
            // also saves back.
            CategoryDetails = PreferenceRepair_CategoriesList(CategoryDetails);

            LinkingDetails = FMComparison_Windows.Properties.Settings.Default.settingLinkingDetailsKey;
            LinkingDetails = PreferenceRepair_LinkingDetails(LinkingDetails);

            ChangesDetails = FMComparison_Windows.Properties.Settings.Default.settingChangesDetailsKey;
            ChangesDetails = PreferenceRepair_RelevantChanges(ChangesDetails);
        }



        /// <summary>
        /// Save writes every setting in the store, not just the one just changed.
        /// </summary>
        static void SavePrefChanges() { FMComparison_Windows.Properties.Settings.Default.Save(); }


        // UI strings the page stores by key

        public static void Preferences_StoreUIString( string key, string val ) {
            FMC_Log.WriteLine("Settings.Preferences_StoreUIString(" + key + ")");
            // The setting has to hold the text of a JSON object already, or JObject.Parse throws;
            // nothing here supplies a default. A key already present is overwritten, and a new key
            // is added.
            var uiStrings = Newtonsoft.Json.Linq.JObject.Parse( FMComparison_Windows.Properties.Settings.Default.uiStringsKey );
            uiStrings[key] = val;
            // Formatting.None keeps the stored object on one line, e.g. {"greeting":"Hello"}.
            FMComparison_Windows.Properties.Settings.Default.uiStringsKey = uiStrings.ToString( Newtonsoft.Json.Formatting.None );
            SavePrefChanges();
        }

        public static string Preferences_RetrieveUIString( string key ) {
            var uiStrings = Newtonsoft.Json.Linq.JObject.Parse( FMComparison_Windows.Properties.Settings.Default.uiStringsKey );
            // A missing key gives null. A string value comes back as its raw text without JSON
            // quotes, while a nested object or array comes back as JSON text.
            return uiStrings[key]?.ToString();
        }




        // All the Update stuff

        public static void PreferenceUpdate_FontSize( int newSize ) {
            FMC_Log.WriteLine(string.Format("Settings.PreferenceUpdate_FontSize({0})", newSize));
            // The property is set before the store, so FontSize already holds the new value even
            // if saving throws.
            FontSize = newSize;
            FMComparison_Windows.Properties.Settings.Default.fontSizeKey = FontSize;
            SavePrefChanges();
        }

        public static void PreferenceUpdate_CategoryPreset( string val ) {
            FMC_Log.WriteLine("Settings.PreferenceUpdate_CategoryPreset(" + val + ")");
            // No check is made here: an empty val is stored as is and only turns back into the
            // default at the next SetupByPreferences.
            CategoryPreset = val;
            FMComparison_Windows.Properties.Settings.Default.settingCategoryPresetKey = CategoryPreset;
            SavePrefChanges();
            FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
            FMC_LogPreferences.WriteLine("-- Category Preset - " + CategoryPreset);
        }

        public static void PreferenceUpdate_LinkingPreset( string val ) {
            FMC_Log.WriteLine("Settings.PreferenceUpdate_LinkingPreset(" + val + ")");
            LinkingPreset = val; 
            FMComparison_Windows.Properties.Settings.Default.settingLinkingPresetKey = LinkingPreset;
            SavePrefChanges();
            FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
            FMC_LogPreferences.WriteLine("-- Linking Preset - " + LinkingPreset);
        }
        
        public static void PreferenceUpdate_ChangesPreset( string val ) {
            FMC_Log.WriteLine("Settings.PreferenceUpdate_ChangesPreset(" + val + ")");
            ChangesPreset = val;
            FMComparison_Windows.Properties.Settings.Default.settingChangesPresetKey = ChangesPreset;
            SavePrefChanges();
            FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
            FMC_LogPreferences.WriteLine("-- Changes Preset - " + ChangesPreset);
        }




        public static void PreferenceUpdate_CategoryDetails( string val ) {
            FMC_Log.WriteLine("Settings.PreferenceUpdate_CategoryDetails(" + val + ")");
            // Details JSON is stored as given. The repair runs only at the next
            // SetupByPreferences, so a value that lacks a required key stays that way until then.
            CategoryDetails = val;
            FMComparison_Windows.Properties.Settings.Default.settingCategoryDetailsKey = CategoryDetails;
            SavePrefChanges();
            FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
            FMC_LogPreferences.WriteLine("-- Category Details - " + CategoryDetails);
        }

        public static void PreferenceUpdate_LinkingDetails( string val ) {
            FMC_Log.WriteLine("Settings.PreferenceUpdate_LinkingDetails(" + val + ")");
            LinkingDetails = val;

            FMComparison_Windows.Properties.Settings.Default.settingLinkingDetailsKey = LinkingDetails;
            SavePrefChanges();
            FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
            FMC_LogPreferences.WriteLine("-- Linking Details - " + LinkingDetails);
        }

        public static void PreferenceUpdate_ChangesDetails( string val ) {  
            FMC_Log.WriteLine("Settings.PreferenceUpdate_ChangesDetails(" + val + ")");
            ChangesDetails = val;
            FMComparison_Windows.Properties.Settings.Default.settingChangesDetailsKey = ChangesDetails;
            SavePrefChanges();
            FMC_LogPreferences.WriteLine("*** PREFERENCE UPDATED ***");
            FMC_LogPreferences.WriteLine("-- Changes Details - " + ChangesDetails);
        }




        // Preference Repair

        static string  PreferenceRepair_LinkingDetails( string json ) {
            FMC_Log.WriteLine("PreferenceRepair_LinkingDetails - "+json);
            // Linking details get false for any key the repair adds; the other two lists add true.
            var required = new HashSet<string>() { "exact", "name_id_uuid", "name_id", "name_uuid", "name", "id_uuid", "id", "uuid" };
            var repaired = RepairJSON(json, required, false);
            // This is a plain string comparison, so a complete value is still written back when
            // only its spacing differs: {"exact": true, ...} is saved again as {"exact":true,...}.
            if( repaired != json ) {
                PreferenceUpdate_LinkingDetails(repaired);
            }
            return repaired;
        }


        static string  PreferenceRepair_RelevantChanges( string json ) {
            FMC_Log.WriteLine("PreferenceRepair_RelevantChanges - "+json);
            var required = new HashSet<string>() { "uuid", "id", "meta_mod_count", "meta_mod_timestamp", "meta_mod_user", "meta_mod_account", "script_comment", "script_whitespace", "script_break", "annotation_addon", "annotation_rebuild", "rel_drag_direction" };
            var repaired = RepairJSON(json, required, true);
            if( repaired != json ) {
                PreferenceUpdate_ChangesDetails(repaired);
            }
            return repaired;
        }

        static string  PreferenceRepair_CategoriesList( string json ) {
            FMC_Log.WriteLine("PreferenceRepair_Categories - "+json);
            var required = new HashSet<string>() { "catOverviewHead", "catTablesFieldsHead", "catRelationshipGraphHead", "catScriptsHead", "catLayoutsHead", "catCustomFunctionsHead", "catValueListsHead", "catAccountsHead", "catCustomMenusHead", "catOtherHead" };
            var repaired = RepairJSON(json, required, true);
            if( repaired != json ) {
                PreferenceUpdate_CategoryDetails(repaired);
            }
            return repaired;
        }        

        /// <summary>
        /// Returns compact JSON holding exactly the required keys. Existing required keys keep
        /// their value and position, missing ones are appended with valueForAddedProperties, and
        /// all other keys are dropped. Null or empty input becomes the marker UNDEFINED, and
        /// UNDEFINED itself passes through without parsing.
        /// </summary>
        static string  RepairJSON( string json, HashSet<string> requiredProperties, bool valueForAddedProperties ) {
            if (json == null || json == "") {
                FMC_Log.WriteLine("-- NULL CONVERTED");
                return "UNDEFINED";
            }
            if (json == "UNDEFINED") {
                FMC_Log.WriteLine("-- UNCONVERTED PASSTHROUGH");
                return json;
            }

            FMC_Log.WriteLine("-- INPUTSTRING = "+json);

            // Text that is not a JSON object makes Parse throw, and nothing on the path up through
            // SetupByPreferences catches it.
            var inputObj=Newtonsoft.Json.Linq.JObject.Parse( json );

            // For example, with the linking list, {"exact":true,"foo":1} keeps exact as true,
            // gains the seven other required keys set to false, and then loses foo in the
            // filtering pass below.
            foreach( string prop in requiredProperties ) {
                if( inputObj[prop]==null ) {
                    inputObj.Add(prop, valueForAddedProperties);
                }
            }

            // Remove items not in the requiredProperties set.
            var repairObj = new Newtonsoft.Json.Linq.JObject();
            foreach( Newtonsoft.Json.Linq.JProperty innerValue in inputObj.Properties() ) {
                string propName = innerValue.Name;
                if( requiredProperties.Contains(propName) ) {
                    repairObj.Add(innerValue);
                }
            }            

            // stringify it
            string outputString = repairObj.ToString();
            // ToString produces indented JSON. Stripping CR, LF and every space makes it compact,
            // and spaces inside string values are removed as well.
            outputString = outputString.Replace("\r", "").Replace("\n", "").Replace(" ", "");

            FMC_Log.WriteLine("-- OUTPUTSTRING = "+outputString );
            return outputString;
        }
    }

}
