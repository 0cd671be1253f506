/*
 * Turns one JSON license object into a flat value record by reading each property by name. The
 * creation date, expiry date, expired flag and trial flag each accept an alternate property name
 * as a fallback. Integers that are absent or fail to parse come out as 0, and absent strings come
 * out as null.
 */
using Newtonsoft.Json.Linq;

namespace FMComparison_Core
{
    struct FMC_LicenseInfoRecord
    {
        public int modid;
        public int recid;
        public int activationsAllowed;
        public int activationsAvailable;
        public int activationsUsed;

        public string dateCreated;
        public string dateExpires;
        public string id;
        public int isExpired;
        public string license;
        public string idLicense;
        public string licensedTo;
        public string idProduct;
        public string identifier;
        public int isTrial;
        public string source;

        public FMC_LicenseInfoRecord(JToken preDeserializedJSONToDynamic)
        {
            JToken json = preDeserializedJSONToDynamic;
            // int.TryParse writes 0 into the field whenever the property is missing (a null
            // string) or is not an integer, so 0 also stands for absent.
            int.TryParse(json["modid"]?.ToString(), out this.modid);
            int.TryParse(json["recid"]?.ToString(), out this.recid);
            int.TryParse(json["activationsAllowed"]?.ToString(), out this.activationsAllowed);
            int.TryParse(json["activationsAvailable"]?.ToString(), out this.activationsAvailable);
            int.TryParse(json["activationUsed"]?.ToString(), out this.activationsUsed);

            string _dateCreated = null;
            // The creation date prefers dateCreated. Only when that is absent does it fall back to
            // the first component of timeStampCreated split on a space, so a value holding a date,
            // a space and a time keeps only the leading date part. If neither property exists, the
            // field stays null.
            if (json["dateCreated"]?.ToString() != null)
            {
                _dateCreated = json["dateCreated"]?.ToString();
            }
            else
            {
                var _timeStampCreated = json["timeStampCreated"]?.ToString();
                if (_timeStampCreated != null)
                {
                    var _components = _timeStampCreated.componentsSeparatedByString(" ");
                    if (_components.Length > 0)
                    {
                        _dateCreated = _components[0];
                    }
                }
            }
            this.dateCreated = _dateCreated;


            var _dateExpires = json["dateExpires"]?.ToString();
            var _licenseExpireDate = json["licenseExpireDate"]?.ToString();
            // dateExpires wins whenever it is present, even if empty. licenseExpireDate is used
            // only when dateExpires is absent.
            this.dateExpires = ((_dateExpires == null) ? _licenseExpireDate : _dateExpires);

            this.id = json["id"]?.ToString();

            int.TryParse(json["isExpired"]?.ToString(), out int _isExpired);
            int.TryParse(json["licenseExpired"]?.ToString(), out int _licenseExpired);
            // The choice depends on whether the isExpired key is present, not on whether it
            // parsed: if isExpired holds a non-numeric value and licenseExpired holds 1, the
            // result is 0 from the failed parse.
            this.isExpired = ((json["isExpired"] != null) ? _isExpired : _licenseExpired);
            this.license = json["license"]?.ToString();
            this.idLicense = json["idLicense"]?.ToString();
            this.licensedTo = json["licensedTo"]?.ToString();
            this.idProduct = json["idProduct"]?.ToString();
            this.identifier = json["identifier"]?.ToString();

            int.TryParse(json["isTrial"]?.ToString(), out int _isTrial);
            int.TryParse(json["licenseIsTrial"]?.ToString(), out int _licenseIsTrial);
            // Uses the same presence-based fallback as isExpired, choosing between isTrial and
            // licenseIsTrial.
            this.isTrial = ((json["isTrial"] != null) ? _isTrial : _licenseIsTrial);

            this.source = json["source"]?.ToString();
        }
    }
}
