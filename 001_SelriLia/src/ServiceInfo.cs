/*
 * Packages the contact addresses and email text used to ask for help with a license, as an object
 * that exposes only getters through ServiceInfo.I. CreateSelteVoServiceInfo fills in the fixed
 * addresses, builds a subject that ends with the given key ID, and supplies the body text. The
 * optional expiration date is stored as given and is formatted only when ExpirationDateForFeature
 * is read.
 */
namespace SelriLia {
  /// <summary>
  /// This static class contains all of the information that is needed to
  /// ask for help. Read only class.
  /// </summary>
  public static partial class ServiceInfo {
    public const string SELTEVO_SUPPORT_EMAIL = "support@vendor.example";

    #region Exposed methods

    /// <summary>
    /// The subject and body use URL-style percent encoding (%20 for a space, %0A for a line break).
    /// iKeyId is appended unencoded, so any spaces or symbols in it end up in the subject as they
    /// are.
    /// </summary>
    public static ServiceInfo.I CreateSelteVoServiceInfo(
        System.DateTime? iExpirationDateToUse, string iKeyId) {
      System.Text.StringBuilder emailSubject = new System.Text.StringBuilder();
      emailSubject.Append(
          "Verity%20License%20Expiration" +
          "%20-%20Key%20ID:%20");
      emailSubject.Append(iKeyId);

      return new ServiceInfo.Concrete(
          "licensing@vendor.example",
          SELTEVO_SUPPORT_EMAIL,
          "sales@vendor.example",
          emailSubject.ToString(),
          "%0A%0A%0A*******************************************%0AThe%20" +
          "associated%20Verity%20license%20expires%20on%20",
          iExpirationDateToUse);
    }

    #endregion

    #region Internal classes

    /// <summary>
    /// Read Only Class
    /// </summary>
    private class Concrete : ServiceInfo.I {
      #region member methods


      /// <summary>
      /// Leaves every field null, so every property returns null.
      /// </summary>
      public Concrete() {
      }

      public Concrete(
          string iLicensingEmail,
          string iServiceEmail,
          string iSalesEmail,
          string iEmailSubject,
          string iEmailBody,
          System.DateTime? iExpirationDateTouse) {

        mLicensingEmail = iLicensingEmail;
        mServiceEmail = iServiceEmail;
        mSalesEmail = iSalesEmail;
        mEmailSubject = iEmailSubject;
        mEmailBody = iEmailBody;
        mExpirationDateToUse = iExpirationDateTouse;
      }

      #endregion

      #region Exposed properties

      public string LicensingEmail {
        get {
          return mLicensingEmail;
        }
      }

      public string ServiceEmail {
        get {
          return mServiceEmail;
        }
      }

      public string EmailBody {
        get {
          return mEmailBody;
        }
      }

      public string EmailSubject {
        get {
          return mEmailSubject;
        }
      }

      /// <summary>
      /// Returns null when no date was given. Otherwise it returns the date part in the current
      /// culture's short date pattern, so the same date can read differently on different machines.
      /// </summary>
      public string ExpirationDateForFeature {
        get {
          string theDateString = null;
          if (mExpirationDateToUse.HasValue) {
            theDateString = mExpirationDateToUse.Value.ToShortDateString();
          }

          return theDateString;
        }
      }

      #endregion

      #region Private data members

      private string mLicensingEmail;

      private string mServiceEmail;

      private string mSalesEmail;

      private string mEmailSubject;

      private string mEmailBody;

      private System.DateTime? mExpirationDateToUse;

      #endregion
    }

    #endregion

    #region Interface for this class

    /// <summary>
    /// Only getters are declared, so the values set at construction cannot be changed through this
    /// interface.
    /// </summary>
    public interface I : ServiceInfo.IRO {
      #region Interface ServiceInfo.I

      string EmailBody {
        get;
      }

      string EmailSubject {
        get;
      }

      string LicensingEmail {
        get;
      }

      string ServiceEmail {
        get;
      }

      new string ExpirationDateForFeature {
        get;
      }

      #endregion
    }

    #endregion
  }
}
