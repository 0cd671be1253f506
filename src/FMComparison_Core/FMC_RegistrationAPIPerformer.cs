/*
 * Sends licensing requests to a remote JSON API and turns the replies into license records or
 * errors. The constructor picks the base URL and authorization token from the test-mode flag, then
 * lets an environment variable replace the URL. Each request method builds a small payload class,
 * serializes it, and POSTs it with a fresh HttpClient. All of them handle replies the same way:
 * failed status codes become APIError exceptions, a top-level "error" key in a successful reply
 * also throws, and otherwise the body becomes FMC_LicenseInfoRecord objects. Only
 * searchActivations catches exceptions, reporting them as a returned message; the others let them
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FMComparison_Core {

	class FMC_RegistrationAPIPerformer {
		
		/// <summary>
		/// These are per-instance fields assigned only here and in the constructor, so each
		/// performer keeps the URL and token chosen when it was built.
		/// </summary>
		string kBASE_URL_FOR_ZALBEZO_API = "";
		string kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API = "";
		/// <summary>
		/// Sent as idProduct by searchActivations, checkLicense and activateTrial; the activate and
		/// deactivate payloads leave it out.
		/// </summary>
		string kPRODUCT_CODE_FOR_FMPERCEPTION = "YOUR_PRODUCT_ID";		
		/// <summary>
		/// Fixed email sent with every trial activation; no caller-supplied address is used.
		/// </summary>
		string kTRIAL_ACTIVATION_EMAIL = "trial-windows@licensing.example";
		
		public FMC_RegistrationAPIPerformer() {
			
			// Test mode selects the test URL and its token, otherwise the production pair is used;
			// with the flag declared false in FMC_InfoPListReader, the else branch is taken.
			if (FMC_InfoPListReader.getRegistrationAPITestMode()) {				
				kBASE_URL_FOR_ZALBEZO_API = "https://licensing-dev.example/api/v1/licensing/actions";
				kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API = "YOUR_TEST_API_TOKEN";
			} else {
				kBASE_URL_FOR_ZALBEZO_API = "https://licensing.example:3030/api/v1/licensing/actions";
				kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API = "YOUR_API_TOKEN";
			}

			// A setting can point the performer at another licensing server, such as one on this machine.
			string settingURL = Environment.GetEnvironmentVariable("FMC_LICENSING_URL");
			// Only the URL is replaced, so the token chosen above is still sent; an empty or unset
			// variable leaves the URL unchanged.
			if (!string.IsNullOrEmpty(settingURL)) {
				kBASE_URL_FOR_ZALBEZO_API = settingURL;
			}
			
		}
		
		
		#region Requests

		/// <summary>
		/// Each payload class is serialized with its field names as the JSON keys, so renaming a
		/// field changes what the server receives.
		/// </summary>
		public class FMC_RequestSearchActivations {
			public string actionType;
			public string identifier;
			public string idProduct;
		}
		
		/// <summary>
		/// Returns the activation records for an identifier with a null message. Exceptions raised
		/// once the request is under way are not thrown; the method instead returns whatever
		/// records were gathered plus a connectivity message.
		/// </summary>
		public async Task<(List<FMC_LicenseInfoRecord>, string)> searchActivations(string identifier) {
			List<FMC_LicenseInfoRecord> collect = new List<FMC_LicenseInfoRecord>();

			FMC_RequestSearchActivations payload = new FMC_RequestSearchActivations {
				actionType = "searchActivations",
				identifier = identifier,
				idProduct = kPRODUCT_CODE_FOR_FMPERCEPTION
			};

			// Serialization runs on a thread-pool thread through Task.Run; the resulting string
			// becomes the request body.
			string json = await Task.Run<string>(() => {
				return JsonConvert.SerializeObject(payload);
			});
			
			// The full payload, identifier included, is written to the trace here.
			Trace.WriteLine("PAYLOAD - " + json);

			StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
			
			using (HttpClient httpClient = new HttpClient()) {

				// The one-argument AuthenticationHeaderValue treats the token as the scheme, so
				// the header carries the token alone, with no prefix such as Bearer.
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);
				
				try {
					// ConfigureAwait(false) lets the rest of the method continue on a thread-pool
					// thread rather than the caller's synchronization context.
					HttpResponseMessage httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, httpContent).ConfigureAwait(false);

					if (!httpResponse.IsSuccessStatusCode) {
						int statusCode = (int)httpResponse.StatusCode;
						
						if (statusCode == -1009)
							throw new APIError_InternetOffline();
						
						// For a 404, the reason phrase, not the body, becomes the error text.
						if (statusCode == 404) {
							String statusMessage = httpResponse.ReasonPhrase.ToString();
                            if (statusMessage != null)
								throw new APIError_Message(statusMessage);
							else
								throw new APIError_MissingPage();
						}
						
                         Trace.WriteLine("ERROR JSON = " + await httpResponse.Content.ReadAsStringAsync());
						
						// Other failures read the body as JSON and use its "message" key; a body
						// that is not JSON makes JObject.Parse throw instead.
						JObject json3 = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

						String message = json3["message"]?.ToString();
						
						if (message != null) {
							throw new APIError_Message(message);
						} else {
							throw new APIError_MissingPage();
						}
					}

					if (httpResponse.Content != null) {
						
						String responseJson = await httpResponse.Content.ReadAsStringAsync();

						Trace.WriteLine("RESPONSE - " + responseJson);

						// A successful reply must be a JSON object; a parse failure falls to the
						// catch below.
						JObject collectedJSON = JObject.Parse(responseJson);

						// The "message" key is only logged, and any exception from reading or
						// logging it is swallowed here.
						try {
							String messageNotification = collectedJSON["message"]?.ToString();
							Trace.WriteLine("RESPONSE (MESSAGE 2)-> " + messageNotification);
						} catch {
						}

						// An "error" key turns even a 2xx reply into APIError_Message, which this
						// method's catch below then replaces with the connectivity message.
						String messageError = collectedJSON["error"]?.ToString();
						if (messageError != null) {
							Trace.WriteLine("got an error(2): " + messageError);
							throw new APIError_Message(messageError);
						}

						// A success status lies between 200 and 299, so this test passes whenever
						// the code gets here.
						int httpStatusCode = (int)httpResponse.StatusCode;

						if (httpStatusCode != 0) {
							
							JToken[] activations;

							// The reply must hold an "activations" key; when it is absent the
							// indexer yields null and the call throws, which the catch below
							// reports as the connectivity message.
							activations = collectedJSON["activations"].ToArray();

							int activationsSize = (activations == null) ? -1 : activations.Length;

							Trace.WriteLine(string.Format("completed: {0} Count:{1}", httpStatusCode, activations.Length));

							// Both branches return the same tuple, so an empty array yields an
							// empty list and a null message.
							if (activations != null && activationsSize > 0) {
								foreach (JToken eachJToken in activations) {
									collect.Add(new FMC_LicenseInfoRecord(eachJToken));
								}
								
								return (collect, null);
							} else {
								return (collect, null);
							}
						}
					}
					
					// Reached only when a successful reply has no content; the list is still
					// empty.
					return (collect, null);

				} catch (HttpRequestException) {
					// HttpRequestException covers connection failures. The bare catch below takes
					// every other exception, including the APIError types thrown above, and
					// returns the same message.
					Trace.WriteLine("Found an Error: Connection Error...");
					return (collect, "FMPerception can not reach the registration server.  If this is not a connectivity issue, it is almost certainly an issue with a firewall blocking the connection.  Please visit http://docs.vendor.example/ for info on adjusting your firewall.");
				} catch {
					// Records added before a failure in FMC_LicenseInfoRecord stay in the returned
					// list alongside this message.
					return (collect, "FMPerception can not reach the registration server.  If this is not a connectivity issue, it is almost certainly an issue with a firewall blocking the connection.  Please visit http://docs.vendor.example/ for info on adjusting your firewall.");
				}
			}
		}
		
		public class RequestCheckLicense {
			public string actionType;
			public string license;
			public string idProduct;
		}

		/// <summary>
		/// Looks up one license key and returns its record. It has no catch, so network errors,
		/// JSON parse errors and APIError exceptions all reach the caller.
		/// </summary>
		public async Task<FMC_LicenseInfoRecord> checkLicense(string license) {

			// Fallback result, returned only when a successful reply has no content.
			FMC_LicenseInfoRecord collect = default(FMC_LicenseInfoRecord);

			RequestCheckLicense payload = new RequestCheckLicense {
				actionType	= "checkLicense",
				license		= license,
				idProduct	= kPRODUCT_CODE_FOR_FMPERCEPTION
			};
			
			string json = await Task.Run<string>(() => {
				return JsonConvert.SerializeObject(payload);
			});
			
			// Only the action type is traced, so the license key stays out of the log.
			Trace.WriteLine("PAYLOAD - " + payload.actionType);

			StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");

			using (HttpClient httpClient = new HttpClient()) {

				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);
				
				HttpResponseMessage httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, httpContent).ConfigureAwait(false);
				
				if (!httpResponse.IsSuccessStatusCode) {
					
					int statusCode = (int)httpResponse.StatusCode;
						
					if (statusCode == -1009)
						throw new APIError_InternetOffline();
						
					if (statusCode == 404) {
						String statusMessage = httpResponse.ReasonPhrase.ToString();
						
						if (statusMessage != null) {
							
							// A 404 whose reason phrase is either this text or "Not Found" counts
							// as an invalid license here; the other request methods map only this
							// text to that error.
							if (statusMessage == "License is not valid") {
								throw new APIError_InvalidLicense();
							} else if (statusMessage == "Not Found") { 
								throw new APIError_InvalidLicense();
							} else {
								throw new APIError_Message(statusMessage);
							}
						} else {
							throw new APIError_MissingPage();
						}
					}
						
					Trace.WriteLine("ERROR JSON = " + await httpResponse.Content.ReadAsStringAsync());
						
					JObject json3 = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

					String message = json3["message"]?.ToString();
						
					if (message != null) {
						throw new APIError_Message(message);
					} else {
						throw new APIError_MissingPage();
					}						
				}

				if (httpResponse.Content != null) {
					
					String responseJson = await httpResponse.Content.ReadAsStringAsync();

					Trace.WriteLine("RESPONSE - " + responseJson);

					JObject collectedJSON = JObject.Parse(responseJson);


					try {
						String messageNotification = collectedJSON["message"]?.ToString();
						Trace.WriteLine("RESPONSE (MESSAGE 2)-> " + messageNotification);
					} catch {
						
					}

					// An "error" key makes even a 2xx reply throw APIError_Message, which here
					// reaches the caller.
					String messageError = collectedJSON["error"]?.ToString();
					if (messageError != null) {
						Trace.WriteLine("got an error(2): " + messageError);
						throw new APIError_Message(messageError);
					}

					int httpStatusCode = (int)httpResponse.StatusCode;

					// The whole reply object, not a nested key, is passed to
					// FMC_LicenseInfoRecord.
					if (httpStatusCode != 0)
						return new FMC_LicenseInfoRecord(collectedJSON);
				}
				
				return collect;
			}
		}
		
		/// <summary>
		/// Carries no idProduct, so the server receives only the action, license and identifier.
		/// </summary>
		public class RequestActivateLicense {
			public string actionType;
			public string license;
			public string identifier;
		}

		/// <summary>
		/// Activates a license for an identifier and returns the server's record. Errors map as in
		/// checkLicense, except that a 404 "Not Found" reason becomes APIError_Message rather than
		/// APIError_InvalidLicense.
		/// </summary>
		public async Task<FMC_LicenseInfoRecord> activateLicense(string license, string identifier) {

			FMC_LicenseInfoRecord collect = default(FMC_LicenseInfoRecord);

			RequestActivateLicense payload = new RequestActivateLicense {
					actionType = "activateLicense",
					license = license,
					identifier = identifier
				};

			string json = await Task.Run<string>(() => { return JsonConvert.SerializeObject(payload); });
			
			Trace.WriteLine("PAYLOAD - " + payload.actionType);

			StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
			
			using (HttpClient httpClient = new HttpClient()) {

				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);

				HttpResponseMessage httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, httpContent).ConfigureAwait(false);
				
				if (!httpResponse.IsSuccessStatusCode) {
					int statusCode = (int)httpResponse.StatusCode;
						
					if (statusCode == -1009)
						throw new APIError_InternetOffline();
						
					if (statusCode == 404) {
						String statusMessage = httpResponse.ReasonPhrase.ToString();
                        if (statusMessage != null) {
							if (statusMessage == "License is not valid") {
								throw new APIError_InvalidLicense();
							} else {
								throw new APIError_Message(statusMessage);
							}
						}
						else {
							throw new APIError_MissingPage();
						}
					}
						
                     Trace.WriteLine("ERROR JSON = " + await httpResponse.Content.ReadAsStringAsync());
						
					// A non-404 failure body must be JSON; otherwise JObject.Parse throws a
					// Json.NET reader exception to the caller.
					JObject json3 = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

					String message = json3["message"]?.ToString();
						
					if (message != null) {
						throw new APIError_Message(message);
					} else {
						throw new APIError_MissingPage();
					}
				}

				if (httpResponse.Content != null) {
					
					String responseJson = await httpResponse.Content.ReadAsStringAsync();

					Trace.WriteLine("RESPONSE - " + responseJson);

					JObject collectedJSON = JObject.Parse(responseJson);

					try {
                         String messageNotification = collectedJSON["message"]?.ToString();
						Trace.WriteLine("RESPONSE (MESSAGE 2)-> " + messageNotification);
					} catch {
					}

                     String messageError = collectedJSON["error"]?.ToString();
					if (messageError != null) {
						Trace.WriteLine("got an error(2): " + messageError);
						throw new APIError_Message(messageError);
					}

					int httpStatusCode = (int)httpResponse.StatusCode;

					if (httpStatusCode != 0)
						return new FMC_LicenseInfoRecord(collectedJSON);
				}
				
				return collect;
			}
		}
		
		/// <summary>
		/// Same shape as the activation payload; only the actionType value differs.
		/// </summary>
		public class RequestDeactivateLicense {
			public string actionType;
			public string license;
			public string identifier;
		}
		
		/// <summary>
		/// Releases a license from an identifier and returns the record the server sends back, with
		/// the same error mapping and propagation as activateLicense.
		/// </summary>
		public async Task<FMC_LicenseInfoRecord> deactivateLicense(string license, string identifier) {

			FMC_LicenseInfoRecord collect = default(FMC_LicenseInfoRecord);

			RequestDeactivateLicense payload = new RequestDeactivateLicense {
				actionType = "deactivateLicense",
				license		= license,
				identifier	= identifier
			};

			string json = await Task.Run<string>(() => { return JsonConvert.SerializeObject(payload); });
			
			StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
			
			Trace.WriteLine("PAYLOAD - " + payload.actionType);


			using (HttpClient httpClient = new HttpClient()) {

				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);

				HttpResponseMessage httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, httpContent).ConfigureAwait(false);
				
				if (!httpResponse.IsSuccessStatusCode) {
					
					int statusCode = (int)httpResponse.StatusCode;
						
					if (statusCode == -1009)
						throw new APIError_InternetOffline();
						
					if (statusCode == 404) {
						String statusMessage = httpResponse.ReasonPhrase.ToString();
						if (statusMessage != null) {
						
							if (statusMessage == "License is not valid") {
								throw new APIError_InvalidLicense();
							} else {
								throw new APIError_Message(statusMessage);
							}
						}
						else {
							throw new APIError_MissingPage();
						}
					}
						
					Trace.WriteLine("ERROR JSON = " + await httpResponse.Content.ReadAsStringAsync());
						
					JObject json3 = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

					String message = json3["message"]?.ToString();
						
					if (message != null) {
						throw new APIError_Message(message);
					} else {
						throw new APIError_MissingPage();
					}										
				}

				if (httpResponse.Content != null) {
					
					String responseJson = await httpResponse.Content.ReadAsStringAsync();

					Trace.WriteLine("RESPONSE - " + responseJson);

					JObject collectedJSON = JObject.Parse(responseJson);

					try {
						String messageNotification = collectedJSON["message"]?.ToString();
						Trace.WriteLine("RESPONSE (MESSAGE 2)-> " + messageNotification);
					} catch { }

					String messageError = collectedJSON["error"]?.ToString();
					if (messageError != null) {
						Trace.WriteLine("got an error(2): " + messageError);
						throw new APIError_Message(messageError);
					}

					int httpStatusCode = (int)httpResponse.StatusCode;

					if (httpStatusCode != 0)
						return new FMC_LicenseInfoRecord(collectedJSON);
				}
				
				return collect;
			}
		}		
		
		
		/// <summary>
		/// Sends the product code and the fixed trial email with the identifier; no license key is
		/// sent.
		/// </summary>
		public class RequestActivateTrial {
			public string actionType;
			public string identifier;
			public string idProduct;
			public string email;
		}
		
		/// <summary>
		/// Starts a trial for an identifier and returns the server's record; errors map as in
		/// activateLicense and propagate to the caller.
		/// </summary>
		public async Task<FMC_LicenseInfoRecord> activateTrial(string identifier) {
			
			FMC_LicenseInfoRecord collect = default(FMC_LicenseInfoRecord);

			RequestActivateTrial payload = new RequestActivateTrial {
				actionType	= "activateTrial",
				identifier	= identifier,
				idProduct	= kPRODUCT_CODE_FOR_FMPERCEPTION,
				email		= kTRIAL_ACTIVATION_EMAIL
			};

			string json = await Task.Run<string>(() => {
				return JsonConvert.SerializeObject(payload);
			});
			
			// The whole payload, including the identifier and the fixed email, is written to the
			// trace.
			Trace.WriteLine("PAYLOAD - " + json);

			StringContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
			
			using (HttpClient httpClient = new HttpClient()) {

				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(kAUTHORIZATION_TOKEN_FOR_ZALBEZO_API);

				HttpResponseMessage httpResponse = await httpClient.PostAsync(kBASE_URL_FOR_ZALBEZO_API, httpContent).ConfigureAwait(false);
				
				if (!httpResponse.IsSuccessStatusCode) {
					int statusCode = (int)httpResponse.StatusCode;
						
					if (statusCode == -1009)
						throw new APIError_InternetOffline();
						
					if (statusCode == 404) {
						String statusMessage = httpResponse.ReasonPhrase.ToString();
						if (statusMessage != null) {
							if (statusMessage == "License is not valid") {
								throw new APIError_InvalidLicense();
							} else {
								throw new APIError_Message(statusMessage);
							}
						}
						else {
							throw new APIError_MissingPage();
						}
					}
						
					Trace.WriteLine("ERROR JSON = " + await httpResponse.Content.ReadAsStringAsync());
						
					JObject json3 = JObject.Parse(await httpResponse.Content.ReadAsStringAsync());

					String message = json3["message"]?.ToString();
						
					if (message != null) {
						throw new APIError_Message(message);
					} else {
						throw new APIError_MissingPage();
					}										
				}

				if (httpResponse.Content != null) {
					
					String responseJson = await httpResponse.Content.ReadAsStringAsync();

					Trace.WriteLine("RESPONSE - " + responseJson);

					JObject collectedJSON = JObject.Parse(responseJson);

					try {
						String messageNotification = collectedJSON["message"]?.ToString();
						Trace.WriteLine("RESPONSE (MESSAGE 2)-> " + messageNotification);
					} catch {
						
					}

					String messageError = collectedJSON["error"]?.ToString();
					if (messageError != null) {
						Trace.WriteLine("got an error(2): " + messageError);
						throw new APIError_Message(messageError);
					}

					int httpStatusCode = (int)httpResponse.StatusCode;

					// The record is built from the whole reply; a successful reply with no content
					// returns the default value set above.
					if (httpStatusCode != 0)
						return new FMC_LicenseInfoRecord(collectedJSON);
				}
				
				return collect;
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Exception types that report API failures. Only APIError_Message carries text, which it
	/// passes to Exception.Message; the rest are told apart by type alone.
	/// </summary>
	class APIError_Unknown : Exception {	public APIError_Unknown() { }}
	class APIError_InternetOffline : Exception { public APIError_InternetOffline() { }}
	class APIError_MissingPage : Exception { public APIError_MissingPage() { }}
	class APIError_NoAvailableActivations : Exception { public APIError_NoAvailableActivations() { }}
	class APIError_ExpiredLicense : Exception { public APIError_ExpiredLicense() { }}
	class APIError_InvalidLicense : Exception { public APIError_InvalidLicense() { }}
	class APIError_Message : Exception { public APIError_Message(string message) : base(message) { } }

}
