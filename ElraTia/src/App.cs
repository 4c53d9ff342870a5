/*
 * Holds process-wide static state: the platform, version, storage paths and the signed-in user's
 * details. It also holds a Unity container that maps service and gateway interfaces to their
 * implementations once Initialize runs.
 */
using Unity;
using ElraTia.Services;
using ElraTia.Services.Interfaces;
using ElraTia.Gateways;
using ElraTia.Gateways.Interfaces;

namespace ElraTia
{
    public class App
    {
        public static UnityContainer Container { get; set; }

        public static Enums.EnumOSType OSType { get; set; }

        public static string VersionCode { get; set; }

        public static string DatabasePath { get; set; }

        public static string VideoPath { get; set; }

        public static string PicturePath { get; set; }

        public static string FileName { get; set; }

        public static string UserName { get; set; }

        public static string FirstName { get; set; }

        public static string LastName { get; set; }

        public static string FullName { get; set; }

        public static string Email { get; set; }

        public static long UserId { get; set; }

        public static string Token { get; set; }

        public static int UserTypeId { get; set; }

        public static int BranchId { get; set; }

        public static int CategoryId { get; set; }

        /// <summary>
        /// Call Initialize before reading Container, which stays null until then. Calling it again
        /// builds a new container and drops any registrations made on the old one.
        /// </summary>
        public static void Initialize(Enums.EnumOSType osType, string versionCode)
        {
            OSType = osType;
            VersionCode = versionCode;
            Container = new UnityContainer();
            // Without a lifetime manager Unity registers a transient mapping, so each resolve of
            // IUserService returns a new UserService.
            Container.RegisterType<IUserService, UserService>();
            Container.RegisterType<IUploadGateway, UploadGateway>();
        }
    }
}
