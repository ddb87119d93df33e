using System;
using System.Collections.Generic;
using SelriLia;
using ValneZa.CollageWeb;

namespace MELROZO.SharedCode
{
    static partial class LicenseInfo
    {
        /// <summary>
        /// The writable licence interface. It adds overrides and refresh to the read-only queries.
        /// </summary>
        public interface I : LicenseInfo.IRO
        {
            void SetIsEnabledOverrides(IDictionary<Feature,  Feature.Info.I> iIsEnabledOverrides);
            void RefreshLicenseData();
        }

        /// <summary>
        /// The read-only queries. A result may come from overrides or cached key checks until a
        /// refresh.
        /// </summary>
        public interface IRO
        {
            LicenseInfo.Response.IsEnabled.I IsEnabled(IEnumerable<LicenseInfo.Feature> featureList);
            bool IsEnabled(LicenseInfo.Feature product);
            MessageLocalized.I GetLicenseWarningMessageFor(LicenseInfo.Feature featureId);
            LicenseInfo.Response.DateChecking.I IsADateAssociatedWithAnyOf(IEnumerable<Feature> dateCheckingList);
            DateTime GetExpirationDateFor( LicenseInfo.Feature verityCore );

            DateTime GetExpirationDateFor(LicenseInfo.Feature iFeature, out bool oIsPerpetual);
            bool TryGetWebCredentials(out Credential.I ioCredential);
            PhoneHomeData.I GetPhoneHomeInfo();
        }
    }
}
