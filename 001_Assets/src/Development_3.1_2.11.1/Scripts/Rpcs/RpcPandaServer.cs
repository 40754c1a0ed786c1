/*
 * Logs a device in with the lobby server and turns the reply into a SocialApplication.
 * RpcPandaServer.socialAuthentication builds form parameters, signs the first two, posts them to
 * the social/application endpoint through a JSON HTTP client, and reads the parsed reply field by
 * field. RpcPandaServerContext wraps that callback API in a WaitForSignal, so a coroutine can
 * yield on it and then read the reply or the error. A null JSON reply is retried once, using the
 * instance-wide _retry flag, before the caller's error callback gets bad_answer. Transport
 * failures reach the same callback as their int code formatted to text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data;
using Data.Server;
using Data.Settings;
using Platform;
using Platform.Storage;
using Server.Auxiliary;

namespace Server.Rpc
{
	/// <summary>
	/// Result of a successful social authentication, built from the parsed JSON reply; the fields
	/// that are read only when their path is non-null keep their default values otherwise.
	/// </summary>
	public class SocialApplication
	{
		public long userId;
		public string auth;
		public string bundlePart;
		/// <summary>
		/// Both offsets come from the top-level gmt_offset_server and gmt_offset_client fields, in
		/// seconds, and are TimeSpan.Zero when the field cannot be parsed.
		/// </summary>
		public TimeSpan gmtOffsetServer;
		public TimeSpan gmtOffsetClient;
		public Dictionary<string, object> overrideCfg;
		public string abTestDictUri;
		public string abTestPrefix;
		public int sessionNumber;
		public int paidType;
		public string userCountry;
		/// <summary>
		/// regdate and nowdate hold the raw JSON values without conversion, so readers must handle
		/// whatever type the parser produced.
		/// </summary>
		public object regdate;
		public object nowdate;
		public bool subscriptionAvailable;
		public bool usePandaHelp;
		public bool survival_user;
		public string partner;
		public string login_partner;
		public int dataRewrite;
		public string version;
		/// <summary>
		/// Set only when ban.expired_at is boxed as an Int32; otherwise it stays 0.
		/// </summary>
		public long banExpireAt;
		public bool banIsPermanent;
		public string banReason;
		public string user_locale;
	}

	public class ConnectionParameters
	{
		public Data.Settings.PiratesServerSettings.Configuration configuration;
		public string configurationName;
	}

	/// <summary>
	/// Coroutine-facing wrapper around IRpcPandaServer that stores the outcome of the last call in
	/// its properties.
	/// </summary>
	public class RpcPandaServerContext : IRpcPandaServerContext
	{
		private readonly IRpcPandaServer _rpcPanda;

		public RpcPandaServerContext(IRpcPandaServer rpcPanda)
		{
			_rpcPanda = rpcPanda;
		}

		public SocialApplication socialApplicationReply { get; private set; }
		public FrontServerParameters frontServerParameters { get; private set; }
		public ConnectionParameters connectionParameters { get; private set; }
		public string bundlePart { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// Derived from error, so it goes back to false once the next call clears error.
		/// </summary>
		public bool isError { get { return !string.IsNullOrEmpty(error); } }

		/// <summary>
		/// Clears the previous error, starts the request and returns a signal that completes on
		/// either reply or failure. After it completes, check isError before using
		/// socialApplicationReply, which is not cleared and may still hold an earlier reply.
		/// </summary>
		public ICoroutineInstruction socialAuthentication(PandaRegistrationContext data)
		{
			var signal = new WaitForSignal();
			error = null;
			_rpcPanda.socialAuthentication(data, reply =>
				{
					socialApplicationReply = reply;
					signal.signal();
				},
				error =>
				{
					// The lambda parameter shadows the property, so this.error is needed to store
					// the message.
					this.error = error;
					signal.signal();
				});
			return signal;
		}

		/// <summary>
		/// Same flow as the overload above, but it also forwards the outcome to the caller's
		/// callbacks before raising the signal.
		/// </summary>
		public ICoroutineInstruction socialAuthentication(PandaRegistrationContext data, Action<SocialApplication> result, Action<string> error)
		{
			var signal = new WaitForSignal();
			this.error = null;
			_rpcPanda.socialAuthentication(data, reply => { socialApplicationReply = reply; result(reply); signal.signal(); },
				e => { this.error = e; error(e); signal.signal(); });
			return signal;
		}
	}

	public class RpcPandaServer : IRpcPandaServer
	{
		private const string LogTag = "RpcPandaServer";

		/// <summary>
		/// Appended after the sorted parameters in calculateSignature before hashing.
		/// </summary>
		private const string Signature = "SIGNATURE_KEY_PLACEHOLDER";
		private readonly string[] ConfigurationRequiredFields = { "lobbyServer", "resourceRevisions", "resourceChecksums" };
		private const string UrlSocialApplication = "social/application";
		private const string UrlGetBundlePart = "get_bundle_part";
		private const string HttpError = "{0}";

		private readonly ILog _log;
		private readonly ISmartFactory<IJsonHttpClient> _httpClientFactory;
		private readonly IPlatformStuff _platform;
		private readonly IGameSettings _gameSettings;
		private readonly ISettings _settings;
		/// <summary>
		/// Set after a first null reply, so a second null reply fails instead of retrying again.
		/// Reset on success or final failure. Shared by every call made on this instance.
		/// </summary>
		private bool _retry;

		public RpcPandaServer(ILog log,
			ISmartFactory<IJsonHttpClient> httpClientFactory,
			IPlatformStuff platform,
			IGameSettings gameSettings,
			ISettings settings)
		{
			_log = log;
			_httpClientFactory = httpClientFactory;
			_platform = platform;
			_gameSettings = gameSettings;
			_settings = settings;
		}

        public void socialAuthentication(PandaRegistrationContext data, Action<SocialApplication> onDone, Action<string> onError)
        {
			// Only md_id and md_name exist when sig is computed, so the signature covers just
			// these two; every parameter added afterwards is sent unsigned.
			var parameters = new Dictionary<string, string>
            {
                {"md_id", data.id},
                {"md_name", string.Empty},
            };

            parameters.Add("sig", calculateSignature(parameters, Signature));
            parameters.Add("device", _platform.getDeviceId());
			parameters.Add("locale", _platform.getCurrentLocale());
			parameters.Add("env", data.environment);
            parameters.Add("device_id_saved", "1");

            // A push token equal to error in any letter case is treated as absent and not sent.
            if (!string.IsNullOrEmpty(data.pushToken) && data.pushToken.ToLower() != "error")
            {
                parameters.Add("push_token", data.pushToken);
            }

            // The server always receives a partner value; an empty one is sent as unknown.
            string partner = string.IsNullOrEmpty(data.partner) ? "unknown" : data.partner;
            parameters.Add("partner", partner);

            if (!string.IsNullOrEmpty(data.deviceModel))
            {
                parameters.Add("device_model", data.deviceModel);
            }

            // The Game Center and Play Services blocks are independent; when both tokens are set,
            // both sets of fields are sent with the same socialId.
            if (!string.IsNullOrEmpty(data.gameCenterAuthToken))
            {
                parameters.Add("gc_id", data.socialId);
                parameters.Add("gc_token", data.gameCenterAuthToken);
                parameters.Add("gc_nickname", data.socialNickname ?? string.Empty);
            }

            if (!string.IsNullOrEmpty(data.playServicesAuthToken))
            {
                parameters.Add("google_id", data.socialId);
                parameters.Add("google_name", data.socialNickname ?? string.Empty);
                parameters.Add("google_token", data.playServicesAuthToken);
            }

			if (!string.IsNullOrEmpty(data.clientUTC0Offset))
            {
                parameters.Add("client_time_offset", data.clientUTC0Offset);
            }

			if (!string.IsNullOrEmpty(data.appsFlyerId))
			{
				parameters.Add("appsflyer_id", data.appsFlyerId);
			}
			

			if (!string.IsNullOrEmpty(data.version))
			{
				parameters.Add("version", data.version);
			}

			// An explicit data.url overrides the lobby server from settings; the endpoint path is
			// appended to whichever is used.
			string url = FileUtility.appendToPath(string.IsNullOrEmpty(data.url) ? _settings.serverConfiguration.lobbyServer : data.url,  UrlSocialApplication);
			_log.LogFormat(LogTag, "Social authentication: {0}", url);

            // A new client is created for each request, including the retry.
            var client = _httpClientFactory.create() as IJsonHttpClient;
            client.post(url, parameters, parsedJson =>
            {
                if (parsedJson == null)
                {
					// A null parsed reply is treated as a bad answer. The first one re-sends the
					// same data through the whole method; the second one reports bad_answer.
					if (!_retry)
					{
                        _retry = true;
	                    socialAuthentication(data, onDone, onError);
					}
	                else
	                {
		                _retry = false;
						onError("bad_answer");
					}
                    return;
                }

				// Any non-null reply clears the retry state, so the next request again gets one
				// retry.
				_retry = false;

                // social.user.id and user.data_rewrite must be present with numeric text, since
                // their values are converted with ToString and then parsed.
                var application = new SocialApplication()
                {
                    auth = parsedJson.firstByPath<string>("social.AUTH"),
                    userId = long.Parse(parsedJson.firstByPath("social.user.id").ToString()),
                    bundlePart = parsedJson.firstByPath<string>("social.user.bundle_part"),
                    gmtOffsetServer = parseOffset(parsedJson, "gmt_offset_server"),
                    gmtOffsetClient = parseOffset(parsedJson, "gmt_offset_client"),
                    overrideCfg = parsedJson.firstByPath<Dictionary<string,object>>("social.user.overrideCfg"),
                    abTestDictUri = parsedJson.firstByPath<string>("ab_test.dict_uri"),
                    abTestPrefix = parsedJson.firstByPath<string>("ab_test.prefix"),
                    dataRewrite = int.Parse(parsedJson.firstByPath("user.data_rewrite").ToString())
                };

				var settingsRemote = _gameSettings.remote;

                if (parsedJson.firstByPath("session_number")!=null){
                    // The (int) unboxing needs the parser to have produced an Int32; a boxed long
                    // or a string here throws.
                    application.sessionNumber = (int)parsedJson.firstByPath("session_number");
                }

                if (parsedJson.firstByPath("user.country") != null)
                {
                    application.userCountry = parsedJson.firstByPath("user.country") as string; 
                }

                if (parsedJson.firstByPath("social.device.regdate") != null)
                {
                    application.regdate = parsedJson.firstByPath("social.device.regdate");
                }

                if (parsedJson.firstByPath("now") != null)
                {
                    application.nowdate = parsedJson.firstByPath("now");
                }

                if (parsedJson.firstByPath("social.user.partner") != null)
                {
                    application.partner = parsedJson.firstByPath("social.user.partner") as string;
                }

                if (parsedJson.firstByPath("social.user.login_partner") != null)
                {
                    application.login_partner = parsedJson.firstByPath("social.user.login_partner") as string;
                }

                if (parsedJson.firstByPath("client_version") != null)
                {
					application.version = parsedJson.firstByPath("client_version") as string;
                }

				if (parsedJson.firstByPath("subscription_available") != null)
				{
					// The cast throws for any value that is not a boxed int, and the catch turns
					// that into false; for example 1 gives true, 2 gives false and the string "1"
					// gives false.
					try
					{
						application.subscriptionAvailable = (int)parsedJson.firstByPath("subscription_available") == 1;
					}
					catch
					{
						application.subscriptionAvailable = false;
					}
				}

				if (parsedJson.firstByPath("survival_user") != null)
				{
					try
					{
						application.survival_user = (int)parsedJson.firstByPath("survival_user") == 1;
					}
					catch
					{
						application.survival_user = false;
					}
				}
				
				if (parsedJson.firstByPath("use_panda_help") != null)
				{
					try
					{
						application.usePandaHelp = (int)parsedJson.firstByPath("use_panda_help") == 1;
					}
					catch
					{
						application.usePandaHelp = false;
					}
				}

                if (parsedJson.firstByPath("paid_type") != null)
                {
                    object tmp_type = parsedJson.firstByPath("paid_type");
                    // paid_type accepts either a number or numeric text; for example 3 and "3"
                    // both give 3.
                    if (tmp_type is System.Int32)
                        application.paidType = (int)tmp_type;
                    else
                        application.paidType = int.Parse(tmp_type as string);
                }
                
				// Ban fields are read only when present; expired_at and is_permanent must be boxed
				// Int32 values to count.
				object firstValuePath = parsedJson.firstByPath("ban.expired_at");
				if (firstValuePath != null && firstValuePath is Int32)
				{
					application.banExpireAt = (Int32)firstValuePath;
				}

				firstValuePath = parsedJson.firstByPath("ban.is_permanent");
				if (firstValuePath != null && firstValuePath is Int32)
				{
					// Any nonzero value means permanent; for example 2 gives true and 0 gives
					// false.
					application.banIsPermanent = !((Int32)firstValuePath == 0);
				}

				firstValuePath = parsedJson.firstByPath("ban.reason");
				if (firstValuePath != null)
				{
					application.banReason = firstValuePath as string;
				}

                if (parsedJson.firstByPath("user_locale") != null)
				{
					application.user_locale = parsedJson.firstByPath("user_locale") as string;
				}

                onDone(application);
			}, httpError(onError));
        }

		/// <summary>
		/// Reads a top-level field, parses its text as whole seconds and returns it as a TimeSpan;
		/// for example 10800 becomes 3 hours. When the field is missing, null or not an integer, it
		/// logs an error and returns a zero TimeSpan.
		/// </summary>
		private TimeSpan parseOffset(Dictionary<string,object> parsedJson, string fieldName)
		{
			object offsetField;
			int offset;
			if (parsedJson.tryGetValue(fieldName, out offsetField) && offsetField!=null && int.TryParse(offsetField.ToString(),out offset))
			{
				return TimeSpan.FromSeconds(offset);
			}
			_log.LogErrorFormat(LogTag, "failed to parse '{0}' field",fieldName);
			return default(TimeSpan);
		}

		/// <summary>
		/// На вход любой идеоматический коллекцией или сортированная по ключам
		/// </summary>
        public string calculateSignature(IDictionary<string, string> parameters, string ckey)
        {
            // Sorts a copy of the pairs by key with string.Compare, joins them as key=value with
            // no separators, appends ckey and hashes the result with Utils.MD5. For example, md_id
            // 42 and an empty md_name give md_id=42md_name= followed by the key.
            var pairs = parameters.ToArray();
            Array.Sort(pairs, (x, y) => string.Compare(x.Key, y.Key));
            var stringPrepare_tmp = string.Empty;
            foreach (var pair in pairs)
            {
                stringPrepare_tmp += pair.Key + "=" + pair.Value;
            }
            var stringPrepare = stringPrepare_tmp + ckey;
            return Utils.MD5(stringPrepare);
        }

        private static Action<int> httpError(Action<string> onError)
        {
            // Turns the int error code into the error text; for example, 500 becomes "500".
            return errorCode => onError(string.Format(HttpError, errorCode));
        }

	}
}
