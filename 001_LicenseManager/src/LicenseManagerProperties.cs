/*
 * Holds the application's persisted settings as one shared profile built on
 * AbstractPropertiesProfile. getInstance builds it on first use through initialize, which
 * constructs the defaults and then replaces them with whatever load returns for settings.prop.
 * That file sits in a settings folder under the registration user path, and the folder is created
 * when missing. The reply-email directory is guarded by a ValueChanging handler that rejects any
 * path FileUtil.checkDestination does not accept.
 */
using PropertiesManagerNS;
using EnvironmentVariables;
using System.IO;

using TELVOTRORegistrationUtil;
namespace LicenseManager
{
    public class LicenseManagerProperties : AbstractPropertiesProfile
    {
        /// <summary>
        /// The initializer gives an empty path, which the constructor then replaces with
        /// Util.getEmailsPath().
        /// </summary>
        [CollectionProperty("Reply Emails")]
        DirectoryProperty emailFolder = new DirectoryProperty("", "Reply Emails Location", "Specifies the location of the reply emails.\nIt is wise to use a shared location like Dropbox for that purpose.");

        [CollectionProperty("General", "01_General")]
        public BoolProperty showUpdateMessage = new BoolProperty(true, "Check for Updates on Startup", "Automatically check for new updates on startup of Spectronaut.");


        static LicenseManagerProperties instance = null;

        /// <summary>
        /// The default path is set before the ValueChanging handler is attached, so that first
        /// value is not run through the destination check.
        /// </summary>
        public LicenseManagerProperties()
        {
            editable.set(true);
            emailFolder.set(TELVOTRORegistrationUtil.Util.getEmailsPath());
            emailFolder.ValueChanging += emailFolder_ValueChanging;
        }

        /// <summary>
        /// Only the first call reads from disk; later calls return the same object.
        /// </summary>
        public static LicenseManagerProperties getInstance()
        {
            if (instance == null)
                initialize();
            return instance;
        }

        protected override void init()
        {
            
        }


        public override void OnFinishedLoading()
        {
            
        }

        private void emailFolder_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            string s = e.newValue.ToString();
            // Setting Cancel when the check fails keeps the previous folder value.
            e.Cancel = !FileUtil.checkDestination(s, true);
        }


        public override string getName()
        {
            return "Properties";
        }

        public static SoftwareVersionType SOFTWAREVERSION
        {
            get
            {
                return SoftwareVersionType.Spectronaut;
            }
        }

        protected override SoftwareVersionType getSoftwareVersion()
        {
            return SOFTWAREVERSION;
        }

        private static readonly string FILEFILTER = "Executables (*.exe)|*.exe|All files (*.*)|*.*";


        public override string defaultDestination()
        {
            // Calling doGetSchemasDir here also creates the settings folder if it does not exist
            // yet.
            return doGetSchemasDir() + "/settings.prop";
        }

        /// <summary>
        /// Returns the current folder. After construction, only paths that passed the destination
        /// check can be stored here.
        /// </summary>
        public string getReplayEmailFolder()
        {
            return emailFolder.get();
        }

        protected static void initialize()
        {
            instance = new LicenseManagerProperties();
            // When load yields null, the freshly constructed defaults stay as the instance.
            LicenseManagerProperties tmp = (LicenseManagerProperties) LicenseManagerProperties.load(instance.defaultDestination());
            if (tmp != null)
                instance = tmp;
        }



        public override bool allowUserSchemas()
        {
            return false;
        }

        protected override string doGetSchemasDir()
        {
            string res = TELVOTRORegistrationUtil.Util.getRegUserPath();
            res += "/settings";
            if (!Directory.Exists(res))
                Directory.CreateDirectory(res);
            return res;
        }

    }
}
