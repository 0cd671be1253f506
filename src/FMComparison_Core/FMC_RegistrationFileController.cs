/*
 * Keeps a per-machine list of license rows in a hidden file under the user's application data
 * folder, stored as one BinaryFormatter-serialized string, and filters those rows by version, key
 * and date. Each row is six strings (version, type, start date, end date, confirmation key,
 * license) joined with a field separator token, and rows are joined with a record separator token.
 * The file name and every key computed here are hashes whose inputs include the machine serial.
 * Reads go through readFileSimple into readFile, which turns any failure into empty data.
 * retrieveRowsForVersion then narrows the rows by version and key and passes them to
 * reduceToValidRegistrationRows for the date rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace FMComparison_Core
{
    class FMC_RegistrationFileController
    {

        /// <summary>
        /// This constant is mixed into both the file-name hash and every confirmation key, so
        /// changing it renames the file and changes all keys.
        /// </summary>
        string machineAppIdentifier = "FMPerception_WINDOWS";
        public string machineIdentifer = "";
        string registrationFileName = "";

        /// <summary>
        /// Snapshot filled by cacheLocalData and written back by restoreLocalDataFromCache; it
        /// starts empty.
        /// </summary>
        DataToWrite localArrayCache = new DataToWrite();

        public FMC_RegistrationFileController()
        {
            // The file name must be set here before any generateConfirmationKey call, because each
            // key also hashes registrationFileName.
            this.machineIdentifer = FMC_FingerPrint.GetSerialNumber();
            this.registrationFileName = FMC_Toolbox.MyHash(this.machineIdentifer + this.machineAppIdentifier);
            System.Diagnostics.Trace.WriteLine("registrationFileName = " + this.registrationFileName + " -- " + this.machineIdentifer + "••••••••••••••••••••••••••••••••••••••••••••••");
        }


        public DateTime currentDate()
        {
            DateTime _now = DateTime.Now;

            // Formats today as a day-only en-US string and parses it back, so the time of day is
            // left out of the string before the date comparisons in reduceToValidRegistrationRows.
            DateTime _currentDate = FMC_Extensions.dateStringToNSDate(this.dateStringWithOffset(_now, 0));
            return _currentDate;
        }

        public string dateStringWithOffset(DateTime theDate, int theOffset)
        {
            var _offsetDate = FMC_Extensions.addDays(theDate, theOffset);
            // The culture is switched to en-US so ToShortDateString gives the M/d/yyyy pattern
            // regardless of the user's regional settings. It is then restored so the caller's
            // thread culture is unchanged.
            var _currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var _dateString = _offsetDate.ToShortDateString();
            Thread.CurrentThread.CurrentCulture = _currentCulture;
            return _dateString;
        }

        public string dateStringZulu(DateTime theDate)
        {
            // ConvertTime treats a DateTime of Unspecified kind as local time before converting,
            // so near midnight the UTC day can differ from the local day.
            var _dateUTC = TimeZoneInfo.ConvertTime(theDate, TimeZoneInfo.Utc);
            var _currentCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var _dateString = _dateUTC.ToShortDateString();
            Thread.CurrentThread.CurrentCulture = _currentCulture;
            return _dateString;
        }


        public bool wipeLocalRegistrationFile()
        {
            var _currentPath = this.getFilePath();
            // Attributes are reset to Normal first, clearing read-only, which would otherwise make
            // File.Delete fail. The method returns true whether or not a file existed.
            visiblizePath(_currentPath);

            if (File.Exists(_currentPath))
            {
                File.Delete(_currentPath);
            }
            return true;
        }

        public void createFile()
        {
        }

        /// <summary>
        /// Any exception from readFileSimple is absorbed here, and the method falls through to
        /// return an empty DataToWrite. This covers a missing file, a stream that fails to
        /// deserialize, and a row with fewer than six fields.
        /// </summary>
        public DataToWrite readFile()
        {
            try
            {
                return readFileSimple();
            }
            catch (Exception)
            {
                try
                {
                    this.createFile();
                }
                catch
                {
                    throw;
                }
            }
            System.Diagnostics.Trace.WriteLine("  -- Returning blank data");
            return new DataToWrite();
        }


        public DataToWrite readFileSimple()
        {
            System.Diagnostics.Trace.WriteLine("Local registration file to be read.");
            var _currentPath = this.getFilePath();
            var _dataToWrite = new DataToWrite();

            // Attributes are cleared before reading, and the hidden flag is set again right after.
            visiblizePath(_currentPath);
            if (File.Exists(_currentPath))
            {
                var _dataString = ReadFromBinaryFile<string>(_currentPath);
                hideFileAtPath(_currentPath);

                // Each record must hold six fields in fixed order; a record with fewer fields
                // throws IndexOutOfRangeException, which readFile converts into blank data. An
                // empty stored string still splits into one single-field record, so it ends the
                // same way.
                var _dataRows = _dataString.Split(new string[] { "xxxSYTERIA_RECORDxxx" }, StringSplitOptions.None);
                foreach(var _dataRow in _dataRows)
                {
                    var _dataFields = _dataRow.Split(new string[] { "xxxSYTERIA_FIELDxxx" }, StringSplitOptions.None);
                    var _version = _dataFields[0];
                    var _type = _dataFields[1];
                    var _startDate = _dataFields[2];
                    var _endDate = _dataFields[3];
                    var _storedHash = _dataFields[4];
                    var _license = _dataFields[5];

                    var _validKey = this.generateConfirmationKey(_version, _type, _startDate, _endDate);
                    Dictionary<string, string> _dataRowCapture = new Dictionary<string, string>{ // We model a database since would be tidier
                        { "version", _version },
                        { "type", _type },
                        { "startDate", _startDate },
                        { "endDate", _endDate },
                        { "key", _validKey },
                        { "license", _license }};
                    _dataToWrite.theArray.Add(_dataRowCapture);
                }

                return _dataToWrite;
            }
            else
            {
                // If the file is missing, we don't create it.
                throw new Exception();
            }
        }

        public string getFilePath()
        {
            string _registrationFileName = this.registrationFileName;
            var _pathAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            if (_pathAppData != null)
            {
                // The file sits directly in the application data folder, named a dot followed by
                // the machine hash. An empty path is returned only when the folder lookup gives
                // null.
                return _pathAppData + "\\." + _registrationFileName;
            }

            return "";
        }

        public void writeFile(DataToWrite array)
        {

            System.Diagnostics.Trace.WriteLine("Local registration file to be written to.");
            var _currentPath = this.getFilePath();

            string _dataString = "";
            // Every row must contain all six keys; a missing one throws KeyNotFoundException out
            // of writeFile.
            foreach (var _theRow in array.theArray)
            {
                var _version = _theRow["version"];
                var _type = _theRow["type"];
                var _startDate = _theRow["startDate"];
                var _endDate = _theRow["endDate"];
                var _key = _theRow["key"];
                var _license = _theRow["license"];

                var _dataRow = _version + "xxxSYTERIA_FIELDxxx" + _type + "xxxSYTERIA_FIELDxxx" + _startDate + "xxxSYTERIA_FIELDxxx" + _endDate + "xxxSYTERIA_FIELDxxx" + _key + "xxxSYTERIA_FIELDxxx" + _license;

                // Separators go only between rows, so a single row is written with no record
                // token, and an empty list writes an empty string.
                if (_dataString == "")
                {
                    _dataString = _dataRow;
                }
                else
                {
                    _dataString = _dataString + "xxxSYTERIA_RECORDxxx" + _dataRow;
                }

            }

            visiblizePath(_currentPath);
            // The write replaces the whole file, so the list passed in must already contain every
            // row that should remain.
            WriteToBinaryFile<string>(_currentPath, _dataString);
            hideFileAtPath(_currentPath);

            return;
        }

        public void cacheLocalData()
        {
            try
            {
                // readFile already returns blank data on read failures; this catch covers anything
                // else and leaves an empty cache.
                this.localArrayCache = readFile();
            }
            catch
            {
                this.localArrayCache = new DataToWrite();
            }
        }

        public void restoreLocalDataFromCache()
        {
            try
            {
                // The cached rows replace the file contents. If writing throws, the file is
                // deleted instead, and a failure of that deletion is ignored.
                this.createFile();
                this.writeFile(localArrayCache);
            }
            catch
            {
                try
                {
                    this.wipeLocalRegistrationFile();
                }
                catch
                {
                }
            }
        }

        public void addEntryToFile(string version, string type, string startDate, string endDate, string license)
        {
            System.Diagnostics.Trace.WriteLine("Local registration file entry to be added.");

            // The key binds these four fields to this machine's hash inputs; the license text is
            // not part of it.
            var _key = this.generateConfirmationKey(version, type, startDate, endDate);

            Dictionary<string, string> _newEntry = new Dictionary<string, string>{ // We model a database since would be tidier
                            { "version", version },
                            { "type", type },
                            { "startDate", startDate },
                            { "endDate", endDate },
                            { "key", _key },
                            { "license", license }};


            DataToWrite _localFileData = null;
            try
            {
                // The new row is appended to the existing rows, and the whole list is rewritten.
                // If the read fails, only the new row is written. Write errors are logged and not
                // rethrown.
                _localFileData = this.readFile();
            }
            catch
            {
                _localFileData = new DataToWrite();
            }
            try
            {
                _localFileData.theArray.Add(_newEntry);
                this.writeFile(_localFileData);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("-------------------------------- Failed to update local registration file -------------------------------");
            }

        }

        public string generateConfirmationKey(string version, string type, string startDate, string endDate)
        {
            // The result depends on registrationFileName, which itself hashes the machine serial,
            // so identical row fields produce a different key on another machine.
            return FMC_Toolbox.MyHash(this.machineAppIdentifier + "_" + this.registrationFileName + "_" + version + "_" + type + "_" + startDate + "_" + endDate);
        }

        public List<Dictionary<string, string>> retrieveRowsForVersion(string targetVersion)
        {
            List<Dictionary<string, string>> returnRows = new List<Dictionary<string, string>>();

            try
            {
                var _localFileData = this.readFile();
                foreach (var _theRow in _localFileData.theArray)
                { // Enumerate each row in the local data file


                    var _version = _theRow["version"];
                    var _type = _theRow["type"];
                    var _startDate = _theRow["startDate"];
                    var _endDate = _theRow["endDate"];
                    var _key = _theRow["key"];
                    var _license = _theRow["license"];

                    if (_version != null && _type != null && _startDate != null && _endDate != null && _key != null && _license != null)
                    { // Make sure we have valid values teased out
                        var _version2 = _version;

                        // The version must match the target exactly, by ordinal string equality.
                        if (_version == targetVersion)
                        { // Limit only to rows matching our version
                            var _correctKey = this.generateConfirmationKey(_version2, _type, _startDate, _endDate);
                            // Rows whose key differs from one recomputed from their own fields are
                            // dropped.
                            if (_correctKey == _key)
                            { // Key valid, good row

                                returnRows.Add(_theRow);
                            }
                        }
                    }
                }
                // Date filtering runs only after the version and key checks. If anything throws,
                // the catch returns the list as it stands instead of propagating.
                returnRows = this.reduceToValidRegistrationRows(returnRows);
            }
            catch
            {
            }
            return returnRows;
        }

        public List<Dictionary<string, string>> reduceToValidRegistrationRows(List<Dictionary<string, string>> theRows)
        {
            List<Dictionary<string, string>> returnRows = new List<Dictionary<string, string>>();

            foreach (var _theRow in theRows)
            {
                var _startDate = _theRow["startDate"];
                var _endDate = _theRow["endDate"];
                var _type = _theRow["type"];

                var _startDateDate = FMC_Extensions.dateStringToNSDate(_startDate);
                var _endDateDate = FMC_Extensions.dateStringToNSDate(_endDate);
                var _currentDate = this.currentDate();
                var _releaseDate = FMC_InfoPListReader.getPListReleaseDate();
                // The current date and release date are recomputed for every row. The release
                // reference is the release date minus one day, reduced to a day-only value.
                var _releaseDateDate = FMC_Extensions.dateStringToNSDate(this.dateStringWithOffset(_releaseDate, -1)); // yesterday

                // TRIAL rows need start ≤ today ≤ end, with both ends inclusive. FULL rows ignore
                // today and need end ≥ release date minus one day: a FULL row ending one day
                // before release is kept, while one ending two days before is dropped. Rows of any
                // other type are dropped with a trace line.
                switch (_type)
                {
                    case "TRIAL":
                        if (FMC_Extensions.isGreaterThanOrEqualToDate(_currentDate, _startDateDate) && FMC_Extensions.isLessThanOrEqualToDate(_currentDate, _endDateDate))
                        {
                            returnRows.Add(_theRow);
                            System.Diagnostics.Trace.WriteLine("INSIDE DATE RANGE - TRIAL!!!!");
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("OUTSIDE DATE RANGE - TRIAL!!!!");
                            System.Diagnostics.Trace.WriteLine($"{_startDateDate} ≤ {_currentDate} ≤ {_endDateDate}");
                        }
                        break;
                    case "FULL":
                        if (FMC_Extensions.isLessThanOrEqualToDate(_releaseDateDate, _endDateDate))
                        {
                            returnRows.Add(_theRow);
                            System.Diagnostics.Trace.WriteLine("INSIDE DATE RANGE - FULL!!!!");
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("OUTSIDE DATE RANGE - FULL!!!!");
                            System.Diagnostics.Trace.WriteLine($"{_releaseDateDate} ≤ {_endDateDate}");
                        }
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine("UNKNOWN LICENSE ROW TYPE!!! - " + _type);
                        break;
                }
            }
            return returnRows;
        }

        public static void visiblizePath(string path)
        {
            try
            {
                // Resetting to Normal removes the hidden and read-only flags. Errors such as a
                // missing file are ignored.
                File.SetAttributes(path, FileAttributes.Normal);
            }
            catch
            {
            }
        }

        public static void hideFileAtPath(string path)
        {
            try
            {
                // Hidden is added to the existing attributes rather than replacing them, and
                // errors are ignored.
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
            catch
            {
            }
        }

        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            visiblizePath(filePath);
            // With append false the file is created or truncated. With append true, a second
            // serialized object would follow the first, yet ReadFromBinaryFile reads only one
            // object.
            using (Stream _stream = File.Open(filePath, append ? FileMode.Append : FileMode.Create))
            {
                var _formatter = new BinaryFormatter();
                _formatter.Serialize(_stream, objectToWrite);
            }
            hideFileAtPath(filePath);
        }

        public static T ReadFromBinaryFile<T>(string filePath)
        {
            using (Stream _stream = File.Open(filePath, FileMode.Open))
            {
                var _formatter = new BinaryFormatter();
                // The binder lets only System.String resolve during deserialization. Any other
                // type name in the stream makes Deserialize throw, which readFile turns into blank
                // data.
                _formatter.Binder = new StringOnlyBinder();
                return (T)_formatter.Deserialize(_stream);
            }
        }

        /// <summary>
        /// Maps only the full name of string to a type; every other name throws
        /// SerializationException.
        /// </summary>
        sealed class StringOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }
                throw new SerializationException("Unexpected type in registration file: " + typeName);
            }
        }
    }
}
