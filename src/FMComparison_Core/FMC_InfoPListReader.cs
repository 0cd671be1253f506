/*
 * Supplies fixed version, release-date and test-mode values from static fields, and tells whether
 * a given expiration date string falls after the release date.
 */
using System;

namespace FMComparison_Core {
	class FMC_InfoPListReader {
		
		static string kRegistrationVersionNumber	= "1.0.0";
		static string dateOfRelease		= "6/28/2022";
		
		
		private static bool kRegistrationAPITestMode = false;
		
		public static DateTime getPListReleaseDate() {
			

			return FMC_Extensions.dateStringToNSDate(dateOfRelease);
		}

		public static bool getRegistrationAPITestMode() {
			
			return kRegistrationAPITestMode;
		}



		public static string getVersionNumber() {
			
			return kRegistrationVersionNumber;
		}


		public static bool supportExpirationDateStringAfterReleaseDate(string dateString) {
			
			DateTime testDate = FMC_Extensions.dateStringToNSDate(dateString);
			
			// Only a strictly later date passes: an expiration equal to the release date gives
			// CompareTo 0 and returns false.
			int result = testDate.CompareTo(getPListReleaseDate());
			if (result > 0)	// expiration date is later than the release date
				return true;

			return false;
		}
	}
}
