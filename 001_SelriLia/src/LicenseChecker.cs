namespace SelriLia
{
    ///<summary>This class is responsible for checking licenses</summary>
    public static partial class LicenseChecker
    {
        ///<summary>The interface for a license error</summary>
        public static class Error
        {
            /// <summary>
            /// A license failure held as a value. Equals(I) only overloads object.Equals. Code that
            /// holds errors as object, or puts them in hash collections, therefore gets reference
            /// equality unless implementations also override Equals(object) and GetHashCode.
            /// Compare two errors through this interface when duplicates must be recognised.
            /// </summary>
            public interface I
            {
                ///<summary>get the IsEnabledStatus</summary>
                ///<returns>the IsEnabledStatus that was an error</returns>
                IIsEnabledResult GetResult();

                ///<summary>tells whether the rhs is the same error as this one is</summary>
                ///<param name="iOther">the other error</param>
                ///<returns>true if it is the same error</returns>
                bool Equals(I iOther);

                ///<summary>gets the display string from the status</summary>
                ///<returns>a localized string that describes the error</returns>
                string GetDisplayString();
            }
        }

        /// <summary>interface for PlugInHostRegistration</summary>
        public interface I : IRO
        {
            /// <summary>get the expiration date of a certain feature id</summary>
            /// <param name="featureId">the feature id to get the exp for</param>
            /// <param name="isPerpetual">whether the license is perpetual</param>
            /// <returns>unspecified if this feature is peerpetual</returns>
            System.DateTime? GetExpirationDate(int featureId, out bool isPerpetual);

            /// <summary>Tests for the presence of a feature.</summary>
            /// <param name="featureId">the feature id to ask for</param>
            /// <returns>true if the module is there else false</returns>
            bool IsFeaturePresent(int featureId);

            /// <summary>tests for the expired-ness of a feature</summary>
            /// <param name="featureId">the feature id to ask for</param>
            /// <returns>true if the featuer is expired false otherwise</returns>
            bool IsFeatureExpired(int featureId);

            /// <summary>tests for the presence of a perpetual license of a certain feature</summary>
            /// <param name="featureId">the feature id of the featuer to check for</param>
            /// <returns>true if there is a perpetual license for this feature</returns>
            bool IsFeaturePerpetual(int featureId);

            /// <summary>tests whether the IsEnabledStatusVerityCore allows the licensed dll to run.</summary>
            /// <param name="oError">there was an error where we were not allowed to run</param>
            /// <returns>if the license was okay</returns>
            bool IsKeyOkay(ref Error.I oError);

            /// <summary>gets a structure to display all the stuff to be send out when phoning home</summary>
            /// <returns>a phonehome structure</returns>
            PhoneHomeData.I GetPhoneHomeInfo();

            /// <summary>
            /// Returns the key id for featureId, using the same feature ids as the presence, expiry
            /// and perpetual checks.
            /// </summary>
            string GetKeyId(int featureId);
        }

        ///<summary>This interface represents the result of the Function IsEnabledStatus</summary>
        public interface IIsEnabledResult
        {
            ///<summary>Since this may be displayed in a message box, we need to get a string to display why it fails</summary>
            string GetDescription();

            ///<summary>Since this may be displayed on the command line, we need to get a value to display why it fails</summary>
            string GetDisplayValue();

            /// <summary>Tells users whether this is an error, that would mean there is something occurring that will not let certain commands to run.</summary>
            bool IsAKeyError();

            ///<summary>Tells users whether this result is the same as another result</summary>
            ///<param name="iOtherResult">the result to compare this one to</param>
            ///<returns>true if the two bits of information are the same</returns>
            bool Equals(IIsEnabledResult iOtherResult);

            ///<summary>tells whether this result is a valid result, meaning that it is able to be running for an amount of time.</summary>
            bool IsActive();
        }
    }
}
