/*
 * Holds the registry paths and value names the tools read, a metrics endpoint that the registry
 * can override, a default timeout, and strings for certificate pinning. Each registry location is
 * built by concatenation from one private base path, and the VDI path is nested under the NorvaVia
 * path. Only MetricsEndpoint does real work when read: it queries the current-user hive, then the
 * local-machine hive, and falls back to a built-in address. The pinning fields are assigned once,
 * when the type is initialized.
 */
namespace Milaren.Utilities
{
    /// <summary>
    /// The class keeps no state. The expression-bodied properties are evaluated again on each
    /// access, so every read of a location builds a new string, and every read of MetricsEndpoint
    /// queries the registry again.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The path is relative and names no hive, so the caller picks the hive when reading it.
        /// Changing it moves all three location properties below together, for example
        /// Software\Milaren\NorvaVia\VDI for the VDI location.
        /// </summary>
        private const string MilarenBaseRegistryLocation = @"Software\Milaren";

        /// <returns>
        /// The subkey path in the user account hive of the HKEY_CURRENT_USER registry hive.
        /// </returns>
        public static string MilarenToolsRegistryLocation => MilarenBaseRegistryLocation + @"\Milaren Tools";

        /// <returns>
        /// The subkey path in the user account hive of the HKEY_CURRENT_USER registry hive.
        /// </returns>
        public static string NorvaViaRegistryLocation => MilarenBaseRegistryLocation + @"\NorvaVia";

        /// <returns>
        /// The subkey path in the user account hive of the HKEY_CURRENT_USER registry hive.
        /// </returns>
        public static string NorvaViaVDIRegistryLocation => NorvaViaRegistryLocation + @"\VDI";

        /// <returns>
        /// The name of the matching registry key in the MilarenToolsRegistryLocation subkey.
        /// </returns>
        public static string InstallationIdRegistryKey => "InstallationId";

        /// <returns>
        /// The name of the matching registry key in the MilarenToolsRegistryLocation subkey.
        /// </returns>
        public static string ProcessFileTimeOutKey => "ProcessFileTimeOut";

        /// <returns>
        /// The name of the matching registry key in the MilarenToolsRegistryLocation subkey.
        /// </returns>
        public static string DebugLoggingKey => "DebugLogging";

        /// <returns>
        /// The name of the matching registry key in the MilarenToolsRegistryLocation subkey.
        /// </returns>
        public static string EnvironmentRegistryKey => "Environment";

        /// <returns>
        /// The endpoint URL forLogging Metrics.
        /// </returns>
        public static string MetricsEndpoint => GetMetricsEndpointSetting() ?? "https://client-log.example/index.php?rm=milaren_gen204_json_record";

        /// <returns>
        /// The name of the registry value in the MilarenToolsRegistryLocation subkey (current user, else local machine)
        /// that points MetricsEndpoint elsewhere.
        /// </returns>
        public static string MetricsEndpointRegistryKey => "MetricsEndpoint";

        /// <summary>
        /// Returns null when neither hive yields a value, which lets the ?? in MetricsEndpoint
        /// substitute the built-in address.
        /// </summary>
        private static string GetMetricsEndpointSetting()
        {
            // The utility is bound to the current-user hive, so the first GetValue call reads
            // there, and the second has to name LocalMachine explicitly.
            var registryUtilities = new Util.RegistryUtilities(Microsoft.Win32.RegistryHive.CurrentUser);
            // The || short-circuits, so when the current-user read returns true the local-machine
            // read is skipped and the current-user value wins. If a call returns true with an
            // empty string, that empty string is returned rather than null, and the default
            // address is not used.
            return registryUtilities.GetValue(MilarenToolsRegistryLocation, MetricsEndpointRegistryKey, out string endpoint) ||
                registryUtilities.GetValue(MilarenToolsRegistryLocation, MetricsEndpointRegistryKey, out endpoint, Microsoft.Win32.RegistryHive.LocalMachine)
                ? endpoint : null;
        }

        /// <summary>
        /// The value is a count of seconds, not milliseconds, so a caller has to convert it before
        /// passing it to an API that takes milliseconds.
        /// </summary>
        public static int DefaultFileCopyTimeoutSeconds => 60;

        /// <summary>
        /// This is only a value name. Unlike the names above, its comment-free declaration does not
        /// say which subkey holds it.
        /// </summary>
        public static string FedRampModeRegistryKey => "FedRampMode";

        #region Cert pinning info
        /// <summary>
        /// Each key is a hexadecimal string built by concatenating literal pieces once, when the
        /// type is initialized. Comparisons against it depend on the exact characters, so splitting
        /// the pieces differently is harmless, but changing, adding or dropping any character is
        /// not.
        /// </summary>
        public static string MILAREN_CERTIFICATE_PUBLIC_KEY = "3082020A0282020100E1221B655922BEB635F95146E1A318DADE5CFEA7CEC305848A92C198AF35167" 
                                                + "784323A219489932F80C6C68FDB96744BE1C8C5C255A00E7C248514E09E50B2F6C165181833A579205FAC40148C11B2730" 
                                                + "1FAD48554392922444DF2773304E7B861AC03B2AF813428A56F7ABC69727B509321CA0DEFB11897982E8AC78DA004AC0E" 
                                                + "575B6AEABB38074C4A8E06427AB2C85DA681B49F1E42D1E7512CECFA85FD69B12EC0B2915E062005B672B0EDA0F1356CE0" 
                                                + "8FA8B753F84CFA438B95E97741C2728AD6B94734832718BC9B9B7B5BA07A292895A5956B755608095453874BB4E6C006B0" 
                                                + "72124F05B28AE65BFA4E7B06FA3A2EFDE982F1FCA7401ECC1ECDF12745F0FAE06EA49D0CE3857305D85F334565E6EDB317" 
                                                + "D2FE8AD5B4AE90B7E2264BA9097B6B20696FE03AC7CFC2E9343BDFEB9986C67E8C1DACEB87B901884295240FFB63942EC42" 
                                                + "01EB31F12E569F2CB0780EC0F5463D1E3173F102ABB53C032565AB763C6647C8E40B92C76858BB072966954549343CFE334" 
                                                + "74A341A55B8395B73356D9341CDAEFA01A09D42115A1DE2B964DA43C4C8FF7B48417EB03E489BB9A6EE5CB8542D9ACE8D" 
                                                + "9999C0005A68B855D2D0DB792644AE5F783FB0080C0EA19B08C327984306ACB562796F363516BB951BC1D9163DD751E7D" 
                                                + "492E2FB2041F4AF1CD62DCA710623D239ED6B5B5146DEBEB3F2CD227F7875B5442D79F865DED34E50203010001";

