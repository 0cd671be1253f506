/*
 * Keeps the parsed elements of two file versions, OLD and NEW, in memory, with one list per side
 * plus lookup dictionaries derived from those lists: one keyed by P_ID across both sides, and one
 * keyed by FMP_UUID for each side. Elements enter through InjectFileElements, which only appends
 * to the lists, so the dictionaries reflect new data only after CommitStorage or a delete rebuilds
 * them. ID and UUID lookups must therefore follow a commit. The query methods filter the lists by
 * category, change type, match resolution or parent layout. ResetConnections clears match results
 * so a comparison can run again, and ExportAllDataToCSV writes each side to its own CSV file.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    public class FMC_DatabaseStorage
    {

        /// <summary>
        /// The two lists are the source of truth; every dictionary is rebuilt from them and holds
        /// references to the same element objects.
        /// </summary>
        private List<FMC_FileElement> fileElementsListOld = null;
        private List<FMC_FileElement> fileElementsListNew = null;

        //Ability to lookup elements directly regardless of whether they're readonly or concurrent
        private Dictionary<string,FMC_FileElement> fileElementsDictByPID = null;
        /// <summary>
        /// Unlike the P_ID dictionary, UUIDs are indexed per side because the same UUID is expected
        /// in both versions and a shared key would let one side overwrite the other.
        /// </summary>
        private Dictionary<string,FMC_FileElement> fileElementsDictByUUID_Old = null;
        private Dictionary<string,FMC_FileElement> fileElementsDictByUUID_New = null;



        /// <summary>
        /// After construction every collection is empty but non-null, so queries return empty
        /// results rather than throwing.
        /// </summary>
        public FMC_DatabaseStorage()
        {
            SetupStorage();
        }

         

        /// <summary>
        /// Replaces every collection with a new empty instance, discarding all previously injected
        /// elements and indexes, and logs the elapsed time.
        /// </summary>
        public void SetupStorage()
        {
            FMC_Log.WriteLine("FMC_DatabaseStorage.SetupStorage()");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            SetupStorage_Bags();
            SetupStorage_Lists();
            SetupStorage_Dictionaries();

            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            FMC_Log.WriteLine($"FMC_DatabaseStorage.SetupStorage() -> consumed {ts}");
        }



        private void SetupStorage_Bags()
        {
        }

        private void SetupStorage_Lists()
        {
            fileElementsListOld = new List<FMC_FileElement>();
            fileElementsListNew = new List<FMC_FileElement>();
        }

        private void SetupStorage_Dictionaries()
        {
            fileElementsDictByPID = new Dictionary<string,FMC_FileElement>();
            fileElementsDictByUUID_Old = new Dictionary<string,FMC_FileElement>();
            fileElementsDictByUUID_New = new Dictionary<string,FMC_FileElement>();
        }

        /// <summary>
        /// Call after all InjectFileElements calls and before GetRecordByID or
        /// GetRecordByOldNewUUID. The rebuild assigns by key without clearing first, which is
        /// sufficient because lists only shrink through DeleteFileElementsForOldNew, and that
        /// method clears the dictionaries itself.
        /// </summary>
        public async Task<bool> CommitStorage()
        {
            FMC_Log.WriteLine($"FMC_DatabaseStorage.CommitStorage()");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            //Build the dictionaries. Re-do the dictionaries.
            ResetDictionaryFromBags();

            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            FMC_Log.WriteLine($"FMC_DatabaseStorage.CommitStorage() -> consumed {ts}");
            // Always returns true; failures surface only as exceptions.
            return true;
        }

        /**
         * Populates the Dictionaries with the contents of the Lists.
         * 2022.05.16
         * 
         * */
        private void ResetDictionaryFromBags()
        {
            //Old
            foreach (FMC_FileElement elem in fileElementsListOld)
            {
                // Assigning through the indexer instead of Add means a duplicate P_ID overwrites
                // rather than throws. Because the NEW loop runs after this one, an OLD and a NEW
                // element sharing P_ID "x" leave only the NEW element reachable by "x".
                fileElementsDictByPID[elem.P_ID] = elem;

                // Null UUIDs are skipped because a Dictionary key cannot be null; such elements
                // remain reachable by P_ID only.
                if(elem.FMP_UUID != null)
                {
                    // Elements of these two categories never enter the UUID index, so
                    // GetRecordByOldNewUUID returns null for them.
                    if(elem.Category != "ScriptReference" && elem.Category != "CustomFunctionCalc")
                    {
                        /**
                         * 20220817 - Updated to save the last value
                         * With ScriptReferences the UUID is not reliable, therefore we do not index them by UUID
                         * */
                        fileElementsDictByUUID_Old[elem.FMP_UUID] = elem;
                    }
                }

            }

            //New
            foreach (FMC_FileElement elem in fileElementsListNew)
            {
                // Same rules as the OLD loop; within one side the last element with a given UUID
                // wins.
                fileElementsDictByPID[elem.P_ID] = elem;

                if(elem.FMP_UUID != null)
                {
                    if(elem.Category != "ScriptReference" && elem.Category != "CustomFunctionCalc")
                    {
                        /**
                         * 20220817 - Updated to save the last value
                         * With ScriptReferences the UUID is not reliable, therefore we do not index them by UUID
                         * */
                        fileElementsDictByUUID_New[elem.FMP_UUID] = elem;
                    }
                }
            }
        }


        /// <summary>
        /// Puts every element of both sides back into the unmatched state so matching can run
        /// again. The dictionaries need no rebuild because they point at the same objects.
        /// </summary>
        public async Task<bool> ResetConnections()
        {
            FMC_Log.WriteLine($"FMC_DatabaseStorage.ResetConnections()");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            /*
             * 20220823
             * Changed the method to operate against Lists instead of Bags
             * */
            fileElementsListOld?.ForEach(elem => {
                // After this, GetUndeterminedResolutionRecordsByOldNew returns every element of
                // that side again.
                elem.Resolution = MatchType.UNDETERMINED;
                elem.ConnectedElement = null;
            });

            fileElementsListNew?.ForEach(elem => {
                elem.Resolution = MatchType.UNDETERMINED;
                elem.ConnectedElement = null;
            });
                    
            
            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            FMC_Log.WriteLine($"FMC_DatabaseStorage.ResetConnections() -> consumed {ts}");
            return true;
        }

        /// <summary>
        /// Routes each element to the OLD or NEW list without checking for duplicates, so injecting
        /// the same list twice stores every element twice. OldNew must be exactly "OLD" or "NEW"
        /// (case-sensitive).
        /// </summary>
        public async Task<bool> InjectFileElements(List<FMC_FileElement> elements)
        {

            FMC_Log.WriteLine($"InjectFileElements - START");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();


            /*
             * Was using AddRangeAsync() however I think this was wrecking the readonly-ness 
             * of the databank and corrupting the entire thing.
             * */
            elements.ForEach(elem => {
                switch (elem.OldNew)
                {
                    case "OLD":
                        fileElementsListOld.Add(elem);
                        break;
                    case "NEW":
                        fileElementsListNew.Add(elem);
                        break;
                    default:
                        // Elements processed before the bad one stay in the lists, so a throw
                        // leaves the injection partly applied.
                        throw new Exception("Received a file element with an unanticipated OldNew value -> '" + elem.OldNew + "'");
                }
            });

            FMC_Log.WriteLine($"InjectFileElements - Injection Complete");

            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            // The logged count is the size of the input, not of the storage.
            FMC_Log.WriteLine($"FMC_DatabaseStorage.InjectFileElements({elements.Count}) -> consumed {ts}");
            return true;
        }

        /// <summary>
        /// Clears one side completely, including its UUID index. The shared P_ID dictionary is also
        /// cleared and rebuilt from the other side's list.
        /// </summary>
        public async Task<bool> DeleteFileElementsForOldNew(string oldNew)
        {
            FMC_Log.WriteLine($"DeleteFileElementsForOldNew - START");
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            switch (oldNew)
            {
                case "OLD":
                    // A new list is assigned instead of calling Clear, so a list previously
                    // returned by GetAllRecordsByOldNew keeps its old contents and is no longer
                    // the stored one.
                    fileElementsListOld = new List<FMC_FileElement>();
                    fileElementsDictByUUID_Old = new Dictionary<string, FMC_FileElement>();
                    fileElementsDictByPID = new Dictionary<string, FMC_FileElement>();

                    // The shared PID dictionary is refilled from the remaining list, so elements
                    // of the deleted side are no longer findable by GetRecordByID.
                    ResetDictionaryFromBags();
                    break;
                case "NEW":
                    fileElementsListNew = new List<FMC_FileElement>();
                    fileElementsDictByUUID_New = new Dictionary<string, FMC_FileElement>();
                    fileElementsDictByPID = new Dictionary<string, FMC_FileElement>();

                    ResetDictionaryFromBags();
                    break;
                default:
                    // An unknown value throws before any collection is touched.
                    throw new Exception("Received a deletion request with an unanticipated OldNew value -> '" + oldNew + "'");
            }

            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            FMC_Log.WriteLine($"FMC_DatabaseStorage.DeleteFileElementsForOldNew() -> consumed {ts}");
            return true;
        }


        /// <summary>
        /// Returns a new list with OLD matches first, then NEW matches; returns an empty list if
        /// nothing matches.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetAllRecordsByCategory(string category)
        {
            List<FMC_FileElement> recordSet = new List<FMC_FileElement>();

            List<FMC_FileElement> tempRecordsOld = fileElementsListOld.FindAll(obj => { return obj.Category == category; });
            List<FMC_FileElement> tempRecordsNew = fileElementsListNew.FindAll(obj => { return obj.Category == category; });

            recordSet.AddRange(tempRecordsOld);
            recordSet.AddRange(tempRecordsNew);
            return recordSet;
        }

        /// <summary>
        /// Membership is tested with List.Contains for each element, so the cost grows with both
        /// storage size and the number of categories. An empty category list yields an empty
        /// result.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetAllRecordsByCategoryList(List<string> categories)
        {
            List<FMC_FileElement> recordSet = new List<FMC_FileElement>();

            List<FMC_FileElement> tempRecordsOld = fileElementsListOld.FindAll(obj => { return categories.Contains(obj.Category); });
            List<FMC_FileElement> tempRecordsNew = fileElementsListNew.FindAll(obj => { return categories.Contains(obj.Category); });

            recordSet.AddRange(tempRecordsOld);
            recordSet.AddRange(tempRecordsNew);
            return recordSet;
        }

        /// <summary>
        /// Any oldNew value other than "OLD" or "NEW" returns null instead of throwing, so callers
        /// must check for null.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetAllRecordsByCategoryAndOldNew(string category, string oldNew)
        {
            if (oldNew == "OLD")
            {
                return fileElementsListOld.FindAll(obj => obj.Category == category);
            }
            else if (oldNew == "NEW")
            {
                return fileElementsListNew.FindAll(obj => obj.Category == category);
            }
            else
            {
                return null;
            }
        }

        public async Task<List<FMC_FileElement>> GetAllRecordsByCategoryListAndOldNew(List<string> categories, string oldNew)
        {
            if (oldNew == "OLD")
            {
                return fileElementsListOld.FindAll(obj => categories.Contains(obj.Category));
            }
            else if (oldNew == "NEW")
            {
                return fileElementsListNew.FindAll(obj => categories.Contains(obj.Category));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null layoutID returns null before oldNew is examined. Otherwise it keeps elements
        /// whose FMP_ID_Parent equals layoutID and whose category is in the list.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetAllRecordsByCategoryListAndOldNewAndLayoutID(List<string> categories, string oldNew, string layoutID)
        {
            if (layoutID == null) { return null; }

            if (oldNew == "OLD")
            {
                return fileElementsListOld.FindAll(obj => obj.FMP_ID_Parent == layoutID && categories.Contains(obj.Category));
            }
            else if (oldNew == "NEW")
            {
                return fileElementsListNew.FindAll(obj => obj.FMP_ID_Parent == layoutID && categories.Contains(obj.Category));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Combines both sides, OLD first.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetAllRecordsByChangeType(ChangeType changeType)
        {
            List<FMC_FileElement> recordSet = new List<FMC_FileElement>();

            List<FMC_FileElement> tempRecordsOld = fileElementsListOld.FindAll(obj => { return obj.ChangeType == changeType; });
            List<FMC_FileElement> tempRecordsNew = fileElementsListNew.FindAll(obj => { return obj.ChangeType == changeType; });

            recordSet.AddRange(tempRecordsOld);
            recordSet.AddRange(tempRecordsNew);
            return recordSet;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes by the caller alter storage.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetAllRecordsByOldNew(string oldNew)
        {
            switch (oldNew)
            {
                case "OLD":
                    return fileElementsListOld;
                case "NEW":
                    return fileElementsListNew;
                default:
                    throw new Exception("Received an all records request with an unanticipated OldNew value -> '" + oldNew + "'");
            }
        }

        /// <summary>
        /// Resolution is set outside this class; ResetConnections sets it back to UNDETERMINED for
        /// every element.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetUndeterminedResolutionRecordsByOldNew(string oldNew)
        {
            switch (oldNew)
            {
                case "OLD":
                    return fileElementsListOld.FindAll(obj => obj.Resolution == MatchType.UNDETERMINED);
                case "NEW":
                    return fileElementsListNew.FindAll(obj => obj.Resolution == MatchType.UNDETERMINED);
                default:
                    throw new Exception("Received an all records request with an unanticipated OldNew value -> '" + oldNew + "'");
            }
        }

        /// <summary>
        /// "Changed" means ChangeType is Edit, Add or Delete; any other ChangeType is left out. For
        /// example, one OLD Edit and one NEW Add in the category give two records.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetChangedRecordsByCategory(string category)
        {
            List<FMC_FileElement> recordSet = new List<FMC_FileElement>();

            List<FMC_FileElement> tempRecordsOld = fileElementsListOld.FindAll(obj =>
            {
                return (obj.Category == category) && (obj.ChangeType == ChangeType.Edit || obj.ChangeType == ChangeType.Add || obj.ChangeType == ChangeType.Delete);
            });

            List<FMC_FileElement> tempRecordsNew = fileElementsListNew.FindAll(obj =>
            {
                return (obj.Category == category) && (obj.ChangeType == ChangeType.Edit || obj.ChangeType == ChangeType.Add || obj.ChangeType == ChangeType.Delete);
            });

            recordSet.AddRange(tempRecordsOld);
            recordSet.AddRange(tempRecordsNew);
            return recordSet;
        }

        public async Task<List<FMC_FileElement>> GetChangedRecordsByCategoryList(List<string> categories)
        {
            List<FMC_FileElement> recordSet = new List<FMC_FileElement>();

            List<FMC_FileElement> tempRecordsOld = fileElementsListOld.FindAll(obj => {
                return (categories.Contains(obj.Category)) && (obj.ChangeType == ChangeType.Edit || obj.ChangeType == ChangeType.Add || obj.ChangeType == ChangeType.Delete);
            });

            List<FMC_FileElement> tempRecordsNew = fileElementsListNew.FindAll(obj => {
                return (categories.Contains(obj.Category)) && (obj.ChangeType == ChangeType.Edit || obj.ChangeType == ChangeType.Add || obj.ChangeType == ChangeType.Delete);
            });
            

            recordSet.AddRange(tempRecordsOld);
            recordSet.AddRange(tempRecordsNew);
            return recordSet;
        }

        /// <summary>
        /// Sums the matches from both sides; the intermediate lists are built only to be counted.
        /// </summary>
        public async Task<int> GetCountOfRecordsByChangeTypeAndCategory(ChangeType changeType, string category)
        {
            List<FMC_FileElement> tempRecordsOld = fileElementsListOld.FindAll(obj => { return (obj.Category == category) && obj.ChangeType == changeType; });
            List<FMC_FileElement> tempRecordsNew = fileElementsListNew.FindAll(obj => { return (obj.Category == category) && obj.ChangeType == changeType; });

            return tempRecordsOld.Count + tempRecordsNew.Count;
        }



        //
        //
        //---------------------------------------
        //
        //

        /**
         * Previous method used to query a List<FMC_FileElement> but should be much faster if we search the 
         * dictionary with the unique ID as the Key.
         * */
        public async Task<FMC_FileElement> GetRecordByID(string id)
        {
            // Returns null when the ID is absent, including for any element injected after the
            // last CommitStorage.
            if(fileElementsDictByPID.ContainsKey(id))
            {
                return fileElementsDictByPID[id];
            }

            return null;

        }

        /// <summary>
        /// For an OLD element, returns it with its connected element, fetched again by P_ID. For a
        /// NEW element, returns null as the first item and the element as the second.
        /// </summary>
        public async Task<(FMC_FileElement origLayoutRec, FMC_FileElement malLayoutRec)> GetMatchedRecordPairBasedUponID(string id)
        {
            /*
             * Get the provided record - could be OLD or NEW
             * */
            FMC_FileElement activeElem = await GetRecordByID(id);

            FMC_FileElement origLayoutRec = null;
            FMC_FileElement malLayoutRec = null;

            if(activeElem.OldNew == "OLD")
            {
                origLayoutRec = activeElem;
                // Null when the element has no connection or when the connected element's P_ID is
                // not in the dictionary.
                malLayoutRec = origLayoutRec.ConnectedElement == null ? null : await GetRecordByID(origLayoutRec.ConnectedElement.P_ID);


            } else
            {
                // The NEW branch never looks up an OLD partner, so the first item is null even for
                // a matched NEW element.
                origLayoutRec = null;
                malLayoutRec = activeElem;
            }

            return (origLayoutRec, malLayoutRec);



        }



        /**
         * 
         * FM database internal identifiers change between file versions, however UUIDs persist across edits.
         * There for we cannot build a dictionary of the old values to look up against UUIDs in the 'New' version,
         * 
         * Therefore this new method will build a dictionary of 'Old' and 'New' databases, and lookup the proper
         * changed version based upon the Old/New parameter and UUID.
         * 
         * The returned 'FMC_FileElement' object is the newly updated record.
         */
        public async Task<FMC_FileElement> GetRecordByOldNewUUID(string oldNew, string uuid)
        {
            // oldNew selects the dictionary; any other value falls through to null.
            if (oldNew == "OLD" && fileElementsDictByUUID_Old.ContainsKey(uuid))
            {
                return fileElementsDictByUUID_Old[uuid];
            }

            if (oldNew == "NEW" && fileElementsDictByUUID_New.ContainsKey(uuid))
            {
                return fileElementsDictByUUID_New[uuid];
            }

            return null;

        }



        //
        //
        //---------------------------------------
        //
        //


        private async Task<int> GetCountOfRecords()
        {
            // Total across both sides.
            return fileElementsListOld.Count + fileElementsListNew.Count;
        }

        private async Task<List<FMC_FileElement>> GetAllRecords()
        {
            // A copy, unlike GetAllRecords(string) and GetAllRecordsByOldNew, so callers may
            // modify the result without touching storage.
            var recordSet = new List<FMC_FileElement>(fileElementsListOld);
            recordSet.AddRange(fileElementsListNew);
            return recordSet;
        }

        /// <summary>
        /// Returns the stored list itself, exactly as GetAllRecordsByOldNew does.
        /// </summary>
        private async Task<List<FMC_FileElement>> GetAllRecords(string oldNew)
        {
            switch (oldNew)
            {
                case "OLD":
                    return fileElementsListOld;
                case "NEW":
                    return fileElementsListNew;
                default:
                    throw new Exception("Received an all records request with an unanticipated OldNew value -> '" + oldNew + "'");
            }
        }
        //
        //
        //---------------------------------------
        //
        //

        
        public void ExportAllDataToCSV(string folderPath)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // The two sides write to different files at the same time. Parallel.Invoke returns
            // only after both finish, and an exception from either is raised wrapped in an
            // AggregateException.
            Parallel.Invoke(
                () => {
                    ExportRecordsToCSV<FMC_FileElement>(this.fileElementsListOld, folderPath, "FMC_ElementsOld.csv");
                },
                () => {
                    ExportRecordsToCSV<FMC_FileElement>(this.fileElementsListNew, folderPath, "FMC_ElementsNew.csv");
                },
                () => {
                }
            );
        }

        /// <summary>
        /// CsvHelper derives the header and columns from the public properties of T. Using the
        /// invariant culture makes number and date formatting independent of the machine's locale.
        /// </summary>
        public void ExportRecordsToCSV<T>(List<T> records, string folderPath, string fileName)
        {
            // StreamWriter creates the file or overwrites an existing one; the folder must already
            // exist.
            using (var writer = new StreamWriter(Path.Combine(folderPath, fileName)))
            {
                // With leaveOpen false, disposing the CsvWriter also disposes the StreamWriter;
                // the outer using then disposes it a second time, which StreamWriter allows.
                using (var csv = new CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, leaveOpen: false))
                {
                    csv.WriteRecords(records);
                }
            }
        }
    }
}
