/*
 * Supplies fixed settings as static read-only properties: a minimum video size, the local upload
 * database file name, policy page links and web-service base addresses.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Http;
using Newtonsoft.Json;

namespace ElraTia.Includes.Classes
{
    public class Config
    {
        public static float MinimumVideoSize
        {
            get{ return 16.25f; }
        }
        public static string UploadDatabase { get { return "Upload.db"; } }

        public static string PRIVACY_POLICY_URL { get { return "https://company.example/policies/#privacypolicy"; } }
        public static string TERMS_OF_SERVICE_URL { get { return "https://company.example/policies/#termsofservice"; } }

		/// <summary>
		/// Each web-service address reads its environment variable on every access, so a value set
		/// at runtime applies on the next read. The built-in address is used only when the variable
		/// is missing; a variable set to an empty string returns that empty string.
		/// </summary>
		public static string AMBASSADOR_WS_URL { get { return System.Environment.GetEnvironmentVariable("AMBASSADOR_WS_URL") ?? "https://ambassadorws.company.example/api/v2"; } }
        public static string RALLATIX_WS_URL { get { return System.Environment.GetEnvironmentVariable("RALLATIX_WS_URL") ?? "https://rallatixws.company.example/api"; } }

        //Standard upload URL
        public static string RALLATIX_WS_UPLOAD_URL { get { return System.Environment.GetEnvironmentVariable("RALLATIX_WS_UPLOAD_URL") ?? "https://rallatixws.company.example/standardUploads/"; } }

        //Resumable upload URL
        public static string RALLATIX_WS_RESUMABLE_UPLOAD_URL { get { return System.Environment.GetEnvironmentVariable("RALLATIX_WS_RESUMABLE_UPLOAD_URL") ?? "https://rallatixws.company.example/uploads/"; } }
    }
}
