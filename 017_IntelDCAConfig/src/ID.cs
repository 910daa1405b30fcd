/*
 * Holds install identity strings as mutable static fields, which Folders reads during its own
 * initialization to build paths.
 */
namespace Intel.DCA.Config
{
    public class ID
    {
        public static string CUSTOM_INSTALL_STRING = @"QUEENCREEK";
        public static string CUSTOM_TID_STRING = "YOUR-TID-GUID";

        public static string CUSTOM_INSTALL_NAME = @"Intel(R) Computing Improvement Program";
        public static string CUSTOM_UPDATE_ASSET_ID = @"YOUR-UPDATE-ASSET-GUID";
        public static string UPLOADER_FOLDER_NAME = @"Updater";


        public static string CUSTOM_TID_STRING_TEST = @"YOUR-TEST-TID-GUID";
        public static string DefaultTestKeyName = "fortest";

        /// <summary>
        /// Computed once, giving _QUEENCREEK; reassigning the install string later leaves this
        /// value unchanged.
        /// </summary>
        public static string CUSTOM_BUILD_SVC_STRING = @"_" + CUSTOM_INSTALL_STRING; //添加一个下划线用来区分不同机器上的安装和服务

    }
}
