/*
 * Tracks the registration state of the application, filling it either from rows stored locally by
 * FMC_RegistrationFileController or from activation records returned by
 * FMC_RegistrationAPIPerformer. requestCurrentRegistrationData prefers a local FULL row, then a
 * local TRIAL row, and asks the server only when neither exists and the caller allows it. Server
 * records are ranked by a fixed precedence, mapped onto a license type and state, and cached back
 * to the local file. Both paths end in completePopulationOfWrapperRegardlessOfSource, which
 * derives day counts and the support message from the shared date fields. Activation, deactivation
 * and trial requests report failures to the UI through the broadcaster passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FMComparison;

namespace FMComparison_Core
{
  class FMC_RegistrationWrapper
  {
    /// <summary>
    /// Obtained once in the constructor and sent with every activation search, activation,
    /// deactivation and trial request.
    /// </summary>
    public string identifier = "";

    /// <summary>
    /// License key sent by the check and activation steps; it is reset to an empty string whenever
    /// a row or record is mapped to a non-full type.
    /// </summary>
    public string license = "";

    /// <summary>
    /// Whole days from start to end, recomputed by completePopulationOfWrapperRegardlessOfSource;
    /// signed, so reversed dates give a negative count.
    /// </summary>
    public int regLicenseDuration = 0;

    public int regDaysConsumed = 0;

    /// <summary>
    /// Goes negative once the current date passes the end date.
    /// </summary>
    int regDaysRemaining = 0;

    int regTrialDurationMax = 14;

    int regFullDurationMax = (365);

    public RegistrationLicenseType regLicenseType = RegistrationLicenseType.Unknown;

    public RegistrationStateType regRegistrationState = RegistrationStateType.Unknown;

    /// <summary>
    /// Year 1, January 1 serves as the unset value; the code compares against it rather than using
    /// null.
    /// </summary>
    public DateTime regLicenseStartDate = new DateTime(1, 1, 1);

    public DateTime regLicenseEndDate = new DateTime(1, 1, 1);

    DateTime regCurrentDate = new DateTime(1, 1, 1);

    /// <summary>
    /// End date of the most recent full license; while it holds the unset value, no support message
    /// is built.
    /// </summary>
    DateTime regLastFullLicenseEndDate = new DateTime(1, 1, 1);

    FMC_RegistrationFileController fileController = new FMC_RegistrationFileController();

    FMC_RegistrationAPIPerformer apiPerformer = new FMC_RegistrationAPIPerformer();

    /// <summary>
    /// Receives error codes for the UI; sendErrorMessageToUI calls it directly, so it must be
    /// non-null.
    /// </summary>
    FMC_JavascriptBroadcaster broadcaster;

    string registerCompletionHandler;

    /// <summary>
    /// HTML fragment for the user, cleared at the start of each server search and rebuilt whenever
    /// a last full end date is known.
    /// </summary>
    string supportMessage = "";

    static public string urlProductPageString = "https://www.vendor.example/fmperception";

    static public string urlSupportPageString = "https://www.vendor.example/fmperception/docs";

    public FMC_RegistrationWrapper(FMC_JavascriptBroadcaster bc)
    {
      identifier = FMC_FingerPrint.GetSerialNumber();
      broadcaster = bc;
    }

    #region Completion and error handling

    private void completionHandler()
    {

    }

    private void finalCompletionHandler()
    {
    }

    private void sendErrorMessageToUI(String msgCode)
    {
      broadcaster.RegistrationErrorMessage(msgCode);
    }

    #endregion

    /// <summary>
    /// Returns true when a local row was found or the server path succeeded; it returns false only
    /// when there are no local rows and either remoteAlso is false or the server path returned
    /// false.
    /// </summary>
    public async Task<bool> requestCurrentRegistrationData(bool remoteAlso)
    {
      Trace.WriteLine("requestCurrentRegistrationData");

      // Only rows stored for the current version number are considered.
      var allRows = fileController.retrieveRowsForVersion(FMC_InfoPListReader.getVersionNumber());

      // Each row must have a "type" key, because the dictionary indexer throws if it is missing.
      var fullRows = allRows.FindAll(obj => obj["type"] == "FULL");
      if (fullRows.Count > 0)
      {
        Trace.WriteLine("-- Found a full row");
        // Uses the first FULL row. populateWrapperFromLocalRow already ran
        // completePopulationOfWrapperRegardlessOfSource, but regLastFullLicenseEndDate may still
        // have been unset, so no support message exists yet.
        populateWrapperFromLocalRow(fullRows[0]);
        DateTime testDate = this.regLicenseEndDate;
        if (testDate != new DateTime(1, 1, 1))
        {
          regLastFullLicenseEndDate = testDate;
          
          // A second pass now that the last full end date is set, so the support message is built
          // from this row's end date.
          completePopulationOfWrapperRegardlessOfSource();
        }
        else
        {
          regLastFullLicenseEndDate = new DateTime(1, 1, 1);
          
        }
        return true;
      }

      // Trial rows are consulted only when there is no FULL row.
      var trialRows = allRows.FindAll(obj => obj["type"] == "TRIAL");
      if (trialRows.Count > 0)
      {
        Trace.WriteLine("-- Found a trial row");
        populateWrapperFromLocalRow(trialRows[0]);
        return true;
      }

      Trace.WriteLine("-- Found no rows.  Will have to look on server");

      // The server is reached only when no local FULL or TRIAL row exists.
      if (remoteAlso == true)
      {
        if (await requestCurrentRegistrationDataFromServer() == true)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Maps a stored row onto the wrapper. The "type", "startDate", "endDate" and "license" keys
    /// must all be present, since each is read with the indexer.
    /// </summary>
    public void populateWrapperFromLocalRow(Dictionary<string, string> data)
    {
      switch (data["type"])
      {
        case "FULL":
          regLicenseType = RegistrationLicenseType.Full;
          regRegistrationState = RegistrationStateType.FullActive;
          break;
        case "TRIAL":
          regLicenseType = RegistrationLicenseType.Trial;
          regRegistrationState = RegistrationStateType.TrialInProgress;
          break;
        default:
          regLicenseType = RegistrationLicenseType.Unknown;
          regRegistrationState = RegistrationStateType.Unknown;
          break;
      }

      // Keeps element 0 of the value split by componentsSeparatedByString on a space; a null value
      // falls back to 1/1/2001.
      string startDateString = data["startDate"]?.componentsSeparatedByString(" ")[0];
      if (startDateString != null)
      {
        regLicenseStartDate = FMC_Extensions.dateStringToNSDate(startDateString);
      } else
      {
        regLicenseStartDate = FMC_Extensions.dateStringToNSDate("1/1/2001");
      }

      string endDateString = data["endDate"]?.componentsSeparatedByString(" ")[0];
      if (endDateString != null)
      {
        regLicenseEndDate = FMC_Extensions.dateStringToNSDate(endDateString);
      } else
      {
        regLicenseEndDate = FMC_Extensions.dateStringToNSDate("1/1/2001");
      }

      var licString = data["license"];
      // A key is kept only for FULL rows; trial and unknown rows clear it.
      if (licString != null && regLicenseType == RegistrationLicenseType.Full)
      {
        license = licString;
      } else
      {
        license = "";
      }

      completePopulationOfWrapperRegardlessOfSource();
    }

    /// <summary>
    /// Derives the three day counts from start, end and the controller's current date, and rebuilds
    /// the support message when a last full end date is known. Callers must set the dates, license
    /// and regLastFullLicenseEndDate first.
    /// </summary>
    private void completePopulationOfWrapperRegardlessOfSource()
    {
      regCurrentDate = fileController.currentDate();
      
      DateTime startDate = this.regLicenseStartDate;
      DateTime endDate = this.regLicenseEndDate;
      DateTime currentDate = this.regCurrentDate;

      // With a start on day 0 and an end on day 14, the duration is 14; on day 10, consumed is 10
      // and remaining is 4; on day 16, remaining is -2.
      this.regLicenseDuration = this.daysBetweenDate(startDate, endDate);
      this.regDaysConsumed = this.daysBetweenDate(startDate, currentDate);
      this.regDaysRemaining = this.daysBetweenDate(currentDate, endDate);

      DateTime lastFullEndDate = this.regLastFullLicenseEndDate;
      
      // Without a known full end date, the existing supportMessage is left as it is.
      if (lastFullEndDate != new DateTime(1, 1, 1))
      {
        // Formats the date through dateStringWithOffset with a zero offset; the current license
        // key is embedded in the renewal link, so license must already be set.
        String lastFullDateString = this.fileController.dateStringWithOffset(lastFullEndDate, 0);

        this.supportMessage =
        "<span class=\"normal\">You may use any versions of FMPerception released before " +
          "<span class=\"content\">" + lastFullDateString + "</span>.</p>" +
        "<a href=\"https://www.vendor.example/checkout/?edd_license_key=" + this.license + "&download_id=82638\">Renew your support</a>."+
        "</span></p>" +
        "<span class=\"normal\">Because FMPerception is not <i>continuously</i> checking the registration server, you may need to " +
        "<a href=\"http://FMPERCEPTION_ACTION_REFRESH\">refresh</a> " +
        "your registration info before FMPerception will notice a renewal of support.</span></p>" +
        "<span class=\"normal\">Close this window to proceed.</span>";
      }
    }

    private int daysBetweenDate(DateTime startDate, DateTime endDate)
    {
      // .Date drops the time of day, so 23:00 on one day to 01:00 the next counts as 1 day rather
      // than 0.
      int days = (endDate.Date - startDate.Date).Days;
      return days;
    }

    #region Request current registration data from server

    /// <summary>
    /// Maps a server record's isTrial and isExpired flags onto type and state, sets both dates from
    /// the record, and finishes with completePopulationOfWrapperRegardlessOfSource.
    /// </summary>
    private void updateWrapperWithServerLicenseData(FMC_LicenseInfoRecord data)
    {
      Trace.WriteLine("updateWrapperWithServerLicenseData");

      if (data.isTrial == 0 && data.isExpired == 0)
      {
        regLicenseType = RegistrationLicenseType.Full;
        regRegistrationState = RegistrationStateType.FullActive;

        updateLicenseFromData(data);
      }
      else if (data.isTrial == 0 && data.isExpired == 1 && FMC_InfoPListReader.supportExpirationDateStringAfterReleaseDate(data.dateExpires))
      {
        // Reached for an expired full license whose expiry date
        // supportExpirationDateStringAfterReleaseDate accepts; this test must come before the
        // plain expired branch, which matches the same flags.
        regLicenseType = RegistrationLicenseType.Full;
        regRegistrationState = RegistrationStateType.FullExpiredButActiveVersion;

        updateLicenseFromData(data);
      }
      else if (data.isTrial == 0 && data.isExpired == 1)
      {
        // An expired full license outside that window counts as no license.
        regLicenseType = RegistrationLicenseType.None;
        regRegistrationState = RegistrationStateType.FullExpired;

        license = "";
      }
      else if (data.isTrial == 1 && data.isExpired == 0)
      {
        regLicenseType = RegistrationLicenseType.Trial;
        regRegistrationState = RegistrationStateType.TrialInProgress;

        license = "";
      }
      else if (data.isTrial == 1 && data.isExpired == 1)
      {
        regLicenseType = RegistrationLicenseType.None;
        regRegistrationState = RegistrationStateType.TrialExpired;

        license = "";
      }
      else
      {
        // Any flag value other than 0 or 1 lands here.
        regLicenseType = RegistrationLicenseType.None;
        regRegistrationState = RegistrationStateType.Unknown;

        license = "";
      }

      string startDateString = data.dateCreated;
      regLicenseStartDate = FMC_Extensions.dateStringToNSDate(startDateString);
      string endDateString = data.dateExpires;
      regLicenseEndDate = FMC_Extensions.dateStringToNSDate(endDateString);

      // Only a full type moves the last full end date, so trial records leave an earlier full date
      // in place.
      if (regLicenseType == RegistrationLicenseType.Full)
      {
        regLastFullLicenseEndDate = regLicenseEndDate;
      }

      completePopulationOfWrapperRegardlessOfSource();
    }

    private void updateLicenseFromData(FMC_LicenseInfoRecord data)
    {
      // After this call, license is never null.
      if (!(data.license is null))
      {
        license = data.license;
      }
      else
      {
        license = "";
      }
    }

    /// <summary>
    /// Ranks the activation records for identifier in a fixed order: active full, expired full
    /// still within support, active trial, expired trial, then none. The first match sets the state
    /// and, in the licensed and active-trial cases, caches a row locally; each matched case returns
    /// true.
    /// </summary>
    public async Task<bool> requestCurrentRegistrationDataFromServer()
    {
      // Cleared first so a message from an earlier state does not carry into this search unless
      // rebuilt.
      supportMessage = "";

      var (results, error) = await apiPerformer.searchActivations(identifier);

      // The error value from the search is forwarded to the UI before the results are examined.
      sendErrorMessageToUI(error);
      
      Trace.WriteLine("searchActivations complete (" + results.Count + " found) - Processing results");

      bool resultFound = false;

      var nonTrialLicenses = results.FindAll(obj => obj.isTrial == 0);
      if (nonTrialLicenses.Count() != 0)
      {
        // Picks the non-trial record with the highest recid, expired or not; the list is non-empty
        // here, so FirstOrDefault returns a record.
        string dateExpireString = nonTrialLicenses.OrderByDescending(obj => obj.recid).FirstOrDefault().dateExpires;
        if (dateExpireString != null)
        {
          regLastFullLicenseEndDate = FMC_Extensions.dateStringToNSDate(dateExpireString);
        } else
        {
          regLastFullLicenseEndDate = new DateTime(1, 1, 1);
        }
      }
      else
      {
        regLastFullLicenseEndDate = new DateTime(1, 1, 1);
      }

      // Is there a valid Full license?
      var fullLicenses = results.FindAll(obj => obj.isTrial == 0 && obj.isExpired == 0);
      if (fullLicenses.Count > 0)
      {
        Trace.WriteLine("Full license already in progress...");

        // Takes the first active full record in result order, not the highest recid. It must run
        // before addEntryToFile because it copies the record's key into license, which the file
        // entry and the renewal link then use.
        updateWrapperWithServerLicenseData(fullLicenses[0]);

        string dateCreated = fullLicenses[0].dateCreated;
        string dateExpires = fullLicenses[0].dateExpires;
        if (dateCreated != null && dateExpires != null)
        {
          fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "FULL", dateCreated, dateExpires, license);
          // Replaces the message built inside updateWrapperWithServerLicenseData with one showing
          // the raw dateExpires string.
          supportMessage =
          "<span class=\"normal\">You may use any versions of FMPerception released before " +
            "<span class=\"content\">" + dateExpires + "</span>.</p>" +
          "<a href=\"https://www.vendor.example/checkout/?edd_license_key=" + this.license + "&download_id=82638\">Renew your support</a>." +
          "</span></p>" +
          "<span class=\"normal\">Because FMPerception is not <i>continuously</i> checking the registration server, you may need to " +
          "<a href=\"http://FMPERCEPTION_ACTION_REFRESH\">refresh</a> " +
          "your registration info before FMPerception will notice a renewal of support.</span></p>" +
          "<span class=\"normal\">Close this window to proceed.</span>";
        }

        resultFound = true;
        finalCompletionHandler();
        return true;
      }
      Trace.WriteLine("No active Full Licenses");

      // Was there an expired Full License within the support period?
      var deadFullLicenses = results.FindAll(obj => obj.isTrial == 0 && obj.isExpired == 1);
      if (deadFullLicenses.Count > 0 && resultFound == false)
      {
        // The latest expired full license by recid.
        FMC_LicenseInfoRecord latestDeadLicense = deadFullLicenses.OrderByDescending(obj => obj.recid).FirstOrDefault();

        string dateCreated = latestDeadLicense.dateCreated;
        string dateExpires = latestDeadLicense.dateExpires;

        // Requires both dates and an expiry that supportExpirationDateStringAfterReleaseDate
        // accepts.
        if (dateCreated != null && dateExpires != null && FMC_InfoPListReader.supportExpirationDateStringAfterReleaseDate(dateExpires))
        {
          Trace.WriteLine("Expired Full License located (within expiration support)...");
          fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "FULL", dateCreated, dateExpires, license);
          supportMessage =
            "<span class=\"normal\">You may use any versions of FMPerception released before " +
            "<span class=\"content\">" + dateExpires + "</span>.</p>" +
            "<a href=\"https://www.vendor.example/checkout/?edd_license_key=" + this.license + "&download_id=82638\">Renew your support</a>." +
            "</span></p>" +
            "<span class=\"normal\">Because FMPerception is not <i>continuously</i> checking the registration server, you may need to " +
            "<a href=\"http://FMPERCEPTION_ACTION_REFRESH\">refresh</a> " +
            "your registration info before FMPerception will notice a renewal of support.</span></p>" +
            "<span class=\"normal\">Close this window to proceed.</span>";

          regRegistrationState = RegistrationStateType.FullExpiredButActiveVersion;
          regLicenseType = RegistrationLicenseType.Full;
          // Recomputes type and state from the record's flags; since the support test passed, it
          // reaches the same FullExpiredButActiveVersion state set just above.
          updateWrapperWithServerLicenseData(latestDeadLicense);
          resultFound = true;
          finalCompletionHandler();
          return true;

        }
        else if (dateExpires != null)
        {
            // Outside the support window, only a renewal prompt is set and control falls through
            // to the trial checks. A later updateWrapperWithServerLicenseData call replaces this
            // prompt whenever regLastFullLicenseEndDate is set.
            supportMessage =
            "<span class=\"normal\">You may use any versions of FMPerception released before " +
            "<span class=\"content\">" + dateExpires + "</span>.</p>" +
            "<a href=\"https://www.vendor.example/checkout/?edd_license_key=" + this.license + "&download_id=82638\">Renew your support</a>." +
            "</span></p>";
        }

      }
      else
      {
        Trace.WriteLine("No dead full licenses (1)");
      }

      // Is there a valid trial?
      var trialLicenses = results.FindAll(obj => obj.isTrial == 1 && obj.isExpired == 0);
      if (trialLicenses.Count > 0 && resultFound == false)
      {
        Trace.WriteLine("Trial already in progress...");
        // Takes the first active trial in result order.
        string dateCreated = trialLicenses[0].dateCreated;
        string dateExpires = trialLicenses[0].dateExpires;
        if (dateCreated != null && dateExpires != null)
        {
          // Trial rows are stored with an empty license.
          fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "TRIAL", dateCreated, dateExpires, "");
        }

        updateWrapperWithServerLicenseData(trialLicenses[0]);
        resultFound = true;
        finalCompletionHandler();
        return true;
      }
      Trace.WriteLine("No active trials");

      // Was there ever an expired trial?
      var deadTrials = results.FindAll(obj => obj.isTrial == 1 && obj.isExpired == 1);
      if (deadTrials.Count > 0 && resultFound == false)
      {
        Trace.WriteLine("Expired Trial Located...");
        // The latest expired trial by recid.
        FMC_LicenseInfoRecord latestDeadTrial = deadTrials.OrderByDescending(obj => obj.recid).FirstOrDefault();

        string dateExpires = latestDeadTrial.dateExpires;

        if (dateExpires != null)
        {
          DateTime licenseExpireDate = FMC_Extensions.dateStringToNSDate(dateExpires);
          // Signed days from expiry to today: an expiry 400 days ago gives 400 and resets to
          // NeverBeforeRun, while exactly 365 days keeps the expired trial state.
          int daysSinceExpiration = daysBetweenDate(licenseExpireDate, fileController.currentDate());

          if (daysSinceExpiration > 365)
          {
            regLicenseType = RegistrationLicenseType.None;
            regRegistrationState = RegistrationStateType.NeverBeforeRun;
          }
          else
          {
            // With isTrial 1 and isExpired 1, this maps to TrialExpired.
            updateWrapperWithServerLicenseData(latestDeadTrial);
          }
        }
        // Returns true even when dateExpires is null, leaving type and state as they were.
        resultFound = true;
        finalCompletionHandler();
        return true;
      }
      Trace.WriteLine("No dead trials");

      // Were there no previous licenses at all? (we should never see this because "no trial" overrides it)
      if (deadTrials.Count == 0 && resultFound == false)
      {
        Trace.WriteLine("No Previous Trials Located...");
        // With no expired trial on record, the user is treated as never having run and stays
        // eligible for a trial.
        regLicenseType = RegistrationLicenseType.None;
        regRegistrationState = RegistrationStateType.NeverBeforeRun;
        resultFound = true;
        finalCompletionHandler();
        return true;
      }
      Trace.WriteLine("No-wise eligible for trial");

      // Marks the latest expired full license as FullExpired, then lets
      // updateWrapperWithServerLicenseData recompute type and state from its flags.
      if (deadFullLicenses.Count > 0 && resultFound == false)
      {
        Trace.WriteLine("Expired Full License located...");
        regLicenseType = RegistrationLicenseType.None;
        regRegistrationState = RegistrationStateType.FullExpired;

        FMC_LicenseInfoRecord latestFullLicense = deadFullLicenses.OrderByDescending(obj => obj.recid).FirstOrDefault();

        updateWrapperWithServerLicenseData(latestFullLicense);
        resultFound = true;
        finalCompletionHandler();
        return true;
      }
      Trace.WriteLine("No dead full licenses (2)");

      // At this point, the user is out of luck = No trial license has ever been found, but we're going to leave his
      // trial open = signal never-been-run so that his 2 weeks remain
      if (resultFound == false)
      {
        Trace.WriteLine("Default Case - I guess it's never been run before.");

        // NeverBeforeRun is the fallback state.
        regLicenseType = RegistrationLicenseType.None;
        regRegistrationState = RegistrationStateType.NeverBeforeRun;
        resultFound = true;
        finalCompletionHandler();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Forwards an exception to raiseDialogForAPIErrorMessage for display.
    /// </summary>
    private void failedSearchActivations(Exception errorInfo)
    {
      Trace.WriteLine("failedSearchActivations");
      raiseDialogForAPIErrorMessage(errorInfo);
    }
    #endregion

    #region Full License Activation

    /// <summary>
    /// Records the handler name and runs the check-then-activate sequence. It returns true even
    /// when a step fails, so callers must read the wrapper state or the UI errors for the outcome.
    /// </summary>
    public async Task<bool> requestFullLicenseActivation(string completionHandler)
    {
       registerCompletionHandler = completionHandler;
       await registerStep1CheckLicense();

      return true;
    }

    /// <summary>
    /// Checks the key held in license. A thrown call reports APIError_Unknown and returns false;
    /// every other outcome returns true.
    /// </summary>
    public async Task<bool> registerStep1CheckLicense()
    {
      Trace.WriteLine("registerStep1CheckLicense");

      FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();

      try
      {
        result = await apiPerformer.checkLicense(license);
      }
      catch
      {
        failedRegisterStep1CheckLicense(new APIError_Unknown());
        return false;
      }

      Trace.WriteLine("registerStep1CheckLicense - response received");
      DateTime licenseExpireDate = FMC_Extensions.dateStringToNSDate(result.dateExpires);

      // Order matters: a zero activation count is reported before the release-date test, and a
      // negative count that passes the date test ends in the final else.
      if (result.activationsAvailable == 0)
      {
        failedRegisterStep1CheckLicense(new APIError_NoAvailableActivations());
      }
      else if (FMC_Extensions.isGreaterThanDate(FMC_InfoPListReader.getPListReleaseDate(), licenseExpireDate))
      {
        // Reached when isGreaterThanDate places the version's release date after the license
        // expiry.
        failedRegisterStep1CheckLicense(new APIError_ExpiredLicense());
      }
      else if (result.activationsAvailable >= 1)
      {
        Trace.WriteLine("Found license with remaining activations");
        // Activation is awaited, so step 1 completes only after step 2 finishes.
        await registerStep2ActivateLicense();
      }
      else
      {
        registerStep3FailureToComplete(RegistrationFailureTypes.Unknown);
      }

      return true;
    }

    /// <summary>
    /// Shows the error in the UI, then logs the failure type NoAvailableActivations whatever
    /// errorInfo was.
    /// </summary>
    public void failedRegisterStep1CheckLicense(Exception errorInfo)
    {
      Trace.WriteLine("failedRegisterStep1CheckLicense");

      raiseDialogForAPIErrorMessage(errorInfo);

      registerStep3FailureToComplete(RegistrationFailureTypes.NoAvailableActivations);
    }

    /// <summary>
    /// Rethrows errorInfo so the catch clauses choose a UI code by exception type. Each recognised
    /// type is logged and sent under its own code, and anything else gets the indeterminate code.
    /// </summary>
    public void raiseDialogForAPIErrorMessage(Exception errorInfo)
    {
      try {
        throw errorInfo;
      }
      catch (APIError_Message errorMessage)
      {
        
        // The server's message text goes only to the log; the UI receives a generic code.
        string messageText = errorMessage.Message;
        FMC_Log.WriteLine("Registration API Error: " + messageText);
        sendErrorMessageToUI("__REGISTRATION_API_ERROR__");
      }
      catch (APIError_InternetOffline)
      {
        FMC_Log.WriteLine("__REGISTRATION_INTERNET_OFFLINE__");
        sendErrorMessageToUI("__REGISTRATION_INTERNET_OFFLINE__");
      }
      catch (APIError_MissingPage)
      {
        FMC_Log.WriteLine("__REGISTRATION_SERVER_UNAVAILABLE__");
        sendErrorMessageToUI("__REGISTRATION_SERVER_UNAVAILABLE__");
      }
      catch (APIError_NoAvailableActivations)
      {
        FMC_Log.WriteLine("__REGISTRATION_NO_REMAINING_LICENSES__");
        sendErrorMessageToUI("__REGISTRATION_NO_REMAINING_LICENSES__");
      }
      catch (APIError_ExpiredLicense)
      {
        FMC_Log.WriteLine("__REGISTRATION_VERSION_RELEASED_POST_EXPIRATION__");
        sendErrorMessageToUI("__REGISTRATION_VERSION_RELEASED_POST_EXPIRATION__");
      }
      catch (APIError_InvalidLicense)
      {
        FMC_Log.WriteLine("__REGISTRATION_CODE_NOT_VALID__");
        sendErrorMessageToUI("__REGISTRATION_CODE_NOT_VALID__");
      }
      catch
      {
        FMC_Log.WriteLine("__REGISTRATION_INDETERMINATE_ERROR__");
        sendErrorMessageToUI("__REGISTRATION_INDETERMINATE_ERROR__");
      }

    }

    /// <summary>
    /// Activates license for identifier. A non-null idLicense on the result counts as success,
    /// after which a FULL row is cached and the wrapper is refreshed from the result.
    /// </summary>
    public async Task<bool> registerStep2ActivateLicense()
    {
      Trace.WriteLine("registerStep2ActivateLicense");

      FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();

      try
      {
        result = await apiPerformer.activateLicense(this.license, this.identifier);
      }
      catch
      {
        // On a thrown call, this path only traces; no UI error is raised.
        failedRegisterStep2ActivateLicense(new APIError_Message("Unknown"));
        return false;
      }

      Trace.WriteLine("registerStep2ActivateLicense - response received");

      if (result.idLicense != null)
      {
        Trace.WriteLine("Valid License Activated");

        string startDateString = result.dateCreated;
        string endDateString = result.dateExpires;
        if (startDateString != null && endDateString != null)
        {
          // The row is written only when both dates are present, but the wrapper is updated either
          // way.
          fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "FULL", startDateString, endDateString, license);
        }
        updateWrapperWithServerLicenseData(result);
        await registerStep3SuccessfulCompletion();
      }
      else
      {
        registerStep3FailureToComplete(RegistrationFailureTypes.Unknown);
        return false;
      }

      return true;
    }

    private void failedRegisterStep2ActivateLicense(Exception errorInfo)
    {
      Trace.WriteLine("failedRegisterStep2ActivateLicense");
    }



    #endregion

    #region Common Unlicense

    public async Task<bool> registerStep3SuccessfulCompletion()
    {
      Trace.WriteLine("registerStep3SuccessfulCompletion");
      return true;
    }

    /// <summary>
    /// Only logs the failure type's name.
    /// </summary>
    private void registerStep3FailureToComplete(RegistrationFailureTypes message)
    {
      Trace.WriteLine("ERROR DURING REGISTRATION: " + message.ToString());
    }

    #endregion

    #region De-Activate License

    /// <summary>
    /// Backs up the local registration data, wipes the file, then asks the server to deactivate. On
    /// a thrown call, the backup is restored, the error is shown and false is returned; any
    /// response, with or without idLicense, returns true and leaves the local file wiped.
    /// </summary>
    public async Task<bool> requestFullLicenseDeActivation()
    {
      // Must come before the wipe so failedDeActivateLicense has data to restore.
      fileController.cacheLocalData();

      try
      {
        // A failure to wipe is ignored, and deactivation still proceeds.
        fileController.wipeLocalRegistrationFile();
      }
      catch
      {
        // Ignore
      }

      FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();

      try {
        result = await apiPerformer.deactivateLicense(this.license, this.identifier);
      }
      catch
      {
        failedDeActivateLicense(new APIError_Message("Unknown"));
        return false;
      }

      if (result.idLicense != null)
      {
        Trace.WriteLine("license deactivated...");

        this.completionHandler();
        return true;
      }

      this.completionHandler();
      return true;
    }

    private void failedDeActivateLicense(Exception errorInfo)
    {
      Trace.WriteLine("failedSearchActivations");

      fileController.restoreLocalDataFromCache();

      this.raiseDialogForAPIErrorMessage(errorInfo);
    }
    #endregion

    #region Trial Activation

    /// <summary>
    /// Requests a trial for identifier. A thrown call shows an error and returns false, while any
    /// response returns true; only a response with isTrial 1 is cached as a TRIAL row and applied
    /// to the wrapper.
    /// </summary>
    public async Task<bool> requestTrialActivation()
    {
      FMC_LicenseInfoRecord result = new FMC_LicenseInfoRecord();

      try {
        result = await apiPerformer.activateTrial(this.identifier);
      }
      catch
      {
        failedActivateTrial(new APIError_Message("Unknown"));
        return false;
      }

      if (result.isTrial == 1)
      {
        Trace.WriteLine("Valid trial license received");

        string startDateString = result.dateCreated;
        string endDateString = result.dateExpires;
        if (startDateString != null && endDateString != null)
        {
          fileController.addEntryToFile(FMC_InfoPListReader.getVersionNumber(), "TRIAL", startDateString, endDateString, "");
        }
        this.updateWrapperWithServerLicenseData(result);

        this.completionHandler();
        return true;
      }
      this.completionHandler();

      return true;
    }

    private void failedActivateTrial(Exception errorInfo)
    {
      Trace.WriteLine("failedSearchActivations");

      this.raiseDialogForAPIErrorMessage(errorInfo);
    }
    #endregion

    /// <summary>
    /// Failure kinds passed to registerStep3FailureToComplete, which only logs their names.
    /// </summary>
    enum RegistrationFailureTypes
    {
      InvalidLicense,
      ExpiredLicense,
      NoAvailableActivations,
      Unknown
    }
  }
}
