/*
 * Loads the records marked as added and then those marked as deleted from databaseStorage, and
 * reformats each one's EntireXML through FMC_XMLManipulation.XMLReadWriteFormat. The result goes
 * into the record's EntireXML_RemappedOriginal. databaseStorage is a public field that the
 * constructor leaves unset, so it must be assigned before FormatRecordsAddDelete is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    public class FMC_RecordFormatterAddDelete
    {
        public FMC_DatabaseStorage databaseStorage;

        public FMC_RecordFormatterAddDelete()
        {

        }

        public async Task<bool> FormatRecordsAddDelete()
        {
            // The two batches run one after the other: every added record is formatted before the
            // deleted records are fetched.
            await FormatRecordsAdd();
            await FormatRecordsDelete();

            return true;
        }

        async Task<bool> FormatRecordsAdd()
        {
            List<FMC_FileElement> listOfRecords = await databaseStorage.GetAllRecordsByChangeType(ChangeType.Add);
            FMC_Log.WriteLine("-------------------------------------------");
            FMC_Log.WriteLine($"Formatting New Records -> {listOfRecords.Count}");

            // Each call writes only to its own record, so the parallel calls share no state.
            await listOfRecords.ParallelForEachAsync(async (FMC_FileElement rec) =>
            {
                string remappedXML = await FMC_XMLManipulation.XMLReadWriteFormat(rec.EntireXML);
                rec.EntireXML_RemappedOriginal = remappedXML;
            });

            return true;
        }

        async Task<bool> FormatRecordsDelete()
        {
            List<FMC_FileElement> listOfRecords = await databaseStorage.GetAllRecordsByChangeType(ChangeType.Delete);

            FMC_Log.WriteLine("-------------------------------------------");
            FMC_Log.WriteLine($"Formatting Deleted Records -> {listOfRecords.Count}");

            await listOfRecords.ParallelForEachAsync(async (FMC_FileElement rec) =>
            {
                string remappedXML = await FMC_XMLManipulation.XMLReadWriteFormat(rec.EntireXML);
                rec.EntireXML_RemappedOriginal = remappedXML;
            });

            return true;
        }
    }
}