        /// <summary>
        /// This is a second pinned value held in the same hexadecimal form. Replacing the primary
        /// key does not update it.
        /// </summary>
        public static string MILAREN_CERTIFICATE_BACKUP_PUBLIC_KEY = "3082018A0282018100A7470FB6EF34253710383A7B1CB78ACC1005343932758FB36"
                                                + "FC7535ED9FFBE8A790C9E7D0A71E6FC4E57631C166F68089CC9A0E4BD13A57C5C910E11F0F3AA196F05C527A82D38A910D" 
                                                + "0F93BEB0171B6AFE6473F700F9F4B29982EF93D5CD26C40E8A34D4116916E5853B43F888410A866E2E6A3EFA14BAA6B3C3" 
                                                + "CD4008B1A718AD8989DD02CBB0ED2224BE77156C0944598A12A2662D993A7E8C0024971412CAE66323EF219952035F61DB1" 
                                                + "3FF50E5F26A6A0905ACDF422F1893A5B1236AAD71E574D746786AF72B656FB6018370817E216CB3BB0DC3DDBCB996A50E42" 
                                                + "E17DF867B7AFCFC2720EB6192D3FD26EA68AE7ACC8FB86E1578ED0F747FCA75ECB8554ADEC4556226B6DF94487B3AB3F76" 
                                                + "DA6D702B6BF625338F7C06C8443E94C946DB26A42AED5A13CCF8D88BA02126CF7F17184EF0EF650BE266E9428FB42B6282E" 
                                                + "253D816E3C5A11706C54A9A0B2C6AAE59636FBECAF74A8AADF254D88941B6899BA86A54066CD20774355A273753C7A035B" 
                                                + "ACE9B89D65EADDC7E7403ACB860C090203010001";

        /// <summary>
        /// This is written in the same hexadecimal form as the two keys above, so the same rules
        /// about exact characters apply.
        /// </summary>
        public static string MICROSOFT_ROOT_2020_PUBLIC_KEY = "3082020A0282020100B3912A07830667FD9E9DE0C7C0B7A4E642047F0FA6DB5FFBD"
                                                + "55AD745A0FB770BF080F3A66D5A4D7953D8A08684574520C7A254FBC7A2BF8AC76E35F3A215C42F4EE34A8596490DFFBE99" 
                                                + "D814F6BC2707EE429B2BF50B9206E4FD691365A89172F29884EB833D0EE4D771124821CB0DEDF64749B79BF9C9C717B6844" 
                                                + "FFFB8AC9AD773674985E386BD3740D02586D4DEB5C26D626AD5A978BC2D6F49F9E56C1414FD14C7D3651637DECB6EBC5E298" 
                                                + "DFD629B152CD605E6B9893233A362C7D7D6526708C42EF4562B9E0B87CCECA7B4A6AAEB05CD1957A53A0B04271C91679E2D6" 
                                                + "22D2F1EBEDAC020CB0419CA33FB89BE98E272A07235BE79E19C836FE46D176F90F33D008675388ED0E0499ABBDBD3F830CA" 
                                                + "D55788684D72D3BF6D7F71D8FDBD0DAE926448B75B6F7926B5CD9B952184D1EF0F323D7B578CF345074C7CE05E180E35768" 
                                                + "B6D9ECB3674AB05F8E0735D3256946797250AC6353D9497E7C1448B80FDC1F8F47419E530F606FB21573E061C8B6B158627" 
                                                + "497B8293CA59E87547E83F38F4C75379A0B6B4E25C51EFBD5F38C113E6780C955A2EC5405928CC0F24C0ECBA0977239938A6" 
                                                + "B61CDAC7BA20B6D737D87F37AF08E33B71DB6E731B7D9972B0E486335974B516007B506DC68613DAFDC439823D24009A60D" 
                                                + "ABA94C005512C34AC50991387BBB30580B24D30025CB826835DB46373EFAE23954F6028BE37D55BA50203010001";

        /// <summary>
        /// This is an object identifier in dotted-decimal form, kept as a string. Any comparison
        /// against it has to match the whole dotted text exactly.
        /// </summary>
        public static string MILAREN_TRUSTED_SIGNING_SUBSCRIBER_EKU = "1.3.6.1.4.1.311.97.983877852.980922460.595172631.659317244";
        /// <summary>
        /// This is a shorter dotted identifier in the same form. It is a separate value, not a
        /// prefix used to match the identifier above.
        /// </summary>
        public static string PUBLIC_TRUST_IDENTITY_VALIDATION_EKU = "1.3.6.1.4.1.311.97.1.0";
        #endregion
    }
}
